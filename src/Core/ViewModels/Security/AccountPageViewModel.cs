/*
 * Backs the account page: it shows the signed-in user's details, the app version and the current
 * logging level. It also exposes commands to change the password, open the legal pages, change the
 * log level, view log files, log out and open the app download page. The password, terms and
 * privacy commands can only run while Connected is true, and the update command only while an
 * update is available. The log-level flow runs from ChangeLogLevel through an action sheet to
 * LogLevelSelected, which stores the choice and refreshes LogLevel.
 */
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources;
using Microsoft.Maui.ApplicationModel;

namespace Lightning.MAUI.Core.ViewModels.Security;

public class AccountPageViewModel : BaseBioSecurityPageViewModel
{

    #region Fields

    /// <summary>
    /// Each backing field stays null until its property is first read; the ?? pattern then builds
    /// the command once and reuses it on later reads.
    /// </summary>
    AsyncRelayCommand _OpenUpdatePasswordPageCommand;
    public AsyncRelayCommand OpenUpdatePasswordPageCommand =>
        _OpenUpdatePasswordPageCommand ?? (_OpenUpdatePasswordPageCommand = new AsyncRelayCommand(OpenUpdatePasswordPage, () => Connected));

    AsyncRelayCommand _OpenTermsAndConditionsCommand;
    public AsyncRelayCommand OpenTermsAndConditionsCommand =>
        _OpenTermsAndConditionsCommand ?? (_OpenTermsAndConditionsCommand = new AsyncRelayCommand(OpenTermsAndConditionsPage, () => Connected));

    AsyncRelayCommand _OpenPrivacyPolicyCommand;
    public AsyncRelayCommand OpenPrivacyPolicyCommand =>
        _OpenPrivacyPolicyCommand ?? (_OpenPrivacyPolicyCommand = new AsyncRelayCommand(OpenPrivacyPolicyPage, () => Connected));

    AsyncRelayCommand _changeLogLevelCommand;
    public AsyncRelayCommand ChangeLogLevelCommand =>
        _changeLogLevelCommand ?? (_changeLogLevelCommand = new AsyncRelayCommand(ChangeLogLevel));

    AsyncRelayCommand _LogoutCommand;
    public AsyncRelayCommand LogoutCommand =>
        _LogoutCommand ?? (_LogoutCommand = new AsyncRelayCommand(async () => await Logout(BiometricService)));

    AsyncRelayCommand _LogfilesCommand;
    public AsyncRelayCommand LogfilesCommand =>
        _LogfilesCommand ?? (_LogfilesCommand = new AsyncRelayCommand(async () => await NavigationService.GoToAsync("LogsPage")));

    AsyncRelayCommand _updateCommand;
    public AsyncRelayCommand UpdateCommand =>
        _updateCommand ?? (_updateCommand = new AsyncRelayCommand(OpenApplicationDownloadPage, () => IsUpdateAvailable));

    #endregion

    #region Properties
    public override string PageName => AppResources.AboutPageTitle;

    /// <summary>
    /// Each adjuster property yields null when UserService has no current user, because of the ?.
    /// access.
    /// </summary>
    public string AdjusterName => UserService.User?.Name;
    public string AdjusterInitials => UserService.User?.Adjuster;
    public string AdjusterEmail => UserService.User?.Email;

    /// <summary>
    /// Returns the app version to display on the form
    /// </summary>
    public string Version => $"{AppSettingsService.AppSettings.Version} ({AppSettingsService.AppSettings.BuildNumber}) - {AppSettingsService.AppSettings.Environment.ToStringValue().ToUpper()}";
    public bool IsUpdateAvailable => AppSettingsService.IsUpdateAvailable;
    public string LogLevel => GetLogLevelText();
    #endregion

    #region Methods

    private async Task OpenUpdatePasswordPage()
    {
        AppInsightsService.TrackEvent( "MY_PROFILE", "UPDATE_PASSWORD_PAGE");

        await NavigationService.GoToAsync("UpdatePasswordPage", false);
    }
    
    private async Task OpenApplicationDownloadPage()
    {
        await AppLauncherService.OpenUrl(AppSettingsService.CoreApplicationSettings.ApplicationDownloadUrl);
    }
   
    private async Task OpenTermsAndConditionsPage()
    {
        await AppLauncherService.OpenUrl("https://www.claimsco.example/terms-conditions");
    }
    
    private async Task OpenPrivacyPolicyPage()
    {
        await AppLauncherService.OpenUrl("https://www.claimsco.example/global-privacy-policy");
    }

    private async Task ChangeLogLevel()
    {
        // Runs the dialog on the main thread, whichever thread runs the command.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The sheet offers only the Detailed and Basic labels and passes the chosen text to
            // LogLevelSelected.
            await DialogService.ShowActionSheet(AppResources.DialogSelectLoggingLevel, string.Empty, AppResources.Cancel, null, LogLevelSelected, new[]
            {
                AppResources.Detailed,
                AppResources.Basic,
            });
        });
    }

    /// <summary>
    /// Maps the stored level to the two labels offered in the sheet: Verbose shows as Detailed and
    /// Warning as Basic. Any other level falls back to the enum's own name.
    /// </summary>
    private string GetLogLevelText() => AppSettingsService.LogLevel switch
    {
        LogEventLevel.Verbose => AppResources.Detailed,
        LogEventLevel.Warning => AppResources.Basic,
        _ => AppSettingsService.LogLevel.ToString()
    };

    private void LogLevelSelected(string logLevel)
    {
        // Wraps the change in an entry/exit log scope whose lambda reports the current log level.
        using (_Log.LogInOut(() =>AppSettingsService.LogLevel.ToString()))
        {
            // Compares against the localized Detailed text, so picking Detailed stores Verbose and
            // any other string, Basic included, stores Warning.
            AppSettingsService.LogLevel = logLevel == AppResources.Detailed ? LogEventLevel.Verbose : LogEventLevel.Warning;

            // Raises a change for LogLevel so the displayed label re-reads GetLogLevelText.
            OnPropertyChangedUpdateSubmitStatus(nameof(LogLevel));
        }
    }

    #endregion
}
