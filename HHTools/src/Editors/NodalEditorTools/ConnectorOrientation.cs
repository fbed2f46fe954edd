/*
 * Side of a node a connector sits on, or None.
 */
namespace HHTools.Editors.NodalEditorTools
{
    public enum ConnectorOrientation
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }
}
