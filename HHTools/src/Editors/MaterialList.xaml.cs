/*
 * Builds a tree of materials and lets the user pick one for a proxy object. The constructor takes
 * every base object whose handler name is "CMaterial" and splits its FullName on '/'. Each prefix
 * becomes a folder node and the last segment becomes a leaf, and nodes are shared through a static
 * path registry. The tree shown is the children of "Materials/Library". Selecting a leaf enables
 * the OK button, and OK writes a link to that material into the proxy's "BaseMaterial" entry and
 * closes.
 */
#pragma warning disable 1591

namespace HHTools.Editors
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Interop;
    using System.IO;
    using System.Runtime.CompilerServices;

    using HHTools;
    using Microsoft.Win32;
	using HHTools.Helper;

	public class MaterialItem
    {
        public MaterialItem(string name, bool isFolder)
            : base()
        {
            Items = new ObservableCollection<MaterialItem>();
            FullName = name;
            // Name keeps only the last path segment for display: "Materials/Library/Metal" gives
            // "Metal", while FullName keeps the whole path.
            Name = Path.GetFileName(name);
            IsFolder = isFolder;
        }

        public string Name { get; set; }

        public string FullName { get; set; }

        public bool IsFolder { get; set; }

        public ObservableCollection<MaterialItem> Items { get; set; }
    }

	public class MaterialItemCollection : ObservableCollection<MaterialItem>
	{
		/// <summary>
		/// Static, so every MaterialItemCollection and every opening of the dialog share one set of
		/// nodes keyed by full path.
		/// </summary>
		private static Dictionary<string, MaterialItem> m_RegisteredEntries = new Dictionary<string, MaterialItem>();
		
		/// <summary>
		/// Returns the registered node for path, creating it on first use, and adds it to collec
		/// only if it is not already there. A prefix shared by many materials therefore appears
		/// once per parent. isFolder matters only at creation; a later call for a known path keeps
		/// the first value.
		/// </summary>
		public MaterialItem InsertNewItemIFN(string path, ObservableCollection<MaterialItem> collec, bool isFolder)
		{
			MaterialItem S;
		
			if (m_RegisteredEntries.ContainsKey(path))
				S = m_RegisteredEntries[path];
			else
			{
				S = new MaterialItem(path, isFolder);
				m_RegisteredEntries.Add(path, S);
			}
			if (!collec.Contains(S))
				collec.Add(S);
			return S;
		}

		public MaterialItem FindItem(string fName)
		{
			if (!m_RegisteredEntries.ContainsKey(fName)) 
				return null;
			return m_RegisteredEntries[fName];
		}
	}

	public partial class MaterialList : Window
	{
        public ObservableCollection<MaterialItem> m_MaterialCollection { get; set; }
        private dynamic MaterialProxy;
        public string m_SelectedMaterial;

        public MaterialList(object matP)
		{
			MaterialProxy = matP;
			MaterialItemCollection MaterialEntries = new MaterialItemCollection();

			//Find entries
			List<KeyValuePair<string, HHBaseObject>> S = HHBaseObjectManager.BaseObjects.Where(x => x.Value.HandlerName == "CMaterial").ToList();
			
            // For "Materials/Library/Metal" the loop inserts "Materials" and "Materials/Library"
            // as folders and "Materials/Library/Metal" as a leaf, each under the one before.
            foreach (KeyValuePair<string, HHBaseObject> element in S)
			{
				ObservableCollection<MaterialItem> TempCollection = MaterialEntries;
				
				string[] Arr = element.Value.FullName.Split(new[] {'/'});
				string m = "";
				
				for(int j = 0; j < Arr.Length; j++)
				{
					m += Arr[j];
					MaterialItem tempItem;
					if (j >= (Arr.Length - 1))
						tempItem = MaterialEntries.InsertNewItemIFN(m, TempCollection, false);
					else
						tempItem = MaterialEntries.InsertNewItemIFN(m, TempCollection, true);
					// Descending into the new node's children makes the next segment its child.
					TempCollection = tempItem.Items;
					// The separator is appended after insertion so keys never end with '/'.
					m = m + "/";
				}
			}
			// Shows an empty list if no material lives under "Materials/Library", because FindItem returns null
			// for an unknown key.
			MaterialItem libraryItem = MaterialEntries.FindItem("Materials/Library");
			m_MaterialCollection = libraryItem != null ? libraryItem.Items : new ObservableCollection<MaterialItem>();
			DataContext = this;
			InitializeComponent();
		}

        /// <summary>
        /// MaterialProxy is dynamic, so the "BaseMaterial" indexer and its Value member are
        /// resolved at runtime.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
		{
			MaterialProxy["BaseMaterial"].Value = new HHBaseObjectLink(m_SelectedMaterial);
			Close();
		}

		private void OnNo(object sender, EventArgs e)
		{
			Close();
		}

        /// <summary>
        /// Selecting a folder disables OK but keeps any earlier leaf in m_SelectedMaterial; only a
        /// leaf selection records a new FullName.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            MaterialItem tempItem = e.NewValue as MaterialItem;
            if (!tempItem.IsFolder)
            {
                m_SelectedMaterial = tempItem.FullName;
                _BtYes.IsEnabled = true;
            }
            else
            {
                _BtYes.IsEnabled = false;
            }
        }
	}
}
