/*
 * Declares the inspection flow for a claim. It exposes observable lists of forms with their
 * completeness, report items and addable items, plus the state of the current page. Its navigation
 * calls return the next InspectionView, and it raises property-change events along with
 * ViewItemUpdatedForNode, which carries a nullable node id and its ViewItem.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Lightning.MAUI.Core.Services;
public interface IInspectionService : INotifyPropertyChanged, INotifyPropertyChanging
{
    event EventHandler<(Guid? Id, ViewItem ViewItem)> ViewItemUpdatedForNode;

    ObservableCollection<FormItem> FormsAndCompleteness { get; }
    ObservableCollection<OptionItem> ReportItems { get; }
    ObservableCollection<AddableFormItem> AddableFormItems { get; }

    Guid? CurrentFormInputId { get; }
    Guid? LastInitializedClaimId { get; }
    string CurrentPageResult { get; }
    string MandatorySelectAddItemTitle { get; }
    Guid? CurrentPageFormOptionIdResult { get; }
    Guid? CurrentClaimAssetCategoryId { get; }
    Guid? CurrentClaimInputResultId { get; }
    ViewItem ViewItem { get; }
    OptionItem ParentOptionItem { get; }

    ReportPageType CurrentPageType { get; }

    Task Initialize();
    void GetFormsAndCompleteness();
    Task<InspectionView> SelectForm(Form form);
    Task<InspectionView> SelectItem(OptionItem item);
    Task AddItemToForm(string customName);
    Task AddItemToForm(AddableFormItem item);
    /// <summary>
    /// Returns a page count that fits the INavigationService.GoBackAsync overload taking an int.
    /// </summary>
    int NumberOfPagesToGoBack();
    Task InitializeForFormInputId(Guid formInputId);
    Task SetResultForCurrentPage(string result, Guid claimInputResultId, bool complete = false);
    /// <summary>
    /// The result is a nullable InspectionView, so callers must handle the case where no view is
    /// returned.
    /// </summary>
    Task<InspectionView?> CompleteContinueButtonPressed();
    Task RenameNodeWithId(Guid id, string newName);
    Task ToggleMultiSelectOptionWithId(Guid id);
    /// <summary>
    /// shouldReinitialize defaults to true and isDeleteLocalOnly to false.
    /// </summary>
    Task DeleteNodeWithId(Guid id, bool shouldReinitialize = true, bool isDeleteLocalOnly = false);
    void Cleanup();
    /// <summary>
    /// Both clear methods default to local-only clearing; the partial form limits the clearing to
    /// the named reports.
    /// </summary>
    Task ClearClaimInputResultsFromClaim(bool shouldClearLocalOnly = true);
    Task ClearPartialClaimInputResultsFromClaim(IEnumerable<string> partialReports, bool shouldClearLocalOnly = true);
}
