using Lightning.MAUI.Core.Services.Models.Claims;

namespace Lightning.MAUI.UI.Pages;

public partial class MapPage
{
    /// <summary>
    /// Looks the key up in the page's resources first, then the application's; returns null when
    /// neither has it or there is no current application.
    /// </summary>
    object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    /// <summary>
    /// Builds one list row whose bindings resolve against a Claim as the cell's binding context.
    /// </summary>
    Element LoadDataTemplate()
    {
        var insuredName = new Label() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = Colors.White, VerticalTextAlignment = TextAlignment.Start };
        insuredName.SetBinding(Label.TextProperty, new Binding(nameof(Claim.InsuredName), stringFormat: "{0}"));

        var dateOfLossCaption = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), Text = "Date of Loss", TextColor = Colors.White, VerticalTextAlignment = TextAlignment.Start };

        var claimNo = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        // Claim number 1234 shows as "Claim #1234".
        claimNo.SetBinding(Label.TextProperty, new Binding(nameof(Claim.ClaimNo), stringFormat: "Claim #{0}"));

        var lossDate = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        // Shows a short month name, a two-digit day and a four-digit year; month names follow the
        // current culture.
        lossDate.SetBinding(Label.TextProperty, new Binding(nameof(Claim.LossDate), stringFormat: "{0:MMM dd, yyyy}"));

        var streetAddress = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        streetAddress.SetBinding(Label.TextProperty, new Binding(nameof(Claim.FormattedStreetAddress)));

        var cityZipLocation = new Label() { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        cityZipLocation.SetBinding(Label.TextProperty, new Binding(nameof(Claim.FormattedCityZipLocation)));

        var address = new StackLayout() { Padding = new Thickness(0), Orientation = StackOrientation.Vertical, Children = { streetAddress, cityZipLocation } };

        // Column 1 is a fixed 100 units, so the date column lines up across rows. If
        // "greyishBrown" is not found, the card gets no background colour.
        var grid = new Grid
        {
            Margin = new Thickness(10, 5),
            Padding = new Thickness(5),
            BackgroundColor = FindStaticResource("greyishBrown") as Color,

            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() { Width = GridLength.Star },
                new ColumnDefinition() { Width = new GridLength(100) }
            },

            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto }
            }
        };

        grid.Add(insuredName, 0, 0);
        grid.Add(dateOfLossCaption, 1, 0);
        grid.Add(claimNo, 0, 1);
        grid.Add(lossDate, 1, 1);
        // The loss date spans the claim-number and address rows.
        Grid.SetRowSpan(lossDate, 2);
        grid.Add(address, 0, 2);

        return new ViewCell() { View = grid };
    }
}
