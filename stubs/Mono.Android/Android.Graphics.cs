// Stand-in for Android.Graphics (Mono.Android): Color, RectF, Bitmap, BitmapFactory and Matrix. Bitmaps are
// SkiaSharp bitmaps, so images are really decoded, transformed and encoded.
using SkiaSharp;

namespace Android.Graphics;

public readonly struct Color(int argb)
{
	public static Color Transparent => new(0);

	public int ToArgb() => argb;
}

/// <summary>
/// A 2D transform; Post* operations apply after what is already set, as on Android.
/// </summary>
public class Matrix : IDisposable
{
	internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

	public bool PostRotate(float degrees)
	{
		Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
		return true;
	}

	public bool PostScale(float sx, float sy)
	{
		Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
		return true;
	}

	/// <summary>
	/// Transforms the rectangle in place into the bounds of its mapped corners.
	/// </summary>
	public void MapRect(RectF rect)
	{
		var mapped = Value.MapRect(new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom));
		(rect.Left, rect.Top, rect.Right, rect.Bottom) = (mapped.Left, mapped.Top, mapped.Right, mapped.Bottom);
	}

	public void Dispose() { }
}

public class RectF(float left, float top, float right, float bottom)
{
	public float Left { get; set; } = left;
	public float Top { get; set; } = top;
	public float Right { get; set; } = right;
	public float Bottom { get; set; } = bottom;

	public float Width() => Right - Left;
	public float Height() => Bottom - Top;
}

/// <summary>
/// A decoded image.
/// </summary>
public sealed class Bitmap : IDisposable
{
	SKBitmap _bitmap;

	internal Bitmap(SKBitmap bitmap) => _bitmap = bitmap;

	public int Width => _bitmap.Width;
	public int Height => _bitmap.Height;

	/// <summary>
	/// Image file formats a bitmap can be written in.
	/// </summary>
	public sealed class CompressFormat
	{
		public static readonly CompressFormat Png = new(SKEncodedImageFormat.Png);

		internal SKEncodedImageFormat Format { get; }

		CompressFormat(SKEncodedImageFormat format) => Format = format;
	}

	/// <summary>
	/// Writes the bitmap to the stream in the given format; false when it could not be encoded.
	/// </summary>
	public bool Compress(CompressFormat format, int quality, Stream stream)
	{
		using var data = _bitmap.Encode(format.Format, quality);
		if (data is null)
			return false;
		data.SaveTo(stream);
		return true;
	}

	/// <summary>
	/// A new bitmap from the (x, y, width, height) part of the source, transformed by the matrix; the
	/// result is as large as the transformed part.
	/// </summary>
	public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix? m, bool filter)
	{
		var matrix = m?.Value ?? SKMatrix.Identity;
		var bounds = matrix.MapRect(SKRect.Create(width, height));
		var result = new SKBitmap(new SKImageInfo((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source._bitmap.ColorType, SKAlphaType.Premul));
		using (var canvas = new SKCanvas(result))
		using (var image = SKImage.FromBitmap(source._bitmap))
		{
			canvas.Clear(SKColors.Transparent);
			canvas.Translate(-bounds.Left, -bounds.Top);
			canvas.Concat(in matrix);
			canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), Sampling(filter), null);
		}
		return new Bitmap(result);
	}

	public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		=> new(src._bitmap.Resize(new SKImageInfo(dstWidth, dstHeight, src._bitmap.ColorType, src._bitmap.AlphaType), Sampling(filter)));

	static SKSamplingOptions Sampling(bool filter) => new(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);

	/// <summary>
	/// Frees the pixels; the bitmap can't be used after this.
	/// </summary>
	public void Recycle() => _bitmap.Dispose();

	public void Dispose() => _bitmap.Dispose();
}

public static class BitmapFactory
{
	/// <summary>
	/// Decodes an image stream; null when it is not an image.
	/// </summary>
	public static Bitmap? DecodeStream(Stream? stream)
	{
		if (stream is null)
			return null;
		var bitmap = SKBitmap.Decode(stream);
		return bitmap is null ? null : new Bitmap(bitmap);
	}
}
