/*
 * Synchronous image transforms on byte arrays: resize to a width and height, rotate by degrees, or
 * do both in one call.
 */
namespace Lightning.MAUI.Core.Plugins.Media;

public interface IImageAdjustmentService
{
    byte[] ResizeImage(byte[] imageData, int width, int height);

    byte[] RotateImage(byte[] imageData, int degrees);

    byte[] RotateAndResizeImage(byte[] imageData, int width, int height, int degrees);
}
