/*
 * OptionItem extended with view display data: area name, hint, path, and the complete button's
 * visibility and style.
 */
namespace Lightning.MAUI.Core.Model;

public sealed class ViewItem : OptionItem
{
    public string AreaName { get; set; }
    public string Hint { get; set; }
    public string Path { get; set; }
    public bool CompleteButtonVisible { get; set; }
    public CompleteButtonStyle CompleteButtonStyle { get; set; }
}
