/*
 * Closes a swipe view that is open at the moment it is disabled, by watching its property changes
 * while the behavior is attached.
 */
namespace Lightning.MAUI.UI.Behaviors;

public sealed class SwipeDisabledBehavior : Behavior<SwipeView>
{
    protected override void OnAttachedTo(SwipeView swipeView)
    {
        swipeView.PropertyChanged += SwipeViewOnPropertyChanged;
    }

    protected override void OnDetachingFrom(SwipeView swipeView)
    {
        swipeView.PropertyChanged -= SwipeViewOnPropertyChanged;
    }

    private void SwipeViewOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(sender is SwipeView swipeView && e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
        {
            // Only disabling an open view closes it; any other change leaves the view as it is.
            if(swipeView.IsEnabled is false && ((ISwipeView)swipeView).IsOpen)
            {
                swipeView.Close();
            }
        }
    }
}
