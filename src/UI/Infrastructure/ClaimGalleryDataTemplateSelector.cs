/*
 * Chooses the template for each claim gallery item, giving header items the header template and
 * every other item the regular one.
 */
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.UI.Infrastructure;

public class ClaimGalleryDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? HeaderMediaAssetTemplate { get; set; }

    public DataTemplate? RegularMediaAssetTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
    {
        // Items that are not ClaimGalleryMediaAssetModel compare as null and so get
        // RegularMediaAssetTemplate.
        return (item as ClaimGalleryMediaAssetModel)?.ItemType == Core.Enums.ClaimGalleryItemType.Header
            ? HeaderMediaAssetTemplate
            : RegularMediaAssetTemplate;
    }
    #endregion
}
