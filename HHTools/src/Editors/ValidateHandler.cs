/*
 * Validation callback that receives the value held before the change.
 */
namespace HHTools.Editors
{
    public delegate void ValidateHandler(object oldValue);
}
