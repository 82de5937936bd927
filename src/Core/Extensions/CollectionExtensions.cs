/*
 * Extension helpers over sequences and ObservableCollection. ForEach copies the source into a list
 * before calling the action, so the action may change the source during the walk. The Replace and
 * Add helpers change the collection one item at a time, so each Add raises its own
 * CollectionChanged, and then call the optional callback once with the caller's argument text as
 * the name.
 */
namespace Lightning.MAUI.Core.Extensions;

/// <summary>
/// List helpers. The Replace/Add variants tell the owner afterwards, under the collection's own
/// property name, that the collection changed.
/// </summary>
public static class CollectionExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        // The ToList copy lets the action add to or remove from source without breaking the
        // enumeration.
        foreach (var item in source.ToList())
            action(item);
    }

    /// <summary>
    /// The action gets each item with its index.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
    {
        var index = 0;
        foreach (var item in source.ToList())
            action(item, index++);
    }

    public static void ReplaceWith<T>(this ObservableCollection<T> collection, IEnumerable<T> items,
        Action<string> onPropertyChanged = null, [CallerArgumentExpression(nameof(collection))] string propertyName = "")
    {
        // Items are copied before Clear, so a query built over this same collection still yields
        // its old items instead of nothing.
        var newItems = items.ToList();
        collection.Clear();
        foreach (var item in newItems)
            collection.Add(item);
        // propertyName is the text the caller wrote for the collection, so Photos.ReplaceWith(x,
        // OnPropertyChanged) reports "Photos".
        onPropertyChanged?.Invoke(propertyName);
    }

    public static async Task ReplaceWithAsync<T>(this ObservableCollection<T> collection, IEnumerable<T> items,
        Func<string, Task> onPropertyChanged = null, [CallerArgumentExpression(nameof(collection))] string propertyName = "")
    {
        var newItems = items.ToList();
        collection.Clear();
        foreach (var item in newItems)
            collection.Add(item);
        if (onPropertyChanged != null)
            await onPropertyChanged(propertyName);
    }

    public static async Task AddRangeAsync<T>(this ObservableCollection<T> collection, IEnumerable<T> items,
        Func<string, Task> onPropertyChanged = null, [CallerArgumentExpression(nameof(collection))] string propertyName = "")
    {
        // With no items the collection is unchanged, but the callback still runs.
        foreach (var item in items.ToList())
            collection.Add(item);
        if (onPropertyChanged != null)
            await onPropertyChanged(propertyName);
    }
}
