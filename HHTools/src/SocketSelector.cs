using Microsoft.CSharp.RuntimeBinder;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
    namespace Editors
    {
        using Data;

        /// <summary>
        /// This ValueEditor provides an UI controller to select a socket in a Backdrop3D.
        /// </summary>
        public class SocketSelector : ValueEditorBase
        {
            #region Fields

            /// <summary>
            /// Kept so the editor can reach the property it was built for; the base class also
            /// exposes it as Property, which the selection handler uses.
            /// </summary>
            PropertyItem Owner; // Property using this editor.
            ComboBox m_ComboBox;

            #endregion

            #region SocketSelector

            /// <summary>
            /// default constructor.
            /// </summary>
            public SocketSelector(PropertyItem property)
                : base(property)
            {
                Owner = property;
                string value = property.Value as string;

                // If the parent object is not a certain type then we shouldn't do any operation.
                HHBaseObject parentObj = property.Attributes as HHBaseObject;
                // if count is above zero, the object is a 3D layer and what we want.
                if (parentObj != null && parentObj.BaseClassHandlers.Where(c => c.PublishedName == "CNEdEditorBackdrop_Layer3D").ToList().Count > 0)
                {
                    // Create the combo box.
                    m_ComboBox = new ComboBox();

                    // Attach events to the combo box.
                    m_ComboBox.SelectionChanged += OnSelectionChanged;

                    // Declare the object for the value editor.
                    HHBaseObjectVector<string> value2 = parentObj["Sockets"].Value as HHBaseObjectVector<string>;

                    // Adding all the available sockets to this editor.
                    foreach (string s in value2)
                    {
                        // we add this value to the editor's list.
                        m_ComboBox.Items.Add(s);
                    }


                    // Stays false when the stored value is null, empty or not among the sockets,
                    // so the first socket is picked instead.
                    bool hasValue = false;

                    // Search for the object inside this editor.
                    if (!string.IsNullOrEmpty(value))
                    {
                        foreach (string item in m_ComboBox.Items)
                        {
                            // If we found a name that match, assign to the editor.
                            if (item == value)
                            {
                                hasValue = true;
                                // Setting SelectedItem raises OnSelectionChanged, which writes the
                                // same value straight back to the property.
                                m_ComboBox.SelectedItem = item;
                                break;
                            }
                        }
                    }

                    // Selecting index 0 also raises OnSelectionChanged, so a missing or unknown
                    // socket is replaced by the first one in the list. With no sockets, index 0 is
                    // out of range and the combo box throws.
                    if (!hasValue)
                        m_ComboBox.SelectedIndex = 0;

                    // add the editor into the children.
                    Children.Add(m_ComboBox);
                }
            }

            /// <summary>
            /// Has no body, so the object does nothing extra when it is collected.
            /// </summary>
            ~SocketSelector()
            {
            }

            #endregion

            #region Events

            /// <summary>
            /// This event gets fired when you select something on the combo box.
            /// </summary>
            private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // Only do stuff if the selected item is not null.
                if (m_ComboBox.SelectedItem != null)
                {
                    // Get the string.
                    string value = m_ComboBox.SelectedItem as string;
                    // Assign the value to the property.
                    Property.Value = value;
                }
            }

            #endregion

            #region Overrides
            /// <summary>
            /// This function gets called when the content is selected. It sets the focus on the combo box.
            /// </summary>
            public override void FocusFirstElement()
            {
                // Set the focus here.
                Keyboard.Focus(m_ComboBox);
            }
            #endregion



        }
    }
}
