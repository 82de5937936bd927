using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Extensions;

public static class PhotoTypeExtension
{
    /// <summary>
    /// The name of the view model property that shows the flag: Cover gives "IsCover".
    /// </summary>
    public static string ToPropertyName(this PhotoType photoType) => $"Is{photoType}";
}
