namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// A time picker that raises TimeChanged on every change of its time and can be re-measured
/// after its text changes.
/// </summary>
public class ExtendedTimePicker : TimePicker
{
    /// <summary>
    /// Raised whenever Time changes, set by the user or by code.
    /// </summary>
    public event EventHandler<TimeChangedEventArgs> TimeChanged;

    public ExtendedTimePicker()
    {
        TimeSelected += (_, e) => TimeChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Asks the layout to measure the picker again (its width follows the time text).
    /// </summary>
    public void UpdateMeasure() => InvalidateMeasure();
}
