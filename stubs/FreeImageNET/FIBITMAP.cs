// Stand-in for the FreeImage .NET wrapper (FreeImageNET, namespace FreeImageAPI), which the package
// registry does not serve. FIBITMAP is a handle to a bitmap held by FreeImage's managed table.
using System;

namespace FreeImageAPI
{
	/// <summary>
	/// Handle to a bitmap created by <see cref="FreeImage"/>. The default value (<see cref="Zero"/>)
	/// is the null handle; a handle stays valid until <see cref="FreeImage.UnloadEx"/> is called.
	/// </summary>
	public struct FIBITMAP : IEquatable<FIBITMAP>
	{
		/// <summary>The null handle.</summary>
		public static readonly FIBITMAP Zero = new FIBITMAP();

		private readonly int _handle;

		internal FIBITMAP(int handle)
		{
			_handle = handle;
		}

		internal int Handle
		{
			get { return _handle; }
		}

		/// <summary>True for the null handle, which no bitmap has.</summary>
		public bool IsNull
		{
			get { return _handle == 0; }
		}

		public bool Equals(FIBITMAP other)
		{
			return _handle == other._handle;
		}

		public override bool Equals(object obj)
		{
			return obj is FIBITMAP && Equals((FIBITMAP)obj);
		}

		public override int GetHashCode()
		{
			return _handle;
		}

		public override string ToString()
		{
			return "FIBITMAP(" + _handle + ")";
		}

		public static bool operator ==(FIBITMAP left, FIBITMAP right)
		{
			return left._handle == right._handle;
		}

		public static bool operator !=(FIBITMAP left, FIBITMAP right)
		{
			return left._handle != right._handle;
		}
	}
}
