/*
 * Moves the title label into a horizontal row behind TitleCachedImage and places that row in
 * column 1 of the inherited grid.
 */
namespace Lightning.MAUI.UI.Views.Details
{
    public class ImageNavigateView : NavigateView
    {
        public ImageNavigateView()
        {
            // Detaches the label from the grid so it sits only inside the new stack rather than in
            // two layouts.
            Remove(TitleLabel);

            var imageTitleLayout = new Microsoft.Maui.Controls.HorizontalStackLayout
            {
                HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill,
                VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center,
                Spacing = 15d,
                Children =
                {
                    TitleCachedImage,
                    TitleLabel,
                }
            };

            this.Add(imageTitleLayout, 1);
        }
    }
}
