/*
 * Abstract base for one attribute entry in a particle editor, holding the editor, the attribute
 * panel and the edited base object passed in at construction. Move-up and move-down commands are
 * wired to protected wrappers that forward to virtual hooks, so subclasses decide how an entry
 * moves. Refresh, reset, dispose and description hooks are empty or null by default and are filled
 * in by subclasses.
 */
namespace HHTools.Editors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using HHTools.Utils;

    public abstract class AttributeDefinition : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        public ParticleEditor Editor
        {
            get;
            set;
        }

        public ParticleEditor_Attributes EditorAttributes
        {
            get;
            set;
        }

        public HHBaseObject BaseObject
        {
            get;
            set;
        }

        public DelegateCommand<AttributeDefinition> MoveUpCommand
        {
            get;
            set;
        }

        public DelegateCommand<AttributeDefinition> MoveDownCommand
        {
            get;
            set;
        }

        public int BackdropInstanceIndex
        {
            get;
            set;
        }

        public List<ParticleEditor_Attributes.BackdropInstanceDefinition> BackdropInstances
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; when no handler is attached, nothing happens.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Brush m_Background;


        /// <summary>
        /// The setter raises a change notification on every assignment, even when the same brush is
        /// set again.
        /// </summary>
        public Brush _Background
        {
            get
            {
                return m_Background;
            }
            set
            {
                m_Background = value;
                OnPropertyChanged("_Background");
            }
        }

        /// <summary>
        /// Plain field with no change notification; ShortDescription reads it, while Description
        /// goes through GetDescription instead.
        /// </summary>
        public string _Description;

        public string IconName
        {
            get;
            set;
        }

        public virtual void OnRefresh()
        {
        }

        public virtual void OnAttributeReset()
        {
        }

        /// <summary>
        /// The commands call this wrapper, which hands the command parameter to the overridable
        /// hook.
        /// </summary>
        protected void OnMoveDown(AttributeDefinition def)
        {
            this.OnVirtualMoveDown(def);
        }

        protected virtual void OnVirtualMoveDown(AttributeDefinition def)
        {
        }

        protected virtual void OnVirtualMoveUp(AttributeDefinition def)
        {
        }

        protected void OnMoveUp(AttributeDefinition def)
        {
            this.OnVirtualMoveUp(def);
        }

        /// <summary>
        /// Commands are created before any reference is stored, and the background starts as
        /// Transparent, which also raises a _Background notification.
        /// </summary>
        public AttributeDefinition(ParticleEditor ed, ParticleEditor_Attributes attrEditor, HHBaseObject decl)
        {
            this.MoveUpCommand = new DelegateCommand<AttributeDefinition>(this.OnMoveUp);
            this.MoveDownCommand = new DelegateCommand<AttributeDefinition>(this.OnMoveDown);
            this._Background = Brushes.Transparent;
            this.EditorAttributes = attrEditor;
            this.Editor = ed;
            this.BaseObject = decl;
        }

        ~AttributeDefinition()
        {
        }

        /// <summary>
        /// Dispose only forwards to OnDispose; the base class releases nothing itself.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        public virtual void OnDispose()
        {
        }

        /// <summary>
        /// Returns null unless a subclass overrides it, so Description is null by default.
        /// </summary>
        public virtual string GetDescription()
        {
            return null;
        }

        public string Description
        {
            get
            {
                return this.GetDescription();
            }
        }

        /// <summary>
        /// Returns the first line of _Description, or null when it is null or empty; for
        /// "Speed\nControls velocity" it returns "Speed".
        /// </summary>
        public string ShortDescription
        {
            get
            {
                string desc = this._Description;
                if (string.IsNullOrEmpty(desc))
                {
                    return null;
                }
                // Splits on '\n' only.
                List<string> list = (from x in desc.Split('\n')
                                     select x).ToList<string>();
                if (list.Count == 0)
                {
                    return desc;
                }
                return list[0];
            }
        }
    }
}
