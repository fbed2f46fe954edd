/*
 * Preferences page that lists plugins from a static shared collection. Double-clicking a selected
 * plugin or module row calls its load/unload hook.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace HHTools.Preferences
{
	public partial class Plugin : UserControl
	{
		public static ObservableCollection<PluginItem> m_PluginList { get; set; }

		public Plugin()
		{
			DataContext = this;
			InitializeComponent();

			// If no list has been assigned yet, the control stays unbound, and assigning one later
			// does not reach an already built page.
			if (m_PluginList != null)
			{
				_pluginList.ItemsSource = m_PluginList;
				_pluginList.Items.Refresh();
			}
		}

		public void OnPluginItemDoubcleClick(object sender, EventArgs e)
		{
			PluginItem item = _pluginList.SelectedItem as PluginItem;
			if (item != null)
				item.OnLoadUnload();
		}

		public void OnModuleItemDoubleClick(object sender, EventArgs e)
		{
			ModuleItem item = _ModulesList.SelectedItem as ModuleItem;
			if (item != null)
				item.OnLoadUnload();
		}
	}
}
