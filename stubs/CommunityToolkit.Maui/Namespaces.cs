// Stand-in for the CommunityToolkit.Maui namespaces the app imports without using anything from them
// (.Storage, .Converters, .Core.Extensions): each holds one internal type so the namespace exists.
namespace CommunityToolkit.Maui.Storage { internal static class NamespaceHolder { } }
namespace CommunityToolkit.Maui.Converters { internal static class NamespaceHolder { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class NamespaceHolder { } }
