/*
 * Gives a completion entry's text and its description.
 */
namespace HHTools.Editors
{
    public interface ICompletionItem
    {
        string Text { get; }
        string Description { get; }
    }
}
