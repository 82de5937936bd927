using Android.Content;
using Android.Graphics;
using Android.Provider;

using Lightning.MAUI.Platforms.Android.Plugins.Media;
using Android.Views;


using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Plugins.Media;

/// <summary>
/// image adjustment service
/// </summary>
/// <remarks>
/// constructor
/// </remarks>
public class ImageAdjustmentService() : IImageAdjustmentService
{
    /// <summary>
    /// rotates and resises an image
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="degrees"></param>
    /// <param name="imageData"></param>
    public byte[] RotateAndResizeImage(byte[] imageData, int width, int height, int degrees)
    {
        // Resizing needs both dimensions; if either is zero, the size is kept.
        bool resize = width != 0 && height != 0;

        // Bail out early if we are not resizing or rotating the image
        if (!resize && degrees == 0)
        {
            // The caller's own array is returned, not a copy.
            return imageData;
        }

        using var stream = new MemoryStream(imageData);
        var sourceBitmap = BitmapFactory.DecodeStream(stream);

        using var matrix = new Matrix();

        // Only rotate if we need to
        if (degrees > 0)
        {
            matrix.PostRotate(degrees);
        }

        // Only scale if we need to
        if (resize)
        {
            // These are ratios, not sizes: a target of 800 on a 1600-pixel source gives 0.5. Each
            // axis scales on its own, so the aspect ratio can change. The ratios are taken against
            // the rotated bounds, so the output matches the target size.
            var rotatedBounds = new Android.Graphics.RectF(0, 0, sourceBitmap.Width, sourceBitmap.Height);
            matrix.MapRect(rotatedBounds);
            float scaleWidth = (float)width / rotatedBounds.Width();
            float scaleHeight = (float)height / rotatedBounds.Height();
            matrix.PostScale(scaleWidth, scaleHeight);
        }

        // Filtering is off here, unlike RotateImage and RotateBitmap.
        Bitmap resizedBitmap = Bitmap.CreateBitmap(sourceBitmap, 0, 0, sourceBitmap.Width, sourceBitmap.Height, matrix, false);

        // The source is recycled only after CreateBitmap has read from it.
        sourceBitmap.Recycle();

        byte[] transformedImageData = resizedBitmap.ExportToArray();
        

        return transformedImageData;
    }

    /// <summary>
    /// resizes an image
    /// </summary>
    public byte[] ResizeImage(byte[] imageData, int targetWidth, int targetHeight)
    {
        using var memoryStream = new MemoryStream(imageData);

        using Bitmap? originalImage = BitmapFactory.DecodeStream(memoryStream);

        if (originalImage == null)
        {
            // Undecodable data throws here, while RotateImage returns null instead.
            throw new ArgumentException("Could not decode image data.", nameof(imageData));
        }

        using Bitmap? originalBitmap = RotateBitmap(originalImage, 90);

        double ratioX = (double)targetWidth / (double)originalBitmap.Width;

        double ratioY = (double)targetHeight / (double)originalBitmap.Height;

        // The larger ratio makes the result cover both targets. For example, 4000x3000 scaled to
        // 1000x1000 gives ratios 0.25 and 0.333, so the output is 1333x1000.
        double ratio = Math.Max(ratioX, ratioY);

        // A ratio above 1 would upscale, and a ratio of zero or below comes from non-positive
        // targets. Both return the original bytes, which are not rotated.
        if(ratio <= 0 || ratio > 1)
        {
            return imageData;
        }
        double newWidth = ratio * originalBitmap.Width;

        double newHeight = ratio * originalBitmap.Height;

        // The cast truncates, so 1333.3 becomes 1333.
        using var resizedBitmap = Bitmap.CreateScaledBitmap(originalBitmap, (int)newWidth, (int)newHeight, true);
        
        return resizedBitmap.ExportToArray();
    }

    /// <summary>
    /// rotates an image
    /// </summary>
    public byte[]? RotateImage(byte[] imageData, int degrees)
    {
        using var memoryStream = new MemoryStream(imageData);

        Bitmap? originalImage = BitmapFactory.DecodeStream(memoryStream);

        if (originalImage == null)
        {
            // Undecodable data gives null.
            return null;
        }

        var matrix = new Matrix();

        matrix.PostRotate(degrees);

        Bitmap? rotatedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);

        return rotatedBitmap.ExportToArray();
    }


    /// <summary>
    /// rotate a bitmap
    /// </summary>
    private static Bitmap RotateBitmap(Bitmap source, int degrees)
    {
        var matrix = new Matrix();

        matrix.PostRotate(degrees);

        // This returns a new bitmap, and the caller disposes it.
        return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
    }
}
