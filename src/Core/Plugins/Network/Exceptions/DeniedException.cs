namespace Lightning.MAUI.Core.Plugins.Network.Exceptions;

/// <summary>
/// Access is denied to a particular service
/// </summary>
public sealed class DeniedException : Exception
{

}
