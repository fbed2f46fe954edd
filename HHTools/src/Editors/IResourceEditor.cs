/*
 * Contract for a resource editor that can be asked to take focus.
 */
namespace HHTools.Editors
{
    public interface IResourceEditor
    {
        bool Focus();
    }
}
