/*
 * Picks the page view model type that opens for each inspection view, so a form input parsed into
 * an InspectionView can be routed to its page.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.Core.Extensions;

public static class InspectionViewExtension
{
    /// <summary>
    /// Returns null for Undefined and for any view not listed, so the caller must check the type
    /// before creating a page from it.
    /// </summary>
    public static Type ToPageViewModelType(this InspectionView inspectionView)
    {
        return inspectionView switch
        {
            InspectionView.SingleSelect => typeof(SingleSelectPageViewModel),
            InspectionView.MultiSelectAdd => typeof(MultiSelectAddPageViewModel),
            InspectionView.MultiSelect => typeof(MultiSelectPageViewModel),
            InspectionView.Length => typeof(LengthPageViewModel),
            InspectionView.Text => typeof(TextPageViewModel),
            InspectionView.Area => typeof(AreaPageViewModel),
            InspectionView.DateTime => typeof(DateTimePageViewModel),
            InspectionView.Dimension => typeof(DimensionPageViewModel),
            InspectionView.MandatorySelect => typeof(MandatorySelectPageViewModel),
            InspectionView.MandatorySelectAdd => typeof(MandatorySelectAddPageViewModel),
            InspectionView.Gallery => typeof(ClaimGalleryPageViewModel),
            _ => null,
        };
    }
}
