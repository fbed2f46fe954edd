using HHTools.Helper;

namespace HHTools.Editors
{
    /// <summary>
    /// Passes the changed attribute and an untyped payload; handlers cast data themselves.
    /// </summary>
    public delegate void HHAttribute_ValueChanged(HHAttribute attr, object data);
}
