/*
 * Dockable model-editor panel for working with skins: it acts as its own binding source and shows
 * the materials of whichever published skin is selected. A refresh reads the selected skin's
 * "Materials" entry into CurrentMaterialList and rebinds the material proxy list to it. Drag-over
 * and drop accept only content browser items, as copies. The key handlers pass the event to the
 * window's own key handling, and Delete in the material list re-renders that list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using HHTools.File;
using ICSharpCode.AvalonEdit.Document;
using HHDock;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ModelEditorTools_Skin.xaml
    /// </summary>
    public partial class ModelEditorTools_Skin : DockWindow
    {
        public ModelEditor Editor { get; set; }

        public List<HHBaseObjectLink> CurrentMaterialList { get; set; }

        public ModelEditorTools_Skin(ModelEditor ed)
        {
            Editor = ed;
			CurrentMaterialList = new List<HHBaseObjectLink>();

            // DataContext is set before InitializeComponent, so XAML bindings to Editor and
            // CurrentMaterialList resolve against this window as soon as the elements are built.
            DataContext = this;

            InitializeComponent();
        }

        private void OnMaterialProxyDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void OnRefreshMaterialProxy(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshMaterialProxyList();
        }

        public void RefreshMaterialProxyList()
        {
            // If nothing is selected, or the selection is not an HHBaseObjectLink, the refresh
            // returns and the material list keeps showing what it had.
            HHBaseObjectLink _SkinT = _PublishedSkinList.SelectedItem as HHBaseObjectLink;

            if (_SkinT == null)
            {
                return;
            }

            // The list comes from the skin's "Materials" entry, and the property is reassigned so
            // the binding property tracks the newly selected skin.
            CurrentMaterialList = _SkinT.BaseObject["Materials"].Value;
            _MaterialProxyList.ItemsSource = CurrentMaterialList;
            // Items.Refresh is needed because a plain List raises no change events, so the control
            // would not otherwise re-read it.
            _MaterialProxyList.Items.Refresh();
        }

        private void OnMaterialProxyDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;

                ContentBrowserItem _Item = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void OnMaterialProxyDeleted(object sender, KeyEventArgs e)
        {
            // The key event goes to the window's own key handling before the Delete check.
            base.OnKeyDown(e);

            if (e.Key == Key.Delete)
            {
                _MaterialProxyList.Items.Refresh();
            }
        }

        private void OnSkinDeleted(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void OnSkinNameEnter(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
    }
}
