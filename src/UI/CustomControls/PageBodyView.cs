/*
 * A sealed content view that adds nothing to ContentView's behaviour.
 */
namespace Lightning.MAUI.UI.CustomControls;

public sealed class PageBodyView : ContentView
{
    public PageBodyView()
    {

    }
}
