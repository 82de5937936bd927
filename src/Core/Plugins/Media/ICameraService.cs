/*
 * Camera contract: an availability check, plus capture or pick calls that return image bytes. The
 * capture directory defaults to null.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Plugins.Media;

public interface ICameraService
{
    bool IsCameraAvailable();

    Task<byte[]> TakePhotoAsync(string directory = null);

    Task<byte[]> PickPhotoAsync();
}
