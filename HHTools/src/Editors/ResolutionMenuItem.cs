/*
 * Entries for a resolution menu, each built from a string of the form "resolution[name]". The
 * three commands act on that entry: Add and Remove change the shared "ResolutionList" under the
 * "BaseEditor" module config by the full string, and SetResolution hands the parsed resolution
 * part to the owning editor. Subclasses mark an entry as editable, as a "--" separator, or as an
 * empty add entry.
 */
using System.Collections.Generic;

namespace HHTools.Editors
{
    using HHTools.BaseObjects;
    using HHTools.Utils;

    public class ResolutionItem
    {
        #region Commands

        public DelegateCommand RemoveCommand
        {
            get;
            set;
        }

        public DelegateCommand SetResolutionCommand
        {
            get;
            set;
        }

        public DelegateCommand AddCommand
        {
            get;
            set;
        }

        #endregion

        #region Properties

        public string Name
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        public string Resol
        {
            get;
            set;
        }

        public bool ReadOnly
        {
            get;
            set;
        }

        public BaseEditor Editor
        {
            get;
            set;
        }

        #endregion


        #region Construction

        /// <summary>
        /// Leaves the commands null and ReadOnly false.
        /// </summary>
        public ResolutionItem()
        {

        }

        public ResolutionItem(BaseEditor editor, string data)
        {
            // Entries start read-only; CustomResolutionItem clears this after the base constructor
            // runs.
            this.ReadOnly = true;
            this.Editor = editor;
            this.FullName = data;
            this.RemoveCommand = new DelegateCommand(this.InternRemove);
            this.SetResolutionCommand = new DelegateCommand(this.InternSetResol);
            this.AddCommand = new DelegateCommand(this.InternAdd);

            // The greedy resol group stops at the last '[': "1920x1080 [HD]" gives resol
            // "1920x1080 " and name "HD", and "a[b]c[d]" gives "a[b]c" and "d".
            System.Text.RegularExpressions.Regex regexObj = new System.Text.RegularExpressions.Regex(@"(?<resol>.*)\[(?<name>.*?)\]", System.Text.RegularExpressions.RegexOptions.Multiline);
            System.Text.RegularExpressions.Match match = regexObj.Match(data);
            if (match.Success)
            {
                this.Resol = match.Groups["resol"].Value;
                this.Name = match.Groups["name"].Value;
            }
            else
            {
                // Strings without a bracketed name, such as the separator's "--", use the whole
                // string for both.
                this.Name = data;
                this.Resol = data;
            }
        }

        #endregion

        void InternRemove()
        {
            // Remove drops only the first equal string, and the list is assigned back to the
            // config entry even when nothing was removed.
            var resolutionList = (List<string>)ModuleConfigManager.ModulesConfig["BaseEditor"]["ResolutionList"].Value;
            resolutionList.Remove(this.FullName);
            ModuleConfigManager.ModulesConfig["BaseEditor"]["ResolutionList"].Value = resolutionList;
            
        }
        void InternSetResol()
        {
            this.Editor.OnSetResolution(this.Resol);
        }

        /// <summary>
        /// Appends without checking for an existing equal entry, so repeated adds produce
        /// duplicates.
        /// </summary>
        void InternAdd()
        {
            var resolutionList = (List<string>)ModuleConfigManager.ModulesConfig["BaseEditor"]["ResolutionList"].Value;
            resolutionList.Add(this.FullName);
            ModuleConfigManager.ModulesConfig["BaseEditor"]["ResolutionList"].Value = resolutionList;
        }
    }

    public class CustomResolutionItem : ResolutionItem
    {
        public CustomResolutionItem() { }
        public CustomResolutionItem(BaseEditor editor, string data) : base(editor, data)
        {
            this.ReadOnly = false;
        }
    }

    public class SeparatorResolutionItem : ResolutionItem
    {
        public SeparatorResolutionItem() : base(null, "--") { }
    }

    public class AddResolutionItem : ResolutionItem
    {
        public AddResolutionItem(BaseEditor ed) : base(ed, "") { }
    }
}
