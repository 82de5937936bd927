/*
 * Adds a 13 by 15 image in the first column of the inherited grid, spanning two rows, whose source
 * comes from the write-only TitleImage property.
 */
using FFImageLoading.Maui;
using Grid = Microsoft.Maui.Controls.Grid;

namespace Lightning.MAUI.UI.Views.Details
{
    public class DurationView : BaseDurationView
    {
        private readonly CachedImage _TitleImage;

        public DurationView()
        {
            _TitleImage = new CachedImage
            {
                WidthRequest = 13,
                HeightRequest = 15,
            };
            this.Add(_TitleImage, 0, 0);
            this.SetRowSpan(_TitleImage, 2);
        }


        /// <summary>
        /// The given name is passed through ImageHelper.GetImagePath before becoming the image
        /// source.
        /// </summary>
        public string TitleImage { set => _TitleImage.Source = Lightning.MAUI.Helpers.ImageHelper.GetImagePath(value); }
    }
}
