// Stand-in for the FreeImage .NET wrapper (FreeImageNET, namespace FreeImageAPI), which the package
// registry does not serve. Written from what the AtlasBuilder calls; it is not FreeImage.
//
// A bitmap is held in a managed table keyed by its handle as 32-bit pixels: width, height and the
// pixel bytes in B, G, R, A order (FreeImage's 32-bit layout on little-endian machines), rows from
// top to bottom, 4 * width bytes per row. PNG, JPEG and BMP are encoded and decoded through WPF's
// codecs; Targa is written and read by hand. Only the WPF paths (EncodeWithWpf, DecodeWithWpf) name
// WPF types, so raw-bit conversion and Targa files also work where WPF cannot be loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FreeImageAPI
{
	/// <summary>Creates, converts, loads and saves bitmaps.</summary>
	public static class FreeImage
	{
		private sealed class Dib
		{
			public int Width;
			public int Height;
			/// <summary>B, G, R, A per pixel, top row first, 4 * Width bytes per row.</summary>
			public byte[] Pixels;
		}

		private static readonly object _lock = new object();
		private static readonly Dictionary<int, Dib> _bitmaps = new Dictionary<int, Dib>();
		private static int _lastHandle;

		private const int TargaHeaderSize = 18;

		// ---------------------------------------------------------------- handle table

		private static FIBITMAP Register(Dib dib)
		{
			lock (_lock)
			{
				do
				{
					_lastHandle = _lastHandle == int.MaxValue ? 1 : _lastHandle + 1;
				}
				while (_bitmaps.ContainsKey(_lastHandle));
				_bitmaps.Add(_lastHandle, dib);
				return new FIBITMAP(_lastHandle);
			}
		}

		private static Dib Find(FIBITMAP handle)
		{
			if (handle.IsNull)
				return null;
			lock (_lock)
			{
				Dib dib;
				return _bitmaps.TryGetValue(handle.Handle, out dib) ? dib : null;
			}
		}

		/// <summary>
		/// Frees the bitmap and sets <paramref name="dib"/> to the null handle. A null or already
		/// freed handle is left as is.
		/// </summary>
		public static void UnloadEx(ref FIBITMAP dib)
		{
			if (dib.IsNull)
				return;
			lock (_lock)
			{
				_bitmaps.Remove(dib.Handle);
			}
			dib = FIBITMAP.Zero;
		}

		/// <summary>Width in pixels; 0 for a null or freed handle.</summary>
		public static uint GetWidth(FIBITMAP dib)
		{
			Dib d = Find(dib);
			return d == null ? 0u : (uint)d.Width;
		}

		/// <summary>Height in pixels; 0 for a null or freed handle.</summary>
		public static uint GetHeight(FIBITMAP dib)
		{
			Dib d = Find(dib);
			return d == null ? 0u : (uint)d.Height;
		}

		// ---------------------------------------------------------------- raw bits

		/// <summary>
		/// Makes a bitmap from raw pixels. <paramref name="bits"/> holds <paramref name="height"/>
		/// rows <paramref name="pitch"/> bytes apart; with <paramref name="topdown"/> the first row is
		/// the top of the image, otherwise the bottom. 32-bit pixels are B, G, R, A bytes; 24-bit
		/// pixels are B, G, R bytes and get an opaque alpha. The masks are not needed for these
		/// depths and are ignored. Returns the null handle when the arguments do not describe a
		/// 24- or 32-bit image that fits in <paramref name="bits"/>.
		/// </summary>
		public static FIBITMAP ConvertFromRawBits(byte[] bits, int width, int height, int pitch, uint bpp, uint red_mask, uint green_mask, uint blue_mask, bool topdown)
		{
			if (bits == null || width <= 0 || height <= 0 || (bpp != 32 && bpp != 24))
				return FIBITMAP.Zero;
			int bytesPerPixel = (int)bpp / 8;
			long rowBytes = (long)width * bytesPerPixel;
			if (pitch < rowBytes || (long)pitch * (height - 1) + rowBytes > bits.Length || (long)width * height * 4 > int.MaxValue)
				return FIBITMAP.Zero;

			Dib dib = new Dib { Width = width, Height = height, Pixels = new byte[width * height * 4] };
			int dstStride = width * 4;
			for (int y = 0; y < height; y++)
			{
				int srcRow = topdown ? y : height - 1 - y;
				int src = srcRow * pitch;
				int dst = y * dstStride;
				if (bytesPerPixel == 4)
				{
					Buffer.BlockCopy(bits, src, dib.Pixels, dst, dstStride);
				}
				else
				{
					for (int x = 0; x < width; x++, src += 3, dst += 4)
					{
						dib.Pixels[dst] = bits[src];
						dib.Pixels[dst + 1] = bits[src + 1];
						dib.Pixels[dst + 2] = bits[src + 2];
						dib.Pixels[dst + 3] = 255;
					}
				}
			}
			return Register(dib);
		}

		/// <summary>
		/// Copies the bitmap's pixels into <paramref name="bits"/>, one row every
		/// <paramref name="pitch"/> bytes; with <paramref name="topdown"/> the top row comes first,
		/// otherwise the bottom row. 32-bit output is B, G, R, A bytes; 24-bit output is B, G, R
		/// bytes. The masks are ignored. A null or freed handle copies nothing.
		/// </summary>
		/// <exception cref="ArgumentException">bpp is not 24 or 32, or the rows do not fit in bits.</exception>
		public static void ConvertToRawBits(byte[] bits, FIBITMAP dib, int pitch, uint bpp, uint red_mask, uint green_mask, uint blue_mask, bool topdown)
		{
			Dib d = Find(dib);
			if (d == null)
				return;
			if (bits == null)
				throw new ArgumentNullException("bits");
			if (bpp != 32 && bpp != 24)
				throw new ArgumentException("Only 24- and 32-bit raw bits are supported.", "bpp");
			int bytesPerPixel = (int)bpp / 8;
			long rowBytes = (long)d.Width * bytesPerPixel;
			if (pitch < rowBytes)
				throw new ArgumentException("The pitch is smaller than one row of the bitmap.", "pitch");
			if ((long)pitch * (d.Height - 1) + rowBytes > bits.Length)
				throw new ArgumentException("The buffer is too small for the bitmap's rows.", "bits");

			int srcStride = d.Width * 4;
			for (int y = 0; y < d.Height; y++)
			{
				int dstRow = topdown ? y : d.Height - 1 - y;
				int dst = dstRow * pitch;
				int src = y * srcStride;
				if (bytesPerPixel == 4)
				{
					Buffer.BlockCopy(d.Pixels, src, bits, dst, srcStride);
				}
				else
				{
					for (int x = 0; x < d.Width; x++, src += 4, dst += 3)
					{
						bits[dst] = d.Pixels[src];
						bits[dst + 1] = d.Pixels[src + 1];
						bits[dst + 2] = d.Pixels[src + 2];
					}
				}
			}
		}

		// ---------------------------------------------------------------- formats

		/// <summary>The usual extension of a format, without the dot ("png"); null when unknown.</summary>
		public static string GetPrimaryExtensionFromFIF(FREE_IMAGE_FORMAT fif)
		{
			switch (fif)
			{
				case FREE_IMAGE_FORMAT.FIF_BMP: return "bmp";
				case FREE_IMAGE_FORMAT.FIF_JPEG: return "jpg";
				case FREE_IMAGE_FORMAT.FIF_PNG: return "png";
				case FREE_IMAGE_FORMAT.FIF_TARGA: return "tga";
				default: return null;
			}
		}

		/// <summary>The format a file name's extension stands for; FIF_UNKNOWN when none matches.</summary>
		public static FREE_IMAGE_FORMAT GetFIFFromFilename(string filename)
		{
			if (string.IsNullOrEmpty(filename))
				return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
			switch (Path.GetExtension(filename).ToLowerInvariant())
			{
				case ".bmp":
				case ".dib":
					return FREE_IMAGE_FORMAT.FIF_BMP;
				case ".jpg":
				case ".jpeg":
				case ".jpe":
				case ".jif":
					return FREE_IMAGE_FORMAT.FIF_JPEG;
				case ".png":
					return FREE_IMAGE_FORMAT.FIF_PNG;
				case ".tga":
				case ".targa":
					return FREE_IMAGE_FORMAT.FIF_TARGA;
				default:
					return FREE_IMAGE_FORMAT.FIF_UNKNOWN;
			}
		}

		// ---------------------------------------------------------------- save

		/// <summary>
		/// Saves the bitmap to <paramref name="filename"/> in <paramref name="format"/>
		/// (FIF_UNKNOWN: from the file name's extension). PNG, BMP and Targa keep the alpha; JPEG has
		/// none, so it is dropped. The file is written only once the whole image is encoded. Returns
		/// false when the handle is null or freed, the format cannot be saved, or encoding or
		/// writing fails.
		/// </summary>
		public static bool SaveEx(FIBITMAP dib, string filename, FREE_IMAGE_FORMAT format)
		{
			Dib d = Find(dib);
			if (d == null || string.IsNullOrEmpty(filename))
				return false;
			if (format == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
				format = GetFIFFromFilename(filename);

			try
			{
				byte[] encoded;
				switch (format)
				{
					case FREE_IMAGE_FORMAT.FIF_TARGA:
						encoded = EncodeTarga(d.Width, d.Height, d.Pixels);
						break;
					case FREE_IMAGE_FORMAT.FIF_JPEG:
						encoded = EncodeWithWpf(format, d.Width, d.Height, DropAlpha(d.Pixels), false);
						break;
					case FREE_IMAGE_FORMAT.FIF_PNG:
					case FREE_IMAGE_FORMAT.FIF_BMP:
						encoded = EncodeWithWpf(format, d.Width, d.Height, d.Pixels, true);
						break;
					default:
						return false;
				}
				if (encoded == null)
					return false;
				File.WriteAllBytes(filename, encoded);
				return true;
			}
			catch (Exception)
			{
				// Includes the WPF assemblies failing to load where there is no WPF runtime.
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
		/// pixels. Null when the size does not fit Targa's 16-bit fields.
		/// </summary>
		private static byte[] EncodeTarga(int width, int height, byte[] pixels)
		{
			if (width <= 0 || height <= 0 || width > ushort.MaxValue || height > ushort.MaxValue)
				return null;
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

		/// <summary>The only place that names WPF types on the save path.</summary>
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
				case FREE_IMAGE_FORMAT.FIF_JPEG:
					encoder = new JpegBitmapEncoder { QualityLevel = 75 };
					break;
				default:
					return null;
			}
			encoder.Frames.Add(BitmapFrame.Create(source));
			using (MemoryStream stream = new MemoryStream())
			{
				encoder.Save(stream);
				return stream.ToArray();
			}
		}

		// ---------------------------------------------------------------- load

		/// <summary>
		/// Loads an image file as a 32-bit bitmap: Targa (uncompressed or run-length, 8-bit gray,
		/// 24- or 32-bit color) by hand, anything else through WPF's decoders (first frame). Returns
		/// the null handle when the file is missing or cannot be read.
		/// </summary>
		public static FIBITMAP LoadEx(string filename)
		{
			if (string.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
				return FIBITMAP.Zero;
			try
			{
				byte[] fileBytes = System.IO.File.ReadAllBytes(filename);
				int width, height;
				byte[] pixels;
				if (GetFIFFromFilename(filename) == FREE_IMAGE_FORMAT.FIF_TARGA)
					pixels = DecodeTarga(fileBytes, out width, out height);
				else
					pixels = DecodeWithWpf(fileBytes, out width, out height);
				if (pixels == null)
					return FIBITMAP.Zero;
				return Register(new Dib { Width = width, Height = height, Pixels = pixels });
			}
			catch (Exception)
			{
				return FIBITMAP.Zero;
			}
		}

		/// <summary>Top-down B, G, R, A pixels of a Targa file; null for a kind it does not read.</summary>
		private static byte[] DecodeTarga(byte[] file, out int width, out int height)
		{
			width = height = 0;
			if (file.Length < TargaHeaderSize)
				return null;
			int idLength = file[0];
			int colorMapType = file[1];
			int imageType = file[2];
			width = file[12] | (file[13] << 8);
			height = file[14] | (file[15] << 8);
			int depth = file[16];
			int descriptor = file[17];

			bool gray = imageType == 3 || imageType == 11;
			bool color = imageType == 2 || imageType == 10;
			bool rle = imageType == 10 || imageType == 11;
			if (colorMapType != 0 || width == 0 || height == 0)
				return null;
			if (!((gray && depth == 8) || (color && (depth == 24 || depth == 32))))
				return null;

			int bytesPerPixel = depth / 8;
			int pos = TargaHeaderSize + idLength; // no color map to skip
			int pixelCount = width * height;

			// Pixels in file order, expanded to B, G, R, A.
			byte[] ordered = new byte[pixelCount * 4];
			int n = 0;
			while (n < pixelCount)
			{
				int run = pixelCount;
				bool repeat = false;
				if (rle)
				{
					if (pos >= file.Length)
						return null;
					int packet = file[pos++];
					run = Math.Min((packet & 0x7F) + 1, pixelCount - n);
					repeat = (packet & 0x80) != 0;
				}
				int packetBytes = (repeat ? 1 : run) * bytesPerPixel;
				if (pos + packetBytes > file.Length)
					return null;
				for (int i = 0; i < run; i++, n++)
					ExpandTargaPixel(file, repeat ? pos : pos + i * bytesPerPixel, bytesPerPixel, gray, ordered, n * 4);
				pos += packetBytes;
			}

			bool topToBottom = (descriptor & 0x20) != 0;
			bool rightToLeft = (descriptor & 0x10) != 0;
			int stride = width * 4;
			byte[] pixels = new byte[pixelCount * 4];
			for (int y = 0; y < height; y++)
			{
				int srcRow = topToBottom ? y : height - 1 - y;
				if (!rightToLeft)
				{
					Buffer.BlockCopy(ordered, srcRow * stride, pixels, y * stride, stride);
					continue;
				}
				for (int x = 0; x < width; x++)
					Buffer.BlockCopy(ordered, srcRow * stride + (width - 1 - x) * 4, pixels, y * stride + x * 4, 4);
			}
			return pixels;
		}

		private static void ExpandTargaPixel(byte[] file, int src, int bytesPerPixel, bool gray, byte[] dstPixels, int dst)
		{
			if (gray)
			{
				dstPixels[dst] = dstPixels[dst + 1] = dstPixels[dst + 2] = file[src];
				dstPixels[dst + 3] = 255;
			}
			else
			{
				dstPixels[dst] = file[src];
				dstPixels[dst + 1] = file[src + 1];
				dstPixels[dst + 2] = file[src + 2];
				dstPixels[dst + 3] = bytesPerPixel == 4 ? file[src + 3] : (byte)255;
			}
		}

		/// <summary>The only place that names WPF types on the load path.</summary>
		private static byte[] DecodeWithWpf(byte[] fileBytes, out int width, out int height)
		{
			using (MemoryStream stream = new MemoryStream(fileBytes))
			{
				BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
				BitmapSource frame = decoder.Frames[0];
				if (frame.Format != PixelFormats.Bgra32)
					frame = new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0.0);
				width = frame.PixelWidth;
				height = frame.PixelHeight;
				byte[] pixels = new byte[width * height * 4];
				frame.CopyPixels(pixels, width * 4, 0);
				return pixels;
			}
		}
	}
}
