/*
 * Builds platform-specific image paths and image sources from a bare name and an optional folder.
 */
namespace Lightning.MAUI.Helpers
{
    public static class ImageHelper
    {
        public static string GetImagePath(string name, string folderName = null)
        {
            // A null folder stays null and concatenates as empty text. For example, name "logo"
            // with folder "icons" on WinUI gives "Assets/icons/logo.png".
            if (folderName != null)
                folderName = folderName + "/"; // require a trailing /

            // On Android and iOS the name is returned unchanged, and the folder is ignored.
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                return name;
            }
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                return name;
            }
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                return "Assets/" + folderName + name + ".png";
            }

            return string.Empty;
        }

        public static ImageSource GetImageSource(string name, string folderName = null)
        {
            if (folderName != null)
                folderName = folderName + "/"; //require a trailing / 

            // The extension is stripped so that ".png" is added once; "logo.jpg" becomes
            // "logo.png".
            name = Path.GetFileNameWithoutExtension(name);

            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                return ImageSource.FromFile(folderName + name + ".png");
            }
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                return ImageSource.FromFile(folderName + name + ".png");
            }
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                return ImageSource.FromFile("Assets/" + folderName + name + ".png");
            }

            // Uses ImageSource's implicit conversion from string for platforms not matched above.
            return string.Empty;
        }
    }
}
