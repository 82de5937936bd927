/*
 * Searches a view tree breadth-first for the first element the predicate accepts, starting with
 * the parent itself.
 */
namespace Lightning.MAUI.Core.Framework.Extensions;

public static class ParentChildExtensions
{
    public static T FindFirstChild<T>(this T parent, Func<T, bool> isMatchFunc)
        where T : class
    {
        // Some layouts like Grid don't have Content property,
        // so FindByName fails. Use breadth-first search.
        // https://github.com/xamarin/Xamarin.Forms/blob/2.0.1/Xamarin.Forms.Platform/iOS/Platform.cs#L1535
        if (parent == null)
        {
            return default;
        }

        var queue = new Queue<T>();
        queue.Enqueue(parent);

        while (queue.Any())
        {
            var child = queue.Dequeue();

            if (isMatchFunc(child))
            {
                return child;
            }

            // Only Layout elements are expanded, so a match nested in any other kind of container
            // is not reached.
            if (child is not Layout childAsLayout)
            {
                continue;
            }

            if (childAsLayout.Children == null)
            {
                continue;
            }

            // Children that are not T are dropped, along with everything beneath them.
            foreach (var element in childAsLayout.Children.Where(x => x is T))
            {
                queue.Enqueue((T)element);
            }
        }

        // Reached when no element matches; because T is a class, this is null.
        return default;
    }
}
