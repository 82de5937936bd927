/*
 * A sealed ScrollView subclass with only an empty constructor.
 */
namespace Lightning.MAUI.UI.Components;

public sealed class RestrictedScrollView : Microsoft.Maui.Controls.ScrollView
{
    public RestrictedScrollView()
    {
    }
}
