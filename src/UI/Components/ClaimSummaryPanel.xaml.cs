/*
 * Slides the panel in and out as IsPanelOpen changes. Opening makes it visible, waits for the next
 * size allocation, then animates it to its resting offset (-30 on iOS, 0 elsewhere). Closing
 * slides it down 400 units and hides it once that animation ends.
 */
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Components;

public sealed partial class ClaimSummaryPanel : ContentView
{
    const int AnimationLength = 250;
    public static readonly BindableProperty IsPanelOpenProperty =
        BindableProperty.Create(nameof(IsPanelOpen), typeof(bool), typeof(ClaimSummaryPanel), false, BindingMode.TwoWay, propertyChanged: PanelOpenClose);

    /// <summary>
    /// Static, so every panel instance shares it; closing clears it, so a later size allocation
    /// starts no opening animation.
    /// </summary>
    static TaskCompletionSource<BindableObject> _onMeasureCompletion;

    public ClaimSummaryPanel()
    {
        InitializeComponent();
    }

    public bool IsPanelOpen
    {
        get => (bool)GetValue(IsPanelOpenProperty);
        set => SetValue(IsPanelOpenProperty, value);
    }

    static void PanelOpenClose(BindableObject bindableObject, object oldValue, object newValue)
    {
        if (((bool?)newValue) == true)
        {
            // Completed by OnSizeAllocated, so the slide starts only after the now-visible panel
            // has been laid out.
            _onMeasureCompletion = new TaskCompletionSource<BindableObject>();

            _ = _onMeasureCompletion.Task.ContinueWith(t =>
            {
                _onMeasureCompletion = null;
                _ = ((ClaimSummaryPanel)t.Result).TranslateTo(0, DeviceInfo.Platform == DevicePlatform.iOS ? -30 : 0, AnimationLength, Easing.SinInOut);
            });

            ((ClaimSummaryPanel)bindableObject).IsVisible = true;
        }
        else
        {
            _onMeasureCompletion = null;
            _ = ((ClaimSummaryPanel)bindableObject).TranslateTo(0, 400, AnimationLength, Easing.SinInOut).ContinueWith(_ =>
            {
                // The continuation may run off the UI thread, so visibility is changed through
                // MainThread.
                return MainThread.InvokeOnMainThreadAsync(() => ((ClaimSummaryPanel)bindableObject).IsVisible = false);
            });
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Try makes allocations after the first one harmless.
        _onMeasureCompletion?.TrySetResult(this);
    }
}
