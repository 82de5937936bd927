namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// A date picker that raises DateChanged on every change of its date and can be re-measured
/// after its text changes.
/// </summary>
public class ExtendedDatePicker : DatePicker
{
    /// <summary>
    /// Raised whenever Date changes, set by the user or by code.
    /// </summary>
    public event EventHandler<DateChangedEventArgs> DateChanged;

    public ExtendedDatePicker()
    {
        DateSelected += (_, e) => DateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Asks the layout to measure the picker again (its width follows the date text).
    /// </summary>
    public void UpdateMeasure() => InvalidateMeasure();
}
