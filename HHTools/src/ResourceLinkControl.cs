using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
    /// <summary>
    /// Edits one link (HHBaseObjectLink) as the text of its target path: Return or leaving the box
    /// sets a new link to the typed path, an empty text an empty link. As a row of an
    /// ArrayLinksEditor, a change rewrites the editor's array.
    /// </summary>
    public class ResourceLinkControl : DockPanel
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(HHBaseObjectLink), typeof(ResourceLinkControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public HHBaseObjectLink Value
        {
            get { return (HHBaseObjectLink)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public dynamic ReferenceField { get; set; }

        public UIElement EditorContent { get { return m_Path; } }

        ArrayLinksEditor m_Owner;
        TextBox m_Path = new TextBox();

        public ResourceLinkControl() : this(false, null)
        {
        }

        public ResourceLinkControl(bool readOnly, ArrayLinksEditor owner)
        {
            m_Owner = owner;
            m_Path.IsReadOnly = readOnly;
            m_Path.LostFocus += (s, e) => Commit();
            m_Path.KeyDown += (s, e) => { if (e.Key == Key.Return) Commit(); };
            Children.Add(m_Path);
            Value = new HHBaseObjectLink();
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResourceLinkControl ctrl = (ResourceLinkControl)d;
            HHBaseObjectLink link = e.NewValue as HHBaseObjectLink;
            ctrl.m_Path.Text = link != null ? link.TargetPath : "";
        }

        void Commit()
        {
            string path = m_Path.Text.Trim();
            if (path == (Value != null ? Value.TargetPath ?? "" : ""))
                return;
            Value = path.Length == 0 ? new HHBaseObjectLink() : new HHBaseObjectLink(path);
            if (m_Owner != null)
                m_Owner.RefreshValues();
        }
    }
}
