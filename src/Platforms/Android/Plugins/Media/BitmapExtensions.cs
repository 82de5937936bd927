/*
 * Serializes an Android bitmap to PNG bytes through an in-memory stream that is disposed after
 * copying.
 */
using Android.Graphics;
using System.IO;

using AndroidBitmap = Android.Graphics.Bitmap;

namespace Lightning.MAUI.Platforms.Android.Plugins.Media
{
    public static class BitmapExtensions
    {
        public static byte[] ExportToArray(this AndroidBitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is lossless, so Android ignores the quality argument of 100 for this format.
                bitmap.Compress(AndroidBitmap.CompressFormat.Png, 100, ms);
                ms.Flush();
                return ms.ToArray();
            }
        }
    }
}
