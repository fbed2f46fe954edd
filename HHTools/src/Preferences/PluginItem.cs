/*
 * Plain data records describing plugins and their modules for list display. Each plugin holds an
 * observable collection of modules, and both types have an empty virtual load/unload hook for
 * subclasses to override.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace HHTools.Preferences
{
	public class ModuleItem
	{
		public string Status {get;set;}
		public object Tag {get;set;}
		public string ModuleName {get;set;}
		public string HandlerName {get;set;}
		public string Description {get;set;}
		public string Version {get;set;}
		public string Author {get;set;}
		public string Copyright {get;set;}
		public virtual void OnLoadUnload() {}
	}

	public class PluginItem
	{
		public PluginItem()
		{
			// Created here so a new plugin starts with an empty, bindable module list.
			ModulesList = new ObservableCollection<ModuleItem>();
		}

		public object Tag {get;set;}
		public string PluginName {get;set;}
		public string Description {get;set;}
		public string Version {get;set;}
		public string Author {get;set;}
		public string Copyright {get;set;}
		public ObservableCollection<ModuleItem> ModulesList {get;set;}
		public virtual void OnLoadUnload() {}
	}
}
