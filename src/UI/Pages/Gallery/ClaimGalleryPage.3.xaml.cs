using CommunityToolkit.Maui.Views;
using Lightning.Core.BusinessServices;
using Lightning.Core.BusinessServices.External;
using Lightning.Core.Data.ExternalDataProviders;
using Lightning.Core.Services;
using Lightning.MAUI.Core.Data;
using Lightning.MAUI.Core.Http;
using Lightning.MAUI.Core.Mock;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Logging;
using Lightning.MAUI.Core.Services.Settings;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.UI.Views.Gallery;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;

namespace Lightning.MAUI.UI.Pages.Gallery;

[QueryProperty(nameof(Guid), nameof(Guid))]
public partial class ClaimGalleryPage : BaseClaimDetailsPage{
  #region constructor
  public ClaimGalleryPage() {
    InitializeComponent();
  }
  #endregion

  /// <summary>
  /// Only shows the filter container. Nothing here hides it again.
  /// </summary>
  void ByPhone_OnClicked(object? sender, EventArgs e) {
    filterContainer.IsVisible = true;
  }

  /// <summary>
  /// The command bindings use the page as source, so the commands come from the page's view model
  /// rather than the item. The "." bindings pass the tapped or deleted item itself as the
  /// parameter.
  /// </summary>
  DataTemplate CreateClaimGalleryItemTemplate() {
    return new DataTemplate(() => {
      var cell = new ClaimGalleryViewCell { Height = 90d };
      cell.SetBinding(ClaimGalleryViewCell.HasContextMenuProperty, new Binding("BindingContext.HasContextMenu", source: this));
      cell.SetBinding(ClaimGalleryViewCell.TappedCommandProperty, new Binding("BindingContext.OpenImageDetailsCommand", source: this));
      cell.SetBinding(ClaimGalleryViewCell.TappedCommandParameterProperty, new Binding("."));
      cell.SetBinding(ClaimGalleryViewCell.DeleteCommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
      cell.SetBinding(ClaimGalleryViewCell.DeleteCommandParameterProperty, new Binding("."));
      return cell;
    });
  }
}
