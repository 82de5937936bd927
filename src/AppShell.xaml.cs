/*
 * Builds the app's Shell and registers routes for its detail, editor, account and tool pages so
 * that Shell navigation can resolve them by route string. The constructor loads the XAML-defined
 * shell first, then maps each Routes constant to a page type. If anything throws, the error is
 * logged through the app's service provider and reported to Sentry rather than rethrown. In that
 * case the shell is still constructed, possibly with only some of its routes registered.
 */
using Lightning.MAUI.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sentry;
using Lightning.MAUI.UI.Pages.ActivityLog;
using Lightning.MAUI.UI.Pages.Details;
using Lightning.MAUI.UI.Pages.Gallery;
using Lightning.MAUI.UI.Pages.Reports;
using Lightning.MAUI.UI.Pages.Security;
using Lightning.MAUI.UI.Pages.Toolbox;

namespace Lightning.MAUI;

public partial class AppShell : Shell
{
    public AppShell()
    {
        try
        {
            // If InitializeComponent throws, control jumps to the catch and none of the
            // RegisterRoute calls below run.
            InitializeComponent();

            // Routing.RegisterRoute is static, so each mapping applies app-wide. When GoToAsync
            // targets one of these names, Shell creates the matching page. A page left out of this
            // list cannot be reached by its route name.
            Routing.RegisterRoute(Routes.CaptureTimeNotesExpense, typeof(CaptureTimeNotesExpensePage));
            Routing.RegisterRoute(Routes.Logs, typeof(LogsPage));
            Routing.RegisterRoute(Routes.TneView, typeof(TneViewPage));
            Routing.RegisterRoute(Routes.ActivityLog, typeof(ActivityLogPage));
            Routing.RegisterRoute(Routes.SubmissionLog, typeof(SubmissionLogPage));
            Routing.RegisterRoute(Routes.ClaimDetails, typeof(ClaimDetailsPage));
            Routing.RegisterRoute(Routes.InsurerDetails, typeof(InsurerDetailsPage));
            Routing.RegisterRoute(Routes.PolicyDetails, typeof(PolicyDetailsPage));
            Routing.RegisterRoute(Routes.ClaimGallery, typeof(ClaimGalleryPage));
            Routing.RegisterRoute(Routes.ImageDetails, typeof(ImageDetailsPage));
            Routing.RegisterRoute(Routes.PhotoCapture, typeof(PhotoCapturePage));
            Routing.RegisterRoute(Routes.Area, typeof(AreaPage));
            Routing.RegisterRoute(Routes.ContentsReport, typeof(ContentsReportPage));
            Routing.RegisterRoute(Routes.DateTime, typeof(DateTimePage));
            Routing.RegisterRoute(Routes.Dimension, typeof(DimensionPage));
            Routing.RegisterRoute(Routes.FieldReport, typeof(FieldReportPage));
            // The Hover pages are written with their namespace path because that namespace has no
            // using directive above.
            Routing.RegisterRoute(Routes.HoverExterior, typeof(UI.Pages.Hover.HoverExteriorPage));
            Routing.RegisterRoute(Routes.Hover, typeof(UI.Pages.Hover.HoverPage));
            Routing.RegisterRoute(Routes.Length, typeof(LengthPage));
            Routing.RegisterRoute(Routes.MandatorySelectAdd, typeof(MandatorySelectAddPage));
            Routing.RegisterRoute(Routes.MandatorySelect, typeof(MandatorySelectPage));
            Routing.RegisterRoute(Routes.MultiSelectAdd, typeof(MultiSelectAddPage));
            Routing.RegisterRoute(Routes.MultiSelect, typeof(MultiSelectPage));
            Routing.RegisterRoute(Routes.RejectionDetails, typeof(RejectionDetailsPage));
            Routing.RegisterRoute(Routes.SingleSelect, typeof(SingleSelectPage));
            Routing.RegisterRoute(Routes.Text, typeof(TextPage));
            Routing.RegisterRoute(Routes.ContentInventorySheet, typeof(ContentInventorySheetPage));
            Routing.RegisterRoute(Routes.ContentInventoryLog, typeof(ContentInventoryLogPage));
            Routing.RegisterRoute(Routes.Account, typeof(AccountPage));
            Routing.RegisterRoute(Routes.AuthCode, typeof(AuthCodePage));
            Routing.RegisterRoute(Routes.ForgotPassword, typeof(ForgotPasswordPage));
            Routing.RegisterRoute(Routes.TermsAndConditions, typeof(TermsAndConditionsPage));
            Routing.RegisterRoute(Routes.UpdatePassword, typeof(UpdatePasswordPage));
            Routing.RegisterRoute(Routes.Toolbox, typeof(ToolboxPage));
        }
        catch (Exception e)
        {
            // The null-conditional call lets reporting go on when the service provider yields no
            // logger. The exception still reaches Sentry either way.
            var logger = App.ServiceProvider.GetService<ILogger<App>>();
            logger?.LogError(e, "Failed to initialize AppShell constructor");
            SentrySdk.CaptureException(e);
        }
    }
}
