namespace Lightning.MAUI.Core.Model;

/// <summary>
/// An observable list whose items the user can move (gallery reordering). It sits next to
/// <see cref="IOrderable"/>, which the view model and the gallery page both import.
/// </summary>
public class ObservableListCollection<T> : ObservableCollection<T>, IOrderable
{
    public ObservableListCollection()
    {
    }

    public ObservableListCollection(IEnumerable<T> items) : base(items)
    {
    }

    public event EventHandler OrderChanged;

    /// <summary>
    /// Moves the item at oldIndex to newIndex and raises OrderChanged.
    /// </summary>
    public void ChangeOrdinal(int oldIndex, int newIndex)
    {
        Move(oldIndex, newIndex);
        OrderChanged?.Invoke(this, EventArgs.Empty);
    }
}
