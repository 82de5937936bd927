/*
 * Adds an 11.5 by 15 image in the first column of the inherited grid, spanning two rows.
 */
using FFImageLoading.Maui;

namespace Lightning.MAUI.UI.Views.Details
{
    public sealed class ImageToggleView : ToggleView
    {
        private readonly CachedImage _TitleImage;

        public ImageToggleView()
        {
            _TitleImage = new CachedImage
            {
                WidthRequest = 11.5,
                HeightRequest = 15d,
            };

            this.Add(_TitleImage, 0, 0);
            this.SetRowSpan(_TitleImage, 2);
        }

        /// <summary>
        /// Write-only, and the value is assigned as the image source unchanged.
        /// </summary>
        public string TitleImage { set => _TitleImage.Source = value; }
    }
}
