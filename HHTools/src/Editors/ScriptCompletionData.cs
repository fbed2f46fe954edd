/*
 * Supplies one plain-text completion entry for the AvalonEdit completion list: no icon, fixed
 * priority, and the displayed content is the inserted text itself.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Media;
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace HHTools.Editors
{
    public class ScriptCompletionData : ICompletionData
    {
        public ScriptCompletionData(string text, string desc)
        {
            Text = text;
            Description = desc;
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return null; }
        }

        public string Text { get; private set; }

        public object Content
        {
            get { return Text; }
        }

        public object Description { get; set; }

        /// <summary>
        /// Replaces the whole segment the editor selected for completion, including any characters
        /// already typed, with Text.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, Text);
        }

        /// <summary>
        /// Every entry returns 1, so priority never ranks one entry above another.
        /// </summary>
        public double Priority
        {
            get { return 1; }
        }
    }
}
