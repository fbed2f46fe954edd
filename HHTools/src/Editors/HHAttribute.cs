using HHTools.Helper;

namespace HHTools.Editors
{
    /// <summary>
    /// Passes the changed attribute and an untyped payload; handlers cast data themselves.
    /// </summary>
    public delegate void HHAttribute_ValueChanged(HHAttribute attr, object data);

    /// <summary>
    /// The attribute whose change HHAttribute_ValueChanged reports; nothing in the editor reads
    /// more of it than its identity.
    /// </summary>
    public class HHAttribute
    {
    }
}
