/*
 * Places a top info message view at the top of the page body and binds its type and visibility to
 * the view model while the page is shown. When Content is assigned, the view is inserted first
 * into a StackLayout found inside the body ContentView or, failing that, into the Content itself.
 */
using Lightning.MAUI.Core.ViewModels;
using Microsoft.Maui.Controls;
using Lightning.MAUI.UI.CustomControls;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.UI.Views.Login;

namespace Lightning.MAUI.UI.Pages;

public abstract class BaseSubmittablePage : BasePage
{
    private readonly TopInfoMessageView _TopInfoMessageView = new ();

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _TopInfoMessageView.SetBinding(TopInfoMessageView.TypeProperty, nameof(SubmittablePageViewModelBase.TopInfoMessageType));
        _TopInfoMessageView.SetBinding(VisualElement.IsVisibleProperty, nameof(SubmittablePageViewModelBase.TopInfoMessageVisible));
    }

    protected override void OnDisappearing()
    {
        // Bindings are removed on disappearing and set again by OnAppearing each time the page
        // shows.
        _TopInfoMessageView.RemoveBinding(TopInfoMessageView.TypeProperty);
        _TopInfoMessageView.RemoveBinding(VisualElement.IsVisibleProperty);

        base.OnDisappearing();
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == ContentProperty.PropertyName)
        {
            StackLayout _stackLayout = GetStackLayout();

            // With no StackLayout found, the message view isn't inserted.
            _stackLayout?.Children.Insert(0, _TopInfoMessageView);
        }
    }

    private StackLayout GetStackLayout()
    {
        Element _foundElement =
            Content.FindFirstChildElement(element => element is PageBodyView or ContentView);

        if (_foundElement is ContentView _contentView)
        {
            if (_contentView.Content is StackLayout _stackLayoutNested)
                return _stackLayoutNested;
        }

        return Content as StackLayout;
    }
}
