/*
 * Models one input slot of a block in the nodal editor and keeps its drawn link in step with the
 * link value stored on the underlying field. The constructor subscribes UpdateFromSource to the
 * field's notifiers, so each change to the field calls RefreshLink, which passes the field's value
 * to InternalRefreshField. That method first removes any existing link, then draws a new one when
 * the target is in the same file and a matching output field exists on another block. Dispose
 * unsubscribes and removes the current link the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    /// <summary>
    /// Class representing the input field and its options
    /// </summary>
    public class InputFieldData : BaseFieldData, INotifyPropertyChanged
    {
        /// <summary>
        /// Visual link now drawn for this input. It is null when the input is unlinked or when the
        /// link points outside the file, and it is set and cleared together with LinkData.
        /// </summary>
        public VirtualLink CurrentLink;

        /// <summary>
        /// Follows the runtime type, so only ArrayInputFieldData instances report true.
        /// BaseFieldData.IsFieldCompatible relies on this to pass highlighting down to the array's
        /// children.
        /// </summary>
        public bool IsArray
        {
            get
            {
                return this is ArrayInputFieldData;
            }
        }

        public bool IsPlacementHolder
        {
            get
            {
                return this is InputPlacementHolderData;
            }
        }

        /// <summary>
        /// The link data
        /// </summary>
        public BlockLinkData LinkData { get; set; }

        /// <summary>
        /// Is field a linked to something 
        /// </summary>
        public bool Linked
        {
            get
            {
                // True for a drawn in-file link, and also for a link to another file, which has no
                // LinkData.
                return LinkData != null || ExternalLink;
            }
        }

        /// <summary>
        /// Is link external
        /// </summary>
        public bool ExternalLink { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// If field is inside an array 'Input' parent, can be null
        /// </summary>
        public ArrayInputFieldData ArrayParent { get; private set; }

        /// <summary>
        /// is field inside array
        /// </summary>
        public bool IsInArray
        {
            get
            {
                return ArrayParent != null;
            }
        }

        public Visibility Visibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public InputFieldData()
        {

        }

        /// <summary>
        /// Base constructor
        /// </summary>
        /// <param name="field"></param>
        /// <param name="owner"></param>
        /// <param name="arrayParent"></param>
        public InputFieldData(HHBaseObjectField field, VirtualBlock owner, HHBaseObject ow, ArrayInputFieldData arrayParent) : 
               base(field, owner, ow)
        {
            ArrayParent = arrayParent;

            // A null field gets no subscription, so the input then never refreshes on its own.
            if (field != null)
                field.Notifiers += UpdateFromSource;
        }

        /// <summary>
        /// Ignores its argument and rebuilds the link from the field's current value; it always
        /// returns true.
        /// </summary>
        public bool UpdateFromSource(object v)
        {
            RefreshLink();
            return true;
        }

        /// <summary>
        /// Before we connect the input to the output, just check if some sources connect connects itself
        /// </summary>
        public override void RefreshLink()
        {
            // The field is read dynamically, so at run time its Value must convert to
            // HHBaseObjectLink, or the call fails.
            InternalRefreshField(((dynamic)Field).Value);
        }

        internal void InternalRefreshField(HHBaseObjectLink link)
        {
            NodalEditor editor = OwnerVisualBlock.m_Editor;

            // Removing the old link first means a refresh never leaves two visuals or two list
            // entries for one input, and the output stops listing this input.
            if (CurrentLink != null)
            {
                editor.m_DesignerCanvas.Children.Remove(CurrentLink.Visual);
                CurrentLink.DisposeVisual();
                editor.m_Links.Remove(CurrentLink);
                LinkData.Output.InputFieldsConnectedTo.Remove(this);
                LinkData = null;
                CurrentLink = null;
            }

            // Inputs inside an array use the array's own field to decide whether the target is in
            // the same file.
            HHBaseObjectField field = IsInArray ? ArrayParent.Field : Field;
            // A non-empty path outside this field's file is only flagged as external, and no
            // visual is created for it.
            ExternalLink = link.TargetPath != null && link.TargetPath != "" && !link.TargetOnSameFile(field);

            if (!ExternalLink)
            {
                if (String.IsNullOrEmpty(link.TargetPath))
                {
                    return;
                }

                HHBaseObject targetObject = link.BaseObject;

                if (targetObject == null)
                {
                    return;
                }
                
                OutputFieldData out_field = null;

                if (link.LinkToBaseClass)
                {
                    out_field = editor.FindBaseClassField(targetObject);
                    // No link is drawn when no output field is found or when it belongs to this
                    // same block.
                    if (out_field == null || OwnerVisualBlock == out_field.OwnerVisualBlock)
                        return;

                    LinkData = new BlockLinkData(this, out_field);
                    out_field.InputFieldsConnectedTo.Add(this);
                    CurrentLink = new VirtualLink(LinkData);
                }
                else
                {
                    HHBaseObjectField linkedToField = targetObject[link.TargetField_Name];
                    out_field = editor.FindOutputField(targetObject, linkedToField);
                    if (out_field == null || OwnerVisualBlock == out_field.OwnerVisualBlock)
                        return;

                    LinkData = new BlockLinkData(this, out_field);
                    out_field.InputFieldsConnectedTo.Add(this);
                    CurrentLink = new VirtualLink(LinkData);
                }

                // Inserting at index 0 puts the link first among the canvas children, so it
                // renders beneath elements already there.
                System.Windows.UIElement element = CurrentLink.CreateVisual();
                Canvas.SetLeft(element, CurrentLink.Bounds.Left);
                Canvas.SetTop(element, CurrentLink.Bounds.Top);
                editor.m_DesignerCanvas.Children.Insert(0, element);
                editor.m_Links.Add(CurrentLink);
            }
        }

        /// <summary>
        /// Dispose!
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens before the disposed flag is checked, so it runs on every call.
            if (Field != null)
            {
                Field.Notifiers -= UpdateFromSource;
            }

            if (!m_LinkDisposed)
            {
                if (disposing)
                {
                    NodalEditor editor = OwnerVisualBlock.m_Editor;

                    if (CurrentLink != null)
                    {
                        editor.m_DesignerCanvas.Children.Remove(CurrentLink.Visual);
                        CurrentLink.Dispose();
                        editor.m_Links.Remove(CurrentLink);
                        LinkData.Output.InputFieldsConnectedTo.Remove(this);
                        LinkData = null;
                        CurrentLink = null;
                    }
                }
               
                m_LinkDisposed = true;
            }

            base.Dispose(disposing);
        }

        private bool m_LinkDisposed = false;
    }
}
