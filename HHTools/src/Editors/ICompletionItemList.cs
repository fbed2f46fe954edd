using System.Collections.Generic;

namespace HHTools.Editors
{
    public enum CompletionItemListKeyResult
    {
        NormalKey,
        InsertionKey,
        /// <summary>
        /// key enables us to make decision to start completion in context.
        /// </summary>
        BeforeStartKey
    }

    public interface ICompletionItemList
    {
        IEnumerable<ICompletionItem> Items { get; }

        ICompletionItem SuggestedItem { get; }
        int PreselectionLength { get; }

        /// <summary>
        /// Called once per typed character. The result is one of the three
        /// CompletionItemListKeyResult cases.
        /// </summary>
        CompletionItemListKeyResult ProcessInput(char key);
    }
}
