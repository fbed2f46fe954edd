// Stand-in for the FreeImage .NET wrapper (FreeImageNET, namespace FreeImageAPI), which the package
// registry does not serve. Only the formats the AtlasBuilder names; the numbers are FreeImage's
// published format identifiers, so values kept in settings mean the same thing.

namespace FreeImageAPI
{
	/// <summary>Image file formats.</summary>
	public enum FREE_IMAGE_FORMAT
	{
		/// <summary>Windows bitmap (.bmp).</summary>
		FIF_BMP = 0,
		/// <summary>JPEG (.jpg).</summary>
		FIF_JPEG = 2,
		/// <summary>Portable Network Graphics (.png).</summary>
		FIF_PNG = 13,
		/// <summary>Truevision Targa (.tga).</summary>
		FIF_TARGA = 17,
	}
}
