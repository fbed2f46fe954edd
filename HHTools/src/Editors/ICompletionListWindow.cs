/*
 * Completion window exposing a settable currently selected item.
 */
namespace HHTools.Editors
{
    public interface ICompletionListWindow : ICompletionWindow
    {
        ICompletionItem SelectedItem { get; set; }
    }
}
