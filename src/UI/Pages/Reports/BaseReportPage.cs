/*
 * Builds the layout shared by report pages: a claim header, the report area, a path and hint
 * block, the subclass's own content, and a complete button. The constructor creates the area view,
 * labels and button and binds them by name to report view model properties. OnViewModelSet then
 * builds the claim header against a claim details view model taken from the service provider. When
 * a subclass assigns a ContentView as Content, OnPropertyChanged moves that view's inner content
 * into a four-row grid with these pieces. The two OnItemTapped handlers forward tapped items to
 * the view model's ItemTappedCommand.
 */
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.Resources.Styles;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.Converters;
using Lightning.MAUI.UI.Views;
using Lightning.MAUI.UI.Views.Reports;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics.Converters;
using ReportPageViewModel = Lightning.MAUI.Core.ViewModels.Reports.BaseReportPageViewModel;

namespace Lightning.MAUI.UI.Pages.Reports;

public abstract class BaseReportPage : BasePage
{
    protected readonly Button CompleteButton;
    private readonly ReportAreaView _reportAreaView;
    private readonly Label _hintLabel;
    private readonly Label _pathLabel;
    /// <summary>
    /// Stays null until OnViewModelSet finds a ClaimDetailsPageViewModel, and it is not readonly
    /// for that reason.
    /// </summary>
    private ContactClaimHeader _headerView;
    private readonly ClaimHeaderConfiguration claimPageType = ClaimHeaderConfiguration.FieldReport;

