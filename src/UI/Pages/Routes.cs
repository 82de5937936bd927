namespace Lightning.MAUI.UI.Pages;

/// <summary>
/// Shell route names. Each value is the page type name, as the literal route strings elsewhere
/// use; the *Page members are other names for the same routes.
/// </summary>
public static class Routes
{
	public const string Account = "AccountPage";
	public const string AccountPage = Account;
	public const string ActivityLog = "ActivityLogPage";
	public const string Area = "AreaPage";
	public const string AuthCode = "AuthCodePage";
	public const string CaptureTimeNotesExpense = "CaptureTimeNotesExpensePage";
	public const string ClaimDetails = "ClaimDetailsPage";
	public const string ClaimDetailsPage = ClaimDetails;
	public const string ClaimGallery = "ClaimGalleryPage";
	public const string ContentInventoryLog = "ContentInventoryLogPage";
	public const string ContentInventorySheet = "ContentInventorySheetPage";
	public const string ContentsReport = "ContentsReportPage";
	public const string DateTime = "DateTimePage";
	public const string Dimension = "DimensionPage";
	public const string FieldReport = "FieldReportPage";
	public const string ForgotPassword = "ForgotPasswordPage";
	public const string Hover = "HoverPage";
	public const string HoverExterior = "HoverExteriorPage";
	public const string ImageDetails = "ImageDetailsPage";
	public const string InsurerDetails = "InsurerDetailsPage";
	public const string Length = "LengthPage";
	/// <summary>Top-level ShellContent (AppShell.xaml): absolute, as Shell takes no relative route to its own items.</summary>
	public const string Login = "//LoginPage";
	public const string Logs = "LogsPage";
	public const string MandatorySelect = "MandatorySelectPage";
	public const string MandatorySelectAdd = "MandatorySelectAddPage";
	/// <summary>Top-level ShellContent (AppShell.xaml): absolute, as Shell takes no relative route to its own items.</summary>
	public const string Map = "//MapPage";
	public const string MultiSelect = "MultiSelectPage";
	public const string MultiSelectAdd = "MultiSelectAddPage";
	public const string PhotoCapture = "PhotoCapturePage";
	public const string PhotoCapturePage = PhotoCapture;
	public const string PolicyDetails = "PolicyDetailsPage";
	public const string RejectionDetails = "RejectionDetailsPage";
	public const string SingleSelect = "SingleSelectPage";
	public const string SubmissionLog = "SubmissionLogPage";
	public const string TermsAndConditions = "TermsAndConditionsPage";
	public const string Text = "TextPage";
	public const string TneView = "TneViewPage";
	public const string TneViewPage = TneView;
	public const string Toolbox = "ToolboxPage";
	public const string UpdatePassword = "UpdatePasswordPage";
}
