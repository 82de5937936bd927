/*
 * Uploads a log file as a multipart form and posts a logs notification to the media service's logs
 * routes. For the upload, the MediaAsset is serialized and read back as a string dictionary to
 * make the form fields. The bytes are then attached under the asset's file name in the "file"
 * part.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Serialization;
using Lightning.MAUI.Core.Shared.Models.Notifications;

namespace Lightning.MAUI.Core.Services.Clients
{
    public class LogsServiceClient : BaseClient, ILogsServiceClient
    {
        const string URL = "media/api/v1-logs/logs";

        private readonly IRestService _RestService;

        public LogsServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        public Task<ServiceResult<MediaAsset>> UploadLogfile(MediaAsset model, byte[] data)
        {
            // Null or empty data returns a finished Failure result without any network call, so
            // the caller still gets a ServiceResult and no exception.
            if (data == null || data.Length <= 0)
            {
                return Task.FromResult(new ServiceResult<MediaAsset>
                {
                    Status = ServiceResultStatus.Failure,
                    Message = "No file data found."
                });
            }

            // The serialize-then-deserialize round trip turns the model's properties into
            // name/value pairs that are sent as form fields.
            var formParams = Serializer.Deserialize<Dictionary<string, string>>(Serializer.Serialize(model));

            var fileData = new Dictionary<string, byte[]> { { model.FileName, data } };

            return HandleResponse(_RestService.PostFormMultipartFileAndFormAsync<ServiceResult<MediaAsset>>(URL, "file", fileData, formParams));
        }

        public Task<ServiceResult> SendLogs(LogsNotification notification)
        {
            // This send path is the upload URL with "/send" appended, written out in full.
            return HandleResponse(_RestService.PostAsync<ServiceResult, LogsNotification>("media/api/v1-logs/logs/send", notification));
        }
    }
}
