/*
 * WPF control that lists the action manager's history and lets the user jump to any entry by
 * clicking it. The constructor subscribes to the manager's refresh notifier and Dispose
 * unsubscribes. Each refresh reports that ActionList changed, and reading ActionList rebuilds the
 * list and sets CurrentAction. A click queues _OnSelectionChanged, which undoes or redoes until
 * the chosen action is reached and then queues one refresh. Load and save pass .pkah files chosen
 * in dialogs to the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HHTools;
using HHTools.Utils;
using Ookii.Dialogs.Wpf;


namespace HHActions
{
	/// <summary>
	/// Interaction logic for ActionHistory.xaml
	/// </summary>
	public partial class ActionHistory : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
	{
		private ActionManager Manager;
		/// <summary>
		/// A counter, not a flag, so a refresh and a jump can overlap. Clicks and selection
		/// handling return while it is above zero.
		/// </summary>
		private int _IsUpdating;

		public void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every read enumerates the manager's actions again and, as a side effect, sets
		/// CurrentAction to the first entry marked current and announces it.
		/// </summary>
		public System.Collections.Generic.List<ActionDesc> ActionList
		{
			get
			{
				var ret = Manager.EnumAllActions();
				foreach (var desc in ret)
				{
					if (desc.IsCurrentAction)
					{
						CurrentAction = desc;
						this.OnPropertyChanged("CurrentAction");
						break;
					}
				}
				return ret;
			}
		}
		public ActionDesc CurrentAction { get; set; }

		/// <summary>
		/// The counter is raised here and lowered only in OnUpdatingEnd, which runs later from the
		/// UI thread queue. Selection changes caused by rebinding the list are ignored until then.
		/// </summary>
		private void OnRefresh(string desc)
		{
            this._IsUpdating++;
			this.OnPropertyChanged("ActionList");
            DispatcherHelper.UIThread.BeginInvoke((Action)OnUpdatingEnd);
		}
        private void OnUpdatingEnd()
        {
            this._ListBox.ScrollIntoView(this._ListBox.SelectedItem);
            this._IsUpdating--;
        }

		public void Dispose()
		{
			Manager.RefreshActionManagerNotifier -= this.OnRefresh;
		}

		public ActionHistory(ActionManager actionManager)
		{
			this.Manager = actionManager;
			Manager.RefreshActionManagerNotifier += this.OnRefresh;

			this.DataContext = this;
			this.InitializeComponent();
		}

		/// <summary>
		/// If the chosen action is applied, undo until it is the previous action or history starts;
		/// otherwise redo until it is next, then redo once more. With A, B, C all applied, clicking
		/// A undoes C and B. If C and D are unapplied and C is next, clicking D redoes C, then D.
		/// </summary>
		void _OnSelectionChanged(ActionDesc currentAction)
		{
			if (_IsUpdating > 0)
				return;

			using (new Scope())
			{
				_IsUpdating++;
				if (currentAction != null || Manager.History.CurrentState.NextAction != currentAction.GetAction())
				{
					foreach (var desc in ActionList)
					{
						if (desc.GetAction() == currentAction.GetAction())
						{
							var isApplied = desc.IsActionApplied;
							while (true)
							{
								if (isApplied)
								{
									if (Manager.History.CurrentState.PreviousAction == currentAction.GetAction()
										|| Manager.History.CurrentState.PreviousAction == null)
										break;
									else
										Manager.UndoSilently();
								}
								else
								{
									if (Manager.History.CurrentState.NextAction == currentAction.GetAction() ||
										Manager.History.CurrentState.NextAction == null)
									{
										if (Manager.History.CurrentState.NextNode != null)
											Manager.RedoSilently();
										break;
									}
									else
										Manager.RedoSilently();
								}
							}
							break;
						}
					}
				}
				// One refresh is queued on the UI thread after the whole jump, not one per step.
				if (Manager.RefreshActionManagerNotifier != null)
				{
					DispatcherHelper.UIThread.BeginInvoke(Manager.RefreshActionManagerNotifier, "test");
				}
				_IsUpdating--;
			}
		}
		
		void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			var item = TreeviewHelper.TryFindFromPoint<ListBoxItem>(this._List, e.GetPosition(this._List));
			if (item == null)
				return;
			
            if (_IsUpdating > 0)
				return;

            item.IsSelected = true;

			var actionDesc = item.DataContext as ActionDesc;
			if (actionDesc != null)
			{
				// The jump is queued on the dispatcher rather than run inside the mouse handler.
				DispatcherHelper.UIThread.GetDispatcher().BeginInvoke((Action<ActionDesc>)this._OnSelectionChanged, actionDesc);
			}
		}

		void OnLoadHistory(Object sender, RoutedEventArgs e)
		{
			var dialog = new VistaOpenFileDialog();
			dialog.Filter = "PopcornFX history | *.pkah";
			if (dialog.ShowDialog().Value == true)
			{
				this.Manager.LoadHistoryFromXml(dialog.FileName);
			}
		}

		void OnSaveHistory(Object sender, RoutedEventArgs e)
		{
			var dialog = new VistaSaveFileDialog();
			dialog.Filter = "PopcornFX history | *.pkah";
			if (dialog.ShowDialog().Value == true)
			{
				var filepath = dialog.FileName;
				// The extension is added when missing, so "run" becomes "run.pkah".
				if (Path.GetExtension(filepath) != ".pkah")
					filepath += ".pkah";
				this.Manager.SaveHistoryIntoXml(filepath);
			}
		}
	}
}
