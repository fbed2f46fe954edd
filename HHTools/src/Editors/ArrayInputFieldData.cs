/*
 * Holds the editor data for an array-valued field as an observable list of per-element input
 * fields plus one placement-holder entry. RefreshLink syncs that list with the
 * HHBaseObjectArrayLink in the field's value: it reuses entries by index, creates missing ones,
 * disposes surplus ones from the end, and then puts the holder back last. MovePlacementHolder and
 * ResetPlacementHolder reposition the holder inside the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.ObjectModel;

namespace HHTools.Editors
{
    public class ArrayInputFieldData : InputFieldData
    {

        public ObservableCollection<InputFieldData> Fields
        {
            get { return m_Fields; }
        }
        /// <summary>
        /// Element entries, plus PlacementHolder except while RefreshLink is rebuilding them.
        /// </summary>
        protected ObservableCollection<InputFieldData> m_Fields = new ObservableCollection<InputFieldData>();

        public InputPlacementHolderData PlacementHolder;

        public ArrayInputFieldData() { }

        public ArrayInputFieldData(HHBaseObjectField field, VirtualBlock owner , HHBaseObject ow)
            :base(field, owner, ow, null)
        {
            // Only this constructor creates the holder; the parameterless one leaves
            // PlacementHolder null.
            PlacementHolder = new InputPlacementHolderData(field, owner, ow, this);
        }

        /// <summary>
        /// [probably dangerous conversion] Detaches useless links to save a bit of memory
        /// </summary>
        public override void RemoveUselessLinks()
        {
            dynamic them = Field;
            foreach (dynamic field in (IEnumerable)them.Value)
            {
                if (field.BaseObject == null)
                    them.Value.Remove(field);
            }
        }

        /// <summary>
        /// [probably dangerous conversion] Tries to find a link (if there is one) for this member
        /// </summary>
        public override void RefreshLink()
        {
            dynamic them = Field;
            var CastedSelf = them.Value as HHBaseObjectArrayLink;

            // Taking the holder out first makes list positions match element positions; with 3
            // elements plus the holder, indexes 0 to 2 are then the elements.
            m_Fields.Remove(PlacementHolder);

            for (int i = 0; i < CastedSelf.Count; i++)
            {
                if (i < m_Fields.Count)
                {
                    m_Fields[i].InternalRefreshField(CastedSelf[i]);
                    if (m_Fields[i].LinkData != null)
                    {
                        m_Fields[i].InternalRefreshField(CastedSelf[i]);
                    }
                }
                else
                {
                    // Each new entry copies the array field's own ID, name and description, so all
                    // elements share them.
                    var inputfield = new InputFieldData(null, OwnerVisualBlock, Field.ParentObject, this)
                        {
                            Index = Field.FieldID,
                            FieldName = Field.Name,
                            FieldDescrition = Field.Description,
                        };
                    inputfield.InternalRefreshField(CastedSelf[i]);
                    m_Fields.Add(inputfield);
                }
            }

            // Trims from the end; with 5 entries and 3 elements, entries 4 and then 3 are disposed
            // and removed.
            while (m_Fields.Count > CastedSelf.Count)
            {
                var f = m_Fields[m_Fields.Count - 1];
                f.Dispose();
                m_Fields.Remove(f);
            }

            // Reinserts the holder as the last item.
            ResetPlacementHolder();
        }

        public void MovePlacementHolder(int newIndex)
        {
            // Adding the holder when it is absent lets IndexOf always find it before Move.
            if (!m_Fields.Contains(PlacementHolder))
                m_Fields.Add(PlacementHolder);

            m_Fields.Move(m_Fields.IndexOf(PlacementHolder), newIndex);
        }

        public void ResetPlacementHolder()
        {
            if (!m_Fields.Contains(PlacementHolder))
                m_Fields.Add(PlacementHolder);
            m_Fields.Move(m_Fields.IndexOf(PlacementHolder), m_Fields.Count - 1);
        }

        /// <summary>
        /// Ensures entries are disposed only once, while base.Dispose still runs on every call.
        /// </summary>
        bool m_LinksDisposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!m_LinksDisposed)
            {
                if (disposing)
                {
                    // Disposes each entry from a copied list, then empties m_Fields.
                    m_Fields.ToList().ForEach((InputFieldData f) => { f.Dispose(); });
                    m_Fields.Clear();
                }
                m_LinksDisposed = true;
            } base.Dispose(disposing);
        }
    }
}
