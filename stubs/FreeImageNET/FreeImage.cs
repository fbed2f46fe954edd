// Stand-in for the FreeImage .NET wrapper (FreeImageNET, namespace FreeImageAPI), which the package
// registry does not serve. Written from what the AtlasBuilder calls; it is not FreeImage.
//
// A bitmap is held as 32-bit pixels: width, height and the pixel bytes in B, G, R, A order
// (FreeImage's 32-bit layout on little-endian machines), rows from top to bottom, 4 * width bytes
// per row. PNG, JPEG and BMP are encoded through WPF's codecs; Targa is written and read by hand,
// other formats are read through WPF's decoders.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FreeImageAPI
{
	/// <summary>Creates, converts and saves bitmaps.</summary>
	public static class FreeImage
	{
		internal sealed class Dib
		{
			public int Width;
			public int Height;
			/// <summary>B, G, R, A per pixel, top row first, 4 * Width bytes per row.</summary>
			public byte[] Pixels;
		}

		private const int TargaHeaderSize = 18;

		/// <summary>Frees the bitmap and sets <paramref name="dib"/> to the null handle.</summary>
		public static void UnloadEx(ref FIBITMAP dib)
		{
			dib = new FIBITMAP();
		}

		// ---------------------------------------------------------------- raw bits

		/// <summary>
		/// Makes a bitmap from 32-bit raw pixels (B, G, R, A bytes). <paramref name="bits"/> holds
		/// <paramref name="height"/> rows <paramref name="pitch"/> bytes apart; with
		/// <paramref name="topdown"/> the first row is the top of the image, otherwise the bottom.
		/// The depth and masks are not read: callers only pass 32-bit pixels.
		/// </summary>
		public static FIBITMAP ConvertFromRawBits(byte[] bits, int width, int height, int pitch, uint bpp, uint red_mask, uint green_mask, uint blue_mask, bool topdown)
		{
			Dib dib = new Dib { Width = width, Height = height, Pixels = new byte[width * height * 4] };
			int stride = width * 4;
			for (int y = 0; y < height; y++)
				Buffer.BlockCopy(bits, (topdown ? y : height - 1 - y) * pitch, dib.Pixels, y * stride, stride);
			return new FIBITMAP { Dib = dib };
		}

		/// <summary>
		/// Copies the bitmap's pixels into <paramref name="bits"/> as 32-bit B, G, R, A bytes, one row
		/// every <paramref name="pitch"/> bytes; with <paramref name="topdown"/> the top row comes
		/// first, otherwise the bottom row. The depth and masks are not read.
		/// </summary>
		public static void ConvertToRawBits(byte[] bits, FIBITMAP dib, int pitch, uint bpp, uint red_mask, uint green_mask, uint blue_mask, bool topdown)
		{
			Dib d = dib.Dib;
			int stride = d.Width * 4;
			for (int y = 0; y < d.Height; y++)
				Buffer.BlockCopy(d.Pixels, y * stride, bits, (topdown ? y : d.Height - 1 - y) * pitch, stride);
		}

		/// <summary>Width of the bitmap in pixels, 0 for the null handle.</summary>
		public static uint GetWidth(FIBITMAP dib)
		{
			return dib.IsNull ? 0 : (uint)dib.Dib.Width;
		}

		/// <summary>Height of the bitmap in pixels, 0 for the null handle.</summary>
		public static uint GetHeight(FIBITMAP dib)
		{
			return dib.IsNull ? 0 : (uint)dib.Dib.Height;
		}

		// ---------------------------------------------------------------- load

		/// <summary>
		/// Loads an image file as a 32-bit bitmap: a .tga through <see cref="DecodeTarga"/>, any other
		/// file through WPF's decoders. Returns the null handle when the file can't be read or decoded.
		/// </summary>
		public static FIBITMAP LoadEx(string filename)
		{
			try
			{
				byte[] file = File.ReadAllBytes(filename);
				if (string.Equals(Path.GetExtension(filename), ".tga", StringComparison.OrdinalIgnoreCase))
					return new FIBITMAP { Dib = DecodeTarga(file) };
				BitmapSource bgra = new FormatConvertedBitmap(BitmapFrame.Create(new MemoryStream(file), BitmapCreateOptions.None, BitmapCacheOption.OnLoad), PixelFormats.Bgra32, null, 0);
				Dib d = new Dib { Width = bgra.PixelWidth, Height = bgra.PixelHeight };
				d.Pixels = new byte[d.Width * d.Height * 4];
				bgra.CopyPixels(d.Pixels, d.Width * 4, 0);
				return new FIBITMAP { Dib = d };
			}
			catch (Exception)
			{
				return new FIBITMAP();
			}
		}

		/// <summary>
		/// Reads a true-color Targa, uncompressed (image type 2) or run-length encoded (type 10), of
		/// 24 or 32 bits (24 bits read as opaque), rows from the bottom up or, with bit 5 of the
		/// descriptor, from the top down. Null for any other kind; a short file throws.
		/// </summary>
		private static Dib DecodeTarga(byte[] file)
		{
			int type = file[2], size = file[16] / 8;
			if ((type != 2 && type != 10) || (size != 3 && size != 4))
				return null;
			int width = file[12] | file[13] << 8, height = file[14] | file[15] << 8;
			Dib d = new Dib { Width = width, Height = height, Pixels = new byte[width * height * 4] };
			bool topDown = (file[17] & 0x20) != 0;
			// The pixels follow the header, the id field and the color map, when there is one
			// (its length in bytes 5-6, its entry size in bits in byte 7).
			int at = TargaHeaderSize + file[0] + (file[1] == 1 ? (file[5] | file[6] << 8) * ((file[7] + 7) / 8) : 0);
			// A run-length packet starts with a byte: high bit set, one pixel repeated; clear, pixels
			// stored one by one; the low 7 bits are the pixel count less one.
			int left = 0;
			bool repeat = false;
			for (int i = 0; i < width * height; i++)
			{
				if (type == 10 && left-- == 0)
				{
					repeat = file[at] >= 0x80;
					left = file[at++] & 0x7F;
				}
				int y = i / width, o = ((topDown ? y : height - 1 - y) * width + i % width) * 4;
				d.Pixels[o] = file[at];
				d.Pixels[o + 1] = file[at + 1];
				d.Pixels[o + 2] = file[at + 2];
				d.Pixels[o + 3] = size == 4 ? file[at + 3] : (byte)255;
				if (!repeat || left == 0)
					at += size;
			}
			return d;
		}

		// ---------------------------------------------------------------- formats

		/// <summary>The usual extension of a format, without the dot ("png").</summary>
		public static string GetPrimaryExtensionFromFIF(FREE_IMAGE_FORMAT fif)
		{
			switch (fif)
			{
				case FREE_IMAGE_FORMAT.FIF_BMP: return "bmp";
				case FREE_IMAGE_FORMAT.FIF_JPEG: return "jpg";
				case FREE_IMAGE_FORMAT.FIF_PNG: return "png";
				default: return "tga";
			}
		}

		// ---------------------------------------------------------------- save

		/// <summary>
		/// Saves the bitmap in <paramref name="format"/> to <paramref name="filename"/>, its extension
		/// changed to the format's own when it is not that already ("atlas" becomes "atlas.png").
		/// PNG, BMP and Targa keep the alpha; JPEG has none, so it is dropped. Returns false when
		/// encoding or writing fails.
		/// </summary>
		public static bool SaveEx(FIBITMAP dib, string filename, FREE_IMAGE_FORMAT format)
		{
			Dib d = dib.Dib;
			string extension = GetPrimaryExtensionFromFIF(format);
			if (!string.Equals(Path.GetExtension(filename), "." + extension, StringComparison.OrdinalIgnoreCase))
				filename = Path.ChangeExtension(filename, extension);
			try
			{
				byte[] encoded;
				if (format == FREE_IMAGE_FORMAT.FIF_TARGA)
					encoded = EncodeTarga(d.Width, d.Height, d.Pixels);
				else if (format == FREE_IMAGE_FORMAT.FIF_JPEG)
					encoded = EncodeWithWpf(format, d.Width, d.Height, DropAlpha(d.Pixels), false);
				else
					encoded = EncodeWithWpf(format, d.Width, d.Height, d.Pixels, true);
				File.WriteAllBytes(filename, encoded);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>B, G, R, A pixels to B, G, R pixels.</summary>
		private static byte[] DropAlpha(byte[] bgra)
		{
			int count = bgra.Length / 4;
			byte[] bgr = new byte[count * 3];
			for (int i = 0, s = 0, t = 0; i < count; i++, s += 4, t += 3)
			{
				bgr[t] = bgra[s];
				bgr[t + 1] = bgra[s + 1];
				bgr[t + 2] = bgra[s + 2];
			}
			return bgr;
		}

		/// <summary>
		/// Uncompressed 32-bit true-color Targa: the 18-byte header (no id, no color map, image type
		/// 2, 8 alpha bits, rows from the bottom up as most readers expect), then the B, G, R, A
		/// pixels.
		/// </summary>
		private static byte[] EncodeTarga(int width, int height, byte[] pixels)
		{
			int stride = width * 4;
			byte[] file = new byte[TargaHeaderSize + stride * height];
			file[0] = 0;                          // id length
			file[1] = 0;                          // no color map
			file[2] = 2;                          // uncompressed true-color
			// bytes 3-7: color map specification, unused; bytes 8-11: x and y origin, 0
			file[12] = (byte)(width & 0xFF);
			file[13] = (byte)(width >> 8);
			file[14] = (byte)(height & 0xFF);
			file[15] = (byte)(height >> 8);
			file[16] = 32;                        // bits per pixel
			file[17] = 0x08;                      // 8 alpha bits, origin at the bottom left
			for (int y = 0; y < height; y++)
			{
				// File row 0 is the bottom of the image.
				Buffer.BlockCopy(pixels, (height - 1 - y) * stride, file, TargaHeaderSize + y * stride, stride);
			}
			return file;
		}

		/// <summary>PNG, BMP or JPEG file bytes of the pixels (B, G, R, A, or B, G, R without alpha).</summary>
		private static byte[] EncodeWithWpf(FREE_IMAGE_FORMAT format, int width, int height, byte[] pixels, bool hasAlpha)
		{
			PixelFormat pixelFormat = hasAlpha ? PixelFormats.Bgra32 : PixelFormats.Bgr24;
			int stride = width * (hasAlpha ? 4 : 3);
			BitmapSource source = BitmapSource.Create(width, height, 96.0, 96.0, pixelFormat, null, pixels, stride);

			BitmapEncoder encoder;
			switch (format)
			{
				case FREE_IMAGE_FORMAT.FIF_PNG:
					encoder = new PngBitmapEncoder();
					break;
				case FREE_IMAGE_FORMAT.FIF_BMP:
					encoder = new BmpBitmapEncoder();
					break;
				default:
					encoder = new JpegBitmapEncoder { QualityLevel = 75 };
					break;
			}
			encoder.Frames.Add(BitmapFrame.Create(source));
			using (MemoryStream stream = new MemoryStream())
			{
				encoder.Save(stream);
				return stream.ToArray();
			}
		}
	}
}
