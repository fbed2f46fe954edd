// Stand-in for the FreeImage .NET wrapper (FreeImageNET, namespace FreeImageAPI), which the package
// registry does not serve. FIBITMAP is a handle to a bitmap made by FreeImage.

namespace FreeImageAPI
{
	/// <summary>
	/// Handle to a bitmap created by <see cref="FreeImage"/>. The default value is the null handle;
	/// <see cref="FreeImage.UnloadEx"/> sets a handle back to it.
	/// </summary>
	public struct FIBITMAP
	{
		internal FreeImage.Dib Dib;

		/// <summary>True for the null handle, which no bitmap has.</summary>
		public bool IsNull
		{
			get { return Dib == null; }
		}
	}
}
