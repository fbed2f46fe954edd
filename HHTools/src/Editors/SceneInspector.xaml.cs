/*
 * A dock window that lists a level's entities and shows a property grid for the chosen one. The
 * constructor follows the descriptor's "Container" link to find the level container. When the
 * selection changes, the grid gets the entity's position and orientation under "Entity Instance",
 * together with the non-"General" properties of the object its "EntityToSpawn" link points to,
 * under "Factory". The last chosen entity is remembered so that the selection can be restored if
 * the list reports none.
 */
using HHDock;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for SceneInspector.xaml
    /// </summary>
    public partial class SceneInspector : DockWindow
    {
        object NativeEditor;

        /// <summary>
        /// Base object of the last entity chosen in _List; it stays set when the list selection
        /// becomes null.
        /// </summary>
        HHBaseObject m_SelectedItem = null;
        public SceneInspector(HHBaseObject ed,HHBaseObject res)
        {
            NativeEditor = ed;
            m_GameDescritor = res;
            HHBaseObjectLink container = m_GameDescritor["Container"].Value;
            m_LevelContainer = container.BaseObject;

            // Set before InitializeComponent so that XAML bindings resolve against this window's
            // properties.
            this.DataContext = this;
            InitializeComponent();

        }
        public HHBaseObject m_GameDescritor { get; set; }

        public HHBaseObject m_LevelContainer { get; set; }

        private void OnItemMouseDbClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = _List.SelectedItem as HHBaseObjectLink;
            HHBaseObject parent = null;

            if (item == null)
            {
                parent = m_SelectedItem;

                // Reselects the "Entities" entry whose BaseObject matches the remembered one;
                // setting SelectedItem raises this handler again with that entry. If no entry
                // matches, the code falls through and shows the remembered object.
                foreach (dynamic ent in m_LevelContainer["Entities"].Value)
                {
                    if (ent.BaseObject == m_SelectedItem)
                    {
                        _List.SelectedItem = ent;
                        return;

                    }
                }
                

            }
            else
            {
                parent = item.BaseObject;
                m_SelectedItem = parent;
            }

           
            var relevant = new List<HHBaseObject>();
            var relevant_Stamp = new List<HHBaseObject>();

            // With nothing to show, an empty list is built, which clears the grid.
            if (parent == null)
            {
                var props = HBOProperties.BuildPropertyItemsFromObjs(relevant);
                _Properties.SelectedObject = props;
                return;
            }

            relevant.Add(parent);

            {
                var props = HBOProperties.BuildPropertyItemsFromObjs(relevant).Where(r => r.DisplayName == "Position" || r.DisplayName == "EulerOrientation");
                var props_list = props.ToList();
                props_list.ForEach(it => { it.Category = "Entity Instance"; });
                // The instance links to the object it spawns; that object's properties fill the
                // "Factory" category.
                var refx = parent["EntityToSpawn"];

                relevant_Stamp.Add(refx.Value.BaseObject);

                {

                    var final_props = HBOProperties.BuildPropertyItemsFromObjs(relevant_Stamp).Where(r => r.Category != "General" ).ToList();
                    final_props.ForEach(it => it.Category = "Factory");
                   
                    {
                        var final_prop = final_props.ToList();
                        // Factory properties come first and the two instance properties follow.
                        final_prop.AddRange(props_list);
                       
                        
                                
                        _Properties.SelectedObject = final_prop;
                    }
                }
            }
        }
    }
}
