/*
 * Shows a modal check-list dialog. Each line is an ItemCheckListItem with a checkbox, and there is
 * a three-state "check all" box and, optionally, a summary of the selected count and total size.
 * Each item holds a back-reference to the window, and changing its IsChecked calls
 * RefreshCheckAll. The _Updating flag stops these callbacks from running while the window or a
 * bulk check/uncheck is setting items. After the dialog closes, callers read m_Canceled, which
 * stays true unless OK was pressed, and FilteredItems or ExcludedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for ItemCheckList.xaml
	/// </summary>
	public partial class ItemCheckList : Window, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
		public void															OnPropertyChanged(string propertyName)
		{ PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }

		/// <summary>
		/// Items start checked and carry no size, and the size summary stays hidden.
		/// </summary>
		public ItemCheckList(string header, List<string> items)
		{
			TotalSizeVisibility = Visibility.Hidden;
			m_Canceled = true;
			DataContext = this;

			m_ItemsCollection = new ObservableCollection<ItemCheckListItem>();
			foreach (var it in items)
			{
				m_ItemsCollection.Add(new ItemCheckListItem(this, it, true));
			}
			// Header raises no change notification, so it is set before InitializeComponent.
			Header = header;

			InitializeComponent();

			_Updating = false;
			// Runs after InitializeComponent because RefreshCheckAll sets _CheckAll, which that
			// call creates.
			RefreshCheckAll();
		}

		/// <summary>
		/// Each tuple is (value, checked state, size in bytes). _Updating stays true while items
		/// are built, so no refresh runs before the controls exist.
		/// </summary>
		public ItemCheckList(string header, List< Tuple<string, bool, int> > items, bool showTotalSize)
		{
			TotalSizeVisibility = showTotalSize? Visibility.Visible : Visibility.Hidden;
			m_Canceled = true;
			DataContext = this;

			m_ItemsCollection = new ObservableCollection<ItemCheckListItem>();
			_Updating = true;
			foreach (var it in items)
			{
				m_ItemsCollection.Add(new ItemCheckListItem(this, it.Item1, it.Item2, it.Item3));
			}
			Header = header;

			InitializeComponent();

			_Updating = false;
			RefreshCheckAll();
		}

		public string		TotalSize { get; set; }
		public Visibility	TotalSizeVisibility { get; set; }
		/// <summary>
		/// Sums ItemSize over the checked items. Above 2097152 bytes the total is rounded to the
		/// nearest Mb: 3,000,000 + 524,288 = 3,524,288, divided by 1,048,576 gives 3 Mb. Below that
		/// it is rounded to the nearest Kb: 1,500 + 512 = 2,012, divided by 1,024 gives 1 Kb.
		/// </summary>
		void				RefreshTotalSize()
		{
			if (TotalSizeVisibility != Visibility.Visible) return;
			int		fileSize = 0;
			int		nthItems = 0;
			int		nthSelectedItems = 0;
			foreach (var it in m_ItemsCollection)
			{
				++nthItems;
				if (it.IsChecked)
				{
					fileSize += it.ItemSize;
					++nthSelectedItems;
				}
			}
			string s = "Selected : " + nthSelectedItems + "/" + nthItems + ", Total Size : ";
			if (fileSize > 2097152)	{ s += ((fileSize + (524288)) / (1024 * 1024)) + " Mb"; }
			else					{ s += ((fileSize + (512)) / (1024)) + " Kb"; }
			TotalSize = s;
			OnPropertyChanged("TotalSize");
		}

		/// <summary>
		/// Sets _CheckAll to true when every item is checked, false when none is, and null
		/// (indeterminate) for a mix. An empty list counts as all checked. _Updating is held true
		/// while _CheckAll changes, so OnCheckAll and OnUncheckAll return early and don't overwrite
		/// the items.
		/// </summary>
		public void			RefreshCheckAll()
		{
			if (_Updating == false)
			{
				_Updating = true;
				RefreshTotalSize();
				if (m_ItemsCollection.All(f => f.IsChecked == true))
					_CheckAll.IsChecked = true;
				else if (m_ItemsCollection.All(f => f.IsChecked == false))
					_CheckAll.IsChecked = false;
				else
					_CheckAll.IsChecked = null;
				_Updating = false;
			}
		}

		public string Header { get; set; }
		public ObservableCollection<ItemCheckListItem> m_ItemsCollection { get; set; }
		bool _Updating = false;

		public void OnOk(object o, EventArgs e)
		{
			m_Canceled = false;
			this.DialogResult = true;
		}

		/// <summary>
		/// Returns checked values in collection order.
		/// </summary>
		public List<string>	FilteredItems()
		{
			List<string> outList = new List<string>();

			m_ItemsCollection.ToList().ForEach(it =>
				{
					if (it.IsChecked == true)
						outList.Add(it.ItemValue);
				}
			);
			return (outList);
		}

		public List<string>	ExcludedItems()
		{
			List<string> outList = new List<string>();
			m_ItemsCollection.ToList().ForEach(it =>
				{
					if (it.IsChecked == false)
						outList.Add(it.ItemValue);
				}
			);
			return (outList);
		}

		/// <summary>
		/// Stays true when the window closes by any route other than OnOk.
		/// </summary>
		public bool			m_Canceled;

		/// <summary>
		/// Each item's setter calls RefreshCheckAll, which does nothing while _Updating is set, so
		/// the size summary is recomputed once after the loop.
		/// </summary>
		void OnUncheckAll(object sender, RoutedEventArgs e)
		{
			if (_Updating == false)
			{
				_Updating = true;
				foreach (var it in m_ItemsCollection)
					it.IsChecked = false;
				_Updating = false;
				RefreshTotalSize();
			}
		}

		void OnCheckAll(object sender, RoutedEventArgs e)
		{
			if (_Updating == false)
			{
				_Updating = true;
				foreach (var it in m_ItemsCollection)
					it.IsChecked = true;
				_Updating = false;
				RefreshTotalSize();
			}
		}
	}

	public class ItemCheckListItem : DependencyObject, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
		public void															OnPropertyChanged(string propertyName)
		{ PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }

		/// <summary>
		/// A negative fileSize (the default -1) hides the size column. Such an item falls into the
		/// bytes branch below.
		/// </summary>
		public ItemCheckListItem(ItemCheckList ed, string value, bool isChecked = true, int fileSize = -1)
		{
			Editor = ed;
			ItemValue = value;
			_IsChecked = isChecked;
			if (fileSize < 0)
				SizeVisibility = Visibility.Hidden;
			else
				SizeVisibility = Visibility.Visible;
			ItemSize = fileSize;
			ItemSizeTooltip = "";
			// Large files still show Kb in the label, and the tooltip adds Mb. For 5,000,000 bytes
			// the label is 5,000,512 / 1,024 = 4883 Kb and the tooltip is 5,524,288 / 1,048,576 =
			// 5 Mb.
			if (fileSize > (2 * 1024 * 1024))
			{
				ItemSizeStr = "" + ((fileSize + (512)) / (1024)) + " Kb";
				ItemSizeTooltip = "" + ((fileSize + (512 * 1024)) / (1024 * 1024)) + " Mb (Large file)";
				ItemSizeFontWeight = "Bold";
				ItemSizeFontColor = "#FC5";
			}
			else if (fileSize > 2048)
			{
				// Rounded to the nearest Kb: 3,000 bytes gives 3,512 / 1,024 = 3 Kb.
				ItemSizeStr = "" + ((fileSize + (512)) / (1024)) + " Kb";
				ItemSizeTooltip = ItemSizeStr;
				ItemSizeFontWeight = "SemiBold";
				ItemSizeFontColor = "#EEE";
			}
			else
			{
				ItemSizeStr = "" + fileSize + " b";
				// Appending "ytes" to "… b" makes the tooltip read "… bytes".
				ItemSizeTooltip = ItemSizeStr + "ytes";
				ItemSizeFontWeight = "Light";
				ItemSizeFontColor = "#EEE";
			}
		}

		public string ItemValue { get; set; }
		public int ItemSize { get; set; }
		public string ItemSizeStr { get; set; }
		public string ItemSizeFontWeight { get; set; }
		public string ItemSizeFontColor { get; set; }
		public string ItemSizeTooltip { get; set; }
		public Visibility SizeVisibility { get; set; }

		private bool _IsChecked;
		public bool IsChecked
		{
			get { return (_IsChecked); }
			// Notifies the binding first, then lets the owning window update the check-all box and
			// size summary. A null Editor skips the window update.
			set
			{
				_IsChecked = value;
				OnPropertyChanged("IsChecked");
				if (Editor != null)
				{
					Editor.RefreshCheckAll();
				}
			}
		}

		ItemCheckList Editor;
		public Object Tag;
	}

	public class ItemCheckListItemComparer : IComparer<Tuple<string, bool, int>>
	{
		/// <summary>
		/// Orders by the item string only, using the default string comparer. Tuples with equal
		/// strings compare equal whatever their flag or size.
		/// </summary>
		public int Compare(Tuple<string, bool, int> lhs, Tuple<string, bool, int> rhs)
		{
			return Comparer<string>.Default.Compare(lhs.Item1, rhs.Item1);
		}
	}
}
