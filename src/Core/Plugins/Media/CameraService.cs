namespace Lightning.MAUI.Core.Plugins.Media;

/// <summary>
/// manages camera functionality
/// </summary>
public class CameraService : ICameraService
{
    /// <summary>
    /// determines if the camera is available
    /// </summary>
    public bool IsCameraAvailable()
    {
        return MediaPicker.Default.IsCaptureSupported;
    }

    /// <summary>
    /// takes a photo using the device camera
    /// </summary>
    public async Task<byte[]> TakePhotoAsync(string directory = null)
    {
        // When capture is unsupported the method returns an empty array, not null.
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult photo = await MediaPicker.Default.CapturePhotoAsync();

            // A null result, such as a cancelled capture, also ends in the empty array below.
            if (photo != null)
            {
                // save the file into local storage
                string localFilePath = Path.Combine(directory ?? FileSystem.CacheDirectory, photo.FileName);

                // File.Create overwrites any file with the same name in the directory.
                await using Stream localFileStream = File.Create(localFilePath);
                await using Stream sourceStream = await photo.OpenReadAsync();

                using var memoryStream = new MemoryStream();
                // The photo is buffered so the same bytes can be written to disk and returned.
                await sourceStream.CopyToAsync(memoryStream);

                byte[] data = memoryStream.ToArray();
                await localFileStream.WriteAsync(data);

                return data;
            }
        }

        // An empty array means no photo was taken.
        return [];
    }

    /// <summary>
    /// determines if the pick photo async is supported
    /// </summary>
    public bool IsPickPhotoSupported()
    {
        return MediaPicker.Default.IsCaptureSupported;
    }


    /// <summary>
    /// allows a user to pick a photo async and returns appropriate data
    /// </summary>
    public async Task<byte[]?> PickPhotoAsync()
    {
        FileResult? photo = await MediaPicker.Default.PickPhotoAsync();

        if (photo == null)
        {
            // Null means no photo was picked, which differs from the empty array TakePhotoAsync
            // returns.
            return default;
        }

        await using Stream stream = await photo.OpenReadAsync();

        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);

        return memoryStream.ToArray();
    }
}