    public BaseReportPage()
    {
        // These bindings have no source set, so they resolve against the page's BindingContext
        // once a view model is assigned.
        _reportAreaView = new ReportAreaView(false);
        _reportAreaView.SetBinding(BaseAreaView.IconUrlProperty, nameof(ReportPageViewModel.AreaIconUrl));
        _reportAreaView.SetBinding(BaseAreaView.TitleProperty, nameof(ReportPageViewModel.AreaName));
        _reportAreaView.SetBinding(ReportAreaView.StatusProperty, nameof(ReportPageViewModel.AreaStatus));
        // The same AreaStatus value drives both the status text and, through the converter, its
        // color.
        _reportAreaView.SetBinding(ReportAreaView.StatusColorProperty, nameof(ReportPageViewModel.AreaStatus), converter: new ReportStatusToTextColorConverter());

        _pathLabel = new Label
        {
            TextColor = BaseTheme.ActiveText,
            FontSize = 12,
            LineBreakMode = LineBreakMode.MiddleTruncation
        };
        // Middle truncation keeps both ends of a long path visible on a single line.
        _pathLabel.SetBinding(Label.TextProperty, nameof(ReportPageViewModel.Path));

        _hintLabel = new Label
        {
          IsVisible = false,
          HorizontalTextAlignment = TextAlignment.Center,
          TextColor = BaseTheme.ActiveText,
          FontSize = 18
        };
        // The IsVisible = false initializer only covers the time before this binding resolves;
        // afterwards HasHint decides.
        _hintLabel.SetBinding(IsVisibleProperty, nameof(ReportPageViewModel.HasHint));
        _hintLabel.SetBinding(Label.TextProperty, nameof(ReportPageViewModel.Hint));

        CompleteButton = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.End,
            HeightRequest = 50,
            Margin = new Thickness(17, 10),
            CornerRadius = 20,
            FontSize = 16
        };
        CompleteButton.SetBinding(IsVisibleProperty, nameof(ReportPageViewModel.CompleteButtonVisible));
        // The converter turns the view model's CompleteButtonStyle value into the Style that is
        // applied to the button.
        CompleteButton.SetBinding(StyleProperty, nameof(ReportPageViewModel.CompleteButtonStyle), converter: new ReportToCompleteButtonStyleConverter());
        CompleteButton.SetBinding(Button.CommandProperty, nameof(ReportPageViewModel.CompleteOrContinueCommand));
        CompleteButton.SetBinding(IsEnabledProperty, nameof(ReportPageViewModel.CanComplete));
    }

    /// <summary>
    /// Runs for every page property change, but only a Content assignment whose value is a
    /// ContentView triggers the rebuild below.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Only originalContent.Content is replaced, not the page's Content, so this rebuild does
        // not raise another ContentProperty change on the page. The header is placed from whatever
        // _headerView holds at this moment, so OnViewModelSet has to run before Content is set for
        // the claim header to appear.
        if(propertyName == ContentProperty.PropertyName && Content is ContentView originalContent)
        {            
            // Original content container
            var contentWrapper = new ContentView
            {
                Content = originalContent.Content,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BaseTheme.AlvonexGrey4
            };

            // Root Grid with header, report, and scrollable content using contentWrapper
            if (DeviceInfo.Platform == DevicePlatform.Android && this is TextPage)
            {
                // Rows are header (Auto), area view (fixed 44), path and hint (Auto), and content
                // (Star, taking the rest). On Android text pages the content and button share a
                // ScrollView, so the button follows the text and scrolls with it.
                originalContent.Content = new Grid
                {
                    BackgroundColor = BaseTheme.AlvonexGrey4,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 44 },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    RowSpacing = 0
                };

                ((Grid)originalContent.Content).Add(_headerView, row: 0);
                ((Grid)originalContent.Content).Add(_reportAreaView, row: 1);
                
                // Spacing 23 separates the path from the hint; the padding is left 18, top 13,
                // right 18, bottom 21.
                var pathWrapper = new StackLayout
                {
                    Spacing = 23,
                    Padding = new Thickness(18, 13, 18, 21),
                    Children =
                    {
                        _pathLabel,
                        _hintLabel
                    }
                };

                ((Grid)originalContent.Content).Add(pathWrapper, row: 2);

                ((Grid)originalContent.Content).Add(new ScrollView
                {
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            contentWrapper,
                            CompleteButton
                        }
                    }
                }
                , row: 3);
            }
            else
            {
                // Uses the same row layout, but without a ScrollView. contentWrapper and
                // CompleteButton are both added to row 3, and the button's VerticalOptions of End
                // pins it to the bottom of that cell, over the content.
                originalContent.Content = new Grid
                {
                    BackgroundColor = BaseTheme.AlvonexGrey4,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 44 },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    RowSpacing = 0
                };
     
                ((Grid)originalContent.Content).Add(_headerView, row: 0);
                ((Grid)originalContent.Content).Add(_reportAreaView, row: 1);
                
                var pathWrapper = new StackLayout
                {
                    Spacing = 23,
                    Padding = new Thickness(18, 13, 18, 21),
                    Children =
                    {
                        _pathLabel,
                        _hintLabel
                    }
                };
                ((Grid)originalContent.Content).Add(pathWrapper, row: 2);
                
                ((Grid)originalContent.Content).Add(contentWrapper, row: 3);
                ((Grid)originalContent.Content).Add(CompleteButton, row: 3);
            }
        }
    }

    /// <summary>
    /// Returning false lets MAUI carry out its default back navigation rather than cancelling it.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return false;
    }

    protected override void OnViewModelSet()
    {
        base.OnViewModelSet();

        // With no service provider or no registered ClaimDetailsPageViewModel, no header is
        // created.
        var claimPageViewModel = ServiceProvider?.GetService<ClaimDetailsPageViewModel>();
        if (claimPageViewModel != null)
        {
            // This path is resolved against claimPageViewModel, since that becomes the header's
            // BindingContext.
            var bindingPath = "ClaimsService.SelectedClaim";

            _headerView = new ContactClaimHeader
            {
                Configuration = claimPageType,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            _headerView.SetBinding(ContactClaimHeader.ClaimProperty, bindingPath);
            // The string format prefixes the claim number, so a ClaimNo of 1234 shows as "#1234".
            _headerView.SetBinding(ContactClaimHeader.ClaimNumberProperty, $"{bindingPath}.ClaimNo", stringFormat: "#{0}");
            _headerView.SetBinding(ContactClaimHeader.ClaimOptionsProperty, nameof(ReportPageViewModel.ClaimHeaderOptions));
            _headerView.SetBinding(ContactClaimHeader.CommandProperty, nameof(ReportPageViewModel.DetailsCommand));
            _headerView.SetBinding(ContactClaimHeader.CommandTextProperty, nameof(ReportPageViewModel.DetailsCommandText));

            // Setting the header's own BindingContext makes all five bindings above read from the
            // claim details view model, not from the page's view model.
            _headerView.BindingContext = claimPageViewModel;
        }
    }

    /// <summary>
    /// Handles list item taps; BindingContext has to implement IReportPageViewModel or the cast
    /// throws. CanExecute is checked first so that the command never runs for an item it refuses.
    /// </summary>
    protected void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (e.Item is ItemViewModel itemViewModel && ((IReportPageViewModel)BindingContext).ItemTappedCommand.CanExecute(itemViewModel))
        {
            ((IReportPageViewModel)BindingContext).ItemTappedCommand.Execute(itemViewModel);
        }
    }

    /// <summary>
    /// Handles tap gestures, which supply the item as the event Parameter rather than as the tapped
    /// item, then follows the same CanExecute-then-Execute path as the list handler.
    /// </summary>
    protected void OnItemTapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is ItemViewModel itemViewModel && ((IReportPageViewModel)BindingContext).ItemTappedCommand.CanExecute(itemViewModel))
        {
            ((IReportPageViewModel)BindingContext).ItemTappedCommand.Execute(itemViewModel);
        }
    }
}
