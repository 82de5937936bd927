using System.Collections;

namespace Lightning.MAUI.Core.Infrastructure;

/// <summary>
/// A list that items can be added to but never removed from.
/// </summary>
public class AddOnlyList<T> : IEnumerable<T>
{
    private readonly List<T> _items = new();

    public AddOnlyList(IEnumerable<T> items) => _items.AddRange(items);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
