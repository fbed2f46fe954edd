// Stand-in for the dock library (ZENDARIX-Dock, namespace HHDock), which is outside code that can't
// be had. The side of a DockSite that a DockWindow is placed at.
namespace HHDock
{
	/// <summary>
	/// Four sides; the other names are the spellings that callers use, each equal to one of them.
	/// </summary>
	public enum eDockSide
	{
		Left = 0,
		Right = 1,
		Bottom = 2,
		Center = 3,

		eDocSideLeft = Left,
		eDocSideRight = Right,
		eDock_Right = Right,
		eDock_Bottom = Bottom,
		BOTTOM = Bottom,
		Middle = Center,
		Document = Center,
		DOCK_MIDDLE_C = Center,
	}
}
