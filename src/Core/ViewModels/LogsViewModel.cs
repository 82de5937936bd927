/*
 * Lists the log files in the app's data directory and sends the selected ones, with an optional
 * recipient address, to a logs service. When the page appears, RefreshFilesAsync fills Files with
 * every entry selected. SendCommand then runs SendLogs, which validates Email, passes the selected
 * items to UploadFiles and wraps the returned assets in a LogsNotification. UploadFiles reads each
 * file into memory and uploads it, skipping any upload that does not report success. Errors are
 * logged and shown to the user as dialog alerts instead of being rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Validation;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models.Media;
using Lightning.MAUI.Core.Shared.Models.Notifications;
using Lightning.MAUI.Resources;
using Microsoft.Maui.Storage;

namespace Lightning.MAUI.Core.ViewModels
{
    public class LogsViewModel : BasePageViewModel
    {
        readonly ILogsServiceClient _LogsClient;
        readonly IValidationService _ValidationService;
        /// <summary>
        /// Set on the first refresh and reused on later ones.
        /// </summary>
        string _LogsFolder;
        readonly IAppSettingsService AppSettingsService;

        public LogsViewModel(ILogsServiceClient logsClient, IValidationService validationService, IAppSettingsService appSettingsService)
        {
            _LogsClient = logsClient;
            _ValidationService = validationService;
            AppSettingsService = appSettingsService;
        }

        public override async Task ViewAppearedAsync()
        {
            await base.ViewAppearedAsync();
            // Scans the folder each time the page appears, so log files written since the last
            // visit are listed.
            await RefreshFilesAsync();
        }

        public override string PageName => AppResources.LogsPageTitle;

        IList<LogFileItem> _Files = new List<LogFileItem>();
        public IList<LogFileItem> Files
        {
            get => _Files;
            set => SetProperty(ref _Files, value);
        }

        string _Email = string.Empty;
        [RegularExpressionValidator(Pattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$", Message = "Enter a valid email address or leave empty.", Required = false)]
        public string Email
        {
            get => _Email;
            set
            {
                SetProperty(ref _Email, value);
                // Runs this property's check on every assignment, including the reset to empty
                // after a successful send.
                _ValidationService.Validate(this, () => Email);
            }
        }

        string _EmailInvalid = string.Empty;
        public string EmailInvalid
        {
            get => _EmailInvalid;
            set => SetProperty(ref _EmailInvalid, value);
        }

        AsyncRelayCommand _SendCommand;
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public AsyncRelayCommand SendCommand => _SendCommand = _SendCommand ?? new AsyncRelayCommand(SendLogs);

        async Task RefreshFilesAsync()
        {
            try
            {
                _LogsFolder = _LogsFolder ?? $"{FileSystem.Current.AppDataDirectory}/logs";
                var files = Directory.GetFiles(_LogsFolder);
                // If the folder holds no files, Files keeps its current list rather than being
                // replaced. If the folder does not exist, GetFiles throws and the catch below
                // reports it.
                if (files.Length == 0) return;

                // Every item starts selected, so by default a send includes all files.
                var logFiles = files.Select(file =>
                {
                    var fileInfo = new FileInfo(file);
                    return new LogFileItem
                    {
                        Selected = true,
                        Name = fileInfo.Name,
                        Path = file
                    };
                }).ToList();

                Files = logFiles;
            }
            catch (Exception ex)
            {
                _Log.LogException("LogsViewModel", "Failed to retrieve a list of log files.", ex);
                await DialogService.AlertAsync("We were unable to get a list of your log files.", AppResources.Error, AppResources.Ok);
            }
        }

        public async Task SendLogs()
        {
            try
            {
                if (Files == null || Files.Count == 0)
                    return;

                // Stops before any upload when the email does not pass its pattern.
                if (!_ValidationService.ValidateAll(this))
                    return;

                var attachments = await UploadFiles(Files.Where(f => f.Selected).ToList());

                // An empty result means nothing was uploaded. For example, three selected files
                // whose uploads all fail produce an empty list.
                if (attachments == null || attachments.Count == 0)
                {
                    await DialogService.AlertAsync("No files were uploaded.", AppResources.Error, AppResources.Ok);
                    return;
                }

                // Recipients takes Email exactly as entered, which may be empty.
                var notification = new LogsNotification()
                {
                    Files = attachments,
                    Recipients = Email,
                };

                var result = await _LogsClient.SendLogs(notification);

                if (result.Status != Shared.Enums.ServiceResultStatus.Success)
                {
                    await DialogService.AlertAsync("Unable to send log files.", AppResources.Error, AppResources.Ok);
                    return;
                }

                // Restores the default all-selected state for the next send.
                Files.ForEach(f => f.Selected = true); // reset the selection
                Email = string.Empty;

                await DialogService.AlertAsync("Logs files sent successfully.", AppResources.CompleteText, AppResources.Ok);
            }
            catch (Exception ex)
            {
                await DialogService.AlertAsync("We were unable to upload and these files.", AppResources.Error, AppResources.Ok);
                _Log.LogException("LogsViewModel", "Error sending logs.", ex);
            }
        }

        async Task<List<MediaAsset>> UploadFiles(List<LogFileItem> files)
        {
            if (Files == null || Files.Count == 0) return null;

            var outputFiles = new List<MediaAsset>();

            foreach (var file in files)
            {
                var asset = new MediaAsset
                {
                    Name = file.Name,
                    FileName = file.Path
                };

                // The whole file is copied into a MemoryStream and then into an array, so each
                // upload holds the file's full content in memory.
                using (var stream = File.OpenRead(file.Path))
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);

                    // The payload returned by the service is collected, not the local asset built
                    // above.
                    var result = await _LogsClient.UploadLogfile(asset, ms.ToArray());

                    if (result.Status != Shared.Enums.ServiceResultStatus.Success)
                    {
                        _Log.LogDebug(GetType().Name, $"Unable to upload log file {file.Path}", AppSettingsService.LogLevel);
                        // A failed upload is only logged at debug level before moving on, so the
                        // result can hold fewer assets than were selected.
                        continue;
                    }

                    outputFiles.Add(result.Payload);
                }
            }

            return outputFiles;
        }
    }
}
