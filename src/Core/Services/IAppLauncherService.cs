/*
 * Asynchronous launcher contract: open device settings or a URL, check URL support, and read the
 * device name.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IAppLauncherService
{
    Task<bool> OpenDeviceSettings();

    Task<bool> OpenUrl(string urlText);

    Task<string> DeviceName();

    Task<bool> CanOpenUrl(string urlText);
}
