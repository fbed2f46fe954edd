/*
 * Edits a script-driven particle evolver. A command maps its string argument to an index in the
 * UpdateRate field, and a tooltip describes the stored rate. RefreshEditor makes sure the
 * Expression link points at an expression object, creating one with an empty Eval function when
 * the path is empty, then builds and caches a script editor for it. ContainsObject matches the
 * evolver itself or its linked expression.
 */
using System;
using System.IO;
using System.Windows.Controls;
using HHActions;
using System.Windows;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class ParticleEvolverScript : ParticleEvolver
    {

        /// <summary>
        /// Cached script editor; stays null until RefreshEditor obtains one, and later calls reuse
        /// it.
        /// </summary>
        public ScriptEditorInstance Editor;

        #region GTs
        public DelegateCommand<string> SetUpdateRate { get; set; }
        #endregion

        public ParticleEvolverScript(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol)
            : base(ed, parent, state, pEvol)
        {
            SetUpdateRate = new DelegateCommand<string>(OnSetUpdateRate);
            // Raised here so bound views read the tooltip for the initial rate.
            OnPropertyChanged("UpdateRateTooltip");
        }
        /// <summary>
        /// Sets field.Value to the position of the first GTTValues entry equal to value; entries
        /// "A","B","C" with "B" give 1. With no match the field is left unchanged.
        /// </summary>
        protected void OnGenericGTTSetFromString(string value, dynamic field)
        {
            int index = 0;
            foreach (dynamic val in field.GTTValues)
            {
                if (val == value)
                {
                    field.Value = index;
                    return;
                }
                index++;
            }
        }

        public string UpdateRateTooltip
        {
            get
            {
                string mode = "Update Rate";
                if (BaseObject != null)
                {
                    // Only 0 to 3 get a suffix; any other value leaves just "Update Rate".
                    int m = BaseObject["UpdateRate"].Value;
                    if (m == 0)
                    {
                        mode += " : Full rate (runs every frame)";
                    }
                    else if (m == 1)
                    {
                        mode += " : Half rate (runs once every 2 frames)";
                    }
                    else if (m == 2)
                    {
                        mode += " : Quarter rate (runs once every 4 frames)";
                    }
                    else if (m == 3)
                    {
                        mode += " : Eighth rate (runs once every 8 frames)";
                    }
                }
                return (mode);
            }
        }

        public void OnSetUpdateRate(string mode)
        {
            OnGenericGTTSetFromString(mode, BaseObject["UpdateRate"]);
            // The tooltip depends on the field just set, so it is refreshed after every change.
            OnPropertyChanged("UpdateRateTooltip");
        }
        public override Panel RefreshProperties()
        {
            m_Editor.ToolFields.SetCurrentFields(m_State.m_Descriptor.Descriptor);
            return (m_Editor.ToolFields);
        }
        public override bool ContainsObject(HHBaseObject o)
        {
            if (BaseObject == o)
                return (true);
            // The expression object linked through Expression also counts as contained.
            HHBaseObjectLink link = BaseObject["Expression"].Value as HHBaseObjectLink;
            if (link.BaseObject == o)
                return (true);
            return (false);
        }

        public override UserControl RefreshEditor()
        {
            HHBaseObjectField link = BaseObject["Expression"];
            ActionManager.BeginDiscardActions();
            // An empty target path means no expression is linked yet, so a new one with a stub
            // Eval body is made and linked by its full name.
            if (String.IsNullOrEmpty ( link.Value.TargetPath ) )
            {
                HHBaseObject sync = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CCompilerSyntaxNodeExpression", null, new Point(0, 0));
                HHBaseObjectField field = sync["Expression"];
                field.Value = "function void	Eval()\n{\n	\n}\n";
                link.Value = new HHBaseObjectLink(sync.FullName);
            }
            if (Editor == null)
            {
                // Looked up or created only while Editor is null, so a failed attempt is retried
                // on the next call. A new editor is registered with the parent's editor and then
                // detached.
                Editor = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(m_Editor, link.Value.BaseObject);
                if (Editor != null)
                {
                    m_State.m_Descriptor.Parent.m_Editor.RegisterSubEditor(Editor);
                    Editor.Detach();
                }
            }
            ActionManager.EndDiscardActions();

            // May be null when no editor could be obtained.
            return (Editor);
        }
}
}
