/*
 * Tree nodes describing published animations. An item counts as a folder once it has any child
 * item, and it is shown bold only when Tag is a non-empty string.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace HHTools
{
	public class PublishedAnimationItem : DependencyObject
	{
		public ObservableCollection<PublishedAnimationItem> Items { get; set; }

		public PublishedAnimationItem(string name)
		{
			Items = new ObservableCollection<PublishedAnimationItem>();
			Name = name;
			IsExpanded = false;
			Tag = null;
		}
	
		public bool IsFolder
		{
			// This is computed on each read and raises no change notification when children are
			// added or removed.
			get{ return Items.Count != 0; }
		}
		
		public string FullName
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public object Tag
		{
			get;
			set;
		}

		public bool IsBold 
		{
			get{ return (Tag is string && (Tag as string).Length > 0); }
		}

		public bool IsExpanded 
		{
			get;
			set;
		}
	}

	public class PublishedAnimationItemCollection : ObservableCollection<PublishedAnimationItem>
	{
		public PublishedAnimationItemCollection()
		{
		}
	}
}
