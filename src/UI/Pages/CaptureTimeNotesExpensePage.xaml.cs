/*
 * Receives ActivityCode and Guid as Shell query parameters and hands each straight to the matching
 * Prepare overload of the view model that the XAML binding context supplies.
 */
#nullable disable
namespace Lightning.MAUI.UI.Pages;

using System.Diagnostics.CodeAnalysis;
using Core.Enums;

using Core.ViewModels;

[QueryProperty("ActivityCode", "ActivityCode")]
[QueryProperty("Guid", "Guid")]
public partial class CaptureTimeNotesExpensePage : BaseClaimDetailsPage
{
    readonly CaptureTimeNotesExpenseViewModel _viewModel;

    public CaptureTimeNotesExpensePage()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which sets the binding context this cast reads.
        _viewModel = (CaptureTimeNotesExpenseViewModel)BindingContext;
    }

    public ActivityCode ActivityCode
    {
        set => _viewModel.Prepare(value);
    }

    public Guid Guid
    {
        set => _viewModel.Prepare(value);
    }

    protected override Components.ClaimHeaderConfiguration ClaimPageType { get; } = Components.ClaimHeaderConfiguration.TimeNotesAndExpenses;
}
