/*
 * Base for entries that pair a pack name with a virtual path and derive lookup keys from them.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace HHTools.Resources
{
	public abstract class AbstractRegistryEntry : DependencyObject
	{
		public string VirtualPath {get;set;}
		public string PackName {get;set;}

		public List<string> ListTags {get;set;}

		public bool IsDirectory {get;set;}
		public bool IsFile {
			get {
				return !IsDirectory;
			}
		}
		public System.DateTime LastWrite {get;set;}

		public string FullKey {
			get {
				// Lowercased, so keys match regardless of case: "Core" and "Img/A.png" give
				// "core/img/a.png".
				return (PackName + "/" + VirtualPath).ToLower();
			}
		}
		public string MetaKey {
			get {
				// Replaces the extension, e.g. "img/a.png" becomes "img/a.pkcf/Resource".
				return Path.ChangeExtension(VirtualPath, "pkcf/Resource");
			}
		}

		bool _IsExpanded;
		public bool IsExpanded {
			get {
				return _IsExpanded;
			}
			set {
				_IsExpanded = value;
				// Calls the hook on every assignment, even when the value is unchanged.
				OnIsExpandedChanged(value);
			}
		}

		public virtual void OnIsExpandedChanged(bool val) {

		}

		protected AbstractRegistryEntry()
		{
		}
	}
}
