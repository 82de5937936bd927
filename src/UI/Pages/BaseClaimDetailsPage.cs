/*
 * Adds a claim header above the body of claim detail pages. OnViewModelSet runs during base
 * construction; it creates the header and binds it to the selected claim, the claim number and the
 * view model's header options and details command. When Content is assigned, the body
 * ContentView's old content is moved into a wrapper and placed under the header in a two-row grid.
 * On appearing, the header gets the configuration chosen by ClaimPageType.
 */
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.CustomControls;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.Pages;

public abstract class BaseClaimDetailsPage : BaseSubmittablePage
{
    protected ContactClaimHeader HeaderView;

    /// <summary>
    /// Derived pages override this to change the header configuration and, in OnPropertyChanged,
    /// whether the body scrolls.
    /// </summary>
    protected virtual ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ClaimsDetailPage;

    protected override void OnAppearing()
    {
        base.OnAppearing();

        HeaderView.Configuration = ClaimPageType;
    }

    protected override void OnViewModelSet()
    {
        base.OnViewModelSet();

        // Runs inside the BasePage constructor, so HeaderView exists before OnAppearing or any
        // Content assignment uses it.
        HeaderView = new ContactClaimHeader
        {
            HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start
        };

        string _claimPrefix = $"{nameof(BaseClaimDetailsPageViewModel.ClaimsService)}.{nameof(IClaimsService.SelectedClaim)}";

        HeaderView.SetBinding(ContactClaimHeader.ClaimProperty, _claimPrefix);
        // The format prefixes the claim number, so a ClaimNo of 1234 shows as #1234.
        HeaderView.SetBinding(ContactClaimHeader.ClaimNumberProperty, $"{_claimPrefix}.ClaimNo", stringFormat: "#{0}");

        HeaderView.SetBinding(ContactClaimHeader.ClaimOptionsProperty, nameof(BaseClaimDetailsPageViewModel.ClaimHeaderOptions));
        HeaderView.SetBinding(ContactClaimHeader.CommandProperty, nameof(BaseClaimDetailsPageViewModel.DetailsCommand));
        HeaderView.SetBinding(ContactClaimHeader.CommandTextProperty, nameof(BaseClaimDetailsPageViewModel.DetailsCommandText));
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        Element _foundElement =
            Content.FindFirstChildElement(element => element is PageBodyView or ContentView);

        // Order matters here: the base call runs first, so for a StackLayout body the info message
        // view is already at index 0 and moves with the content into the wrapper.
        if (propertyName == ContentProperty.PropertyName)
        {
            if (_foundElement is ContentView contentView)
            {
                // The default configuration gets a ScrollView; any other configuration from an
                // override gets a non-scrolling ContentView.
                View _bodyView = ClaimPageType == ClaimHeaderConfiguration.ClaimsDetailPage
                    ? new ScrollView
                    {
                        Content = contentView.Content
                    }
                    : new ContentView
                    {
                        Content = contentView.Content
                    };

                _bodyView.HorizontalOptions = LayoutOptions.Fill;
                _bodyView.VerticalOptions = LayoutOptions.Fill;
                _bodyView.BackgroundColor = BaseTheme.AlvonexGrey4;

                // Grid placement values are read before the content is replaced so they can be
                // copied onto the new grid below.
                int originalContentRow = Grid.GetRow(contentView);
                int originalContentColumn = Grid.GetColumn(contentView);
                int originalContentRowSpan = Grid.GetRowSpan(contentView);
                int originalContentColumnSpan = Grid.GetColumnSpan(contentView);

                contentView.Content = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new() {Height = GridLength.Auto},
                        new() {Height = GridLength.Star}
                    }
                };

                ((Grid)contentView.Content).Add(HeaderView, row: 0, column: 0);
                ((Grid)contentView.Content).Add(_bodyView, row: 1, column: 0);

                Grid.SetRow(contentView.Content, originalContentRow);
                Grid.SetColumn(contentView.Content, originalContentColumn);

                Grid.SetRowSpan(contentView.Content, originalContentRowSpan);
                Grid.SetColumnSpan(contentView.Content, originalContentColumnSpan);
            }
        }
    }

    /// <summary>
    /// Returning false leaves the hardware back button to its default handling, whereas BasePage
    /// returns true to consume it.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return false;
    }
}
