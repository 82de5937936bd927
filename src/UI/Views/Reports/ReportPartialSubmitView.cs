/*
 * Partial submission panel. It binds to the inherited binding context: PartialReportItems feeds
 * one toggle per item, and two buttons bind to SubmitPartialReportCommand and
 * CancelPartialReportCommand. No view model type is referenced, so the bindings resolve by name at
 * runtime.
 */
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Partial submission panel of the field report: one switch per report
/// (FieldReportPageViewModel.PartialReportItems) with Submit and Cancel, bound to the page's
/// binding context.
/// </summary>
public sealed class ReportPartialSubmitView : VerticalStackLayout
{
    public ReportPartialSubmitView()
    {
        BackgroundColor = BaseTheme.AlvonexGrey4;
        Padding = new Thickness(0, 0, 0, 20);

        var items = new VerticalStackLayout();
        // Each generated toggle binds to its own item. IsToggleEnabled is always true, so every
        // report can be switched.
        BindableLayout.SetItemTemplate(items, new DataTemplate(() =>
        {
            var toggle = new ReportToggleView { IsToggleEnabled = true };
            // TwoWay writes the user's switch back to the item's IsPartialReportToggled, which the
            // submit command can then read.
            toggle.SetBinding(ReportToggleView.IsToggledProperty, "IsPartialReportToggled", BindingMode.TwoWay);
            toggle.SetBinding(ReportToggleView.DescriptionProperty, "ReportDescription");
            toggle.SetBinding(ReportToggleView.IsErrorImageVisibleProperty, "IsErrorImageVisible");
            return toggle;
        }));
        // ItemsSource resolves against the panel's inherited binding context, not an item.
        items.SetBinding(BindableLayout.ItemsSourceProperty, "PartialReportItems");

        var submitButton = new Button { Text = AppResources.Submit, Margin = new Thickness(20, 10, 20, 0) };
        submitButton.SetBinding(Button.CommandProperty, "SubmitPartialReportCommand");

        var cancelButton = new Button { Text = AppResources.Cancel, Margin = new Thickness(20, 10, 20, 0) };
        cancelButton.SetBinding(Button.CommandProperty, "CancelPartialReportCommand");

        Children.Add(items);
        Children.Add(submitButton);
        Children.Add(cancelButton);
    }
}
