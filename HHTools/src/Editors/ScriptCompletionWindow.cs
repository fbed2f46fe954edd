/*
 * Extends AvalonEdit's completion window and implements ICompletionWindow explicitly. Close, the
 * Closed event, CloseAutomatically and both offsets simply forward to the base window. The Width
 * member is the one with its own logic: it couples the explicit width with the window's
 * SizeToContent mode and with list virtualization.
 */
using System;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace HHTools.Editors
{
    public class ScriptCompletionWindow : CompletionWindow, ICompletionWindow
    {
        public ScriptCompletionWindow(TextArea textArea)
            : base(textArea)
        {
            //workaround
            this.Width = 250;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (!e.Handled)
                foreach (char ch in e.Text)
                {
                }
        }

        /// <summary>
        /// Accessed only through an ICompletionWindow reference. A NaN value means the window
        /// should size its width to its content.
        /// </summary>
        double ICompletionWindow.Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                // List virtualization stays on only while the width is fixed; it is turned off
                // when the width follows the content.
                VirtualizingPanel.SetIsVirtualizing(CompletionList.ListBox, !double.IsNaN(value));
                Width = value;

                // Adds width to the SizeToContent mode while keeping any height sizing. For
                // example, Height becomes WidthAndHeight and Manual becomes Width.
                if (double.IsNaN(value))
                {
                    if (SizeToContent == SizeToContent.Manual)
                    {
                        SizeToContent = SizeToContent.Width;
                    }
                    else if (SizeToContent == SizeToContent.Height)
                    {
                        SizeToContent = SizeToContent.WidthAndHeight;
                    }
                }
                else
                {
                    // For a fixed width, removes width sizing but keeps height sizing. For
                    // example, WidthAndHeight becomes Height and Width becomes Manual.
                    if (SizeToContent == SizeToContent.Width)
                    {
                        SizeToContent = SizeToContent.Manual;
                    }
                    else if (SizeToContent == SizeToContent.WidthAndHeight)
                    {
                        SizeToContent = SizeToContent.Height;
                    }
                }
            }
        }

        #region ICompletionWindow implementation

        void ICompletionWindow.Close()
        {
            base.Close();
        }

        /// <summary>
        /// Handlers are attached directly to the base window's Closed event, so removing a handler
        /// through the interface detaches the same delegate.
        /// </summary>
        event EventHandler ICompletionWindow.Closed
        {
            add
            {
                base.Closed += value;
            }
            remove
            {
                base.Closed -= value;
            }
        }

        bool ICompletionWindow.CloseAutomatically
        {
            get
            {
                return base.CloseAutomatically;
            }
            set
            {
                base.CloseAutomatically = value;
            }
        }

        int ICompletionWindow.StartOffset
        {
            get
            {
                return base.StartOffset;
            }
            set
            {
                base.StartOffset = value;
            }
        }

        int ICompletionWindow.EndOffset
        {
            get
            {
                return base.EndOffset;
            }
            set
            {
                base.EndOffset = value;
            }
        }

        #endregion
    }
}
