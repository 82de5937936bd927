/*
 * Declares two calls. One uploads a log file's bytes along with its MediaAsset description and
 * returns the stored asset; the other sends a LogsNotification.
 */
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Models.Media;
using Lightning.MAUI.Core.Shared.Models.Notifications;


namespace Lightning.MAUI.Core.Services.Contracts
{

    public interface ILogsServiceClient
    {
        Task<ServiceResult<MediaAsset>> UploadLogfile(MediaAsset model, byte[] data);
        Task<ServiceResult> SendLogs(LogsNotification notification);
    }
}
