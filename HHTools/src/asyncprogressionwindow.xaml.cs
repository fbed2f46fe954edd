/*
 * Runs a supplied job on a background thread while this window shows its progress. Loading starts
 * the thread, the job reports through ReportProgress, and the window closes once the job returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace HHTools {
	public partial class AsyncProgression : Window {

		/// <summary>
		/// Invoked with this window on a worker thread after loading, so it should set UI state
		/// only through ReportProgress.
		/// </summary>
		public Action<AsyncProgression> AsyncProcess;

		public AsyncProgression(string title) {
			InitializeComponent();
			Title = title;
			_HeaderTitle.Text = title;
			_Cancel.IsEnabled = false;
			_ProgressBar.Maximum = 100;
		}

		void m_BorderTitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { DragMove(); }

		void _ReportProgress(string messageHead, string message, float progress) {
			_AssetName.Text = messageHead;
			// The cast truncates, so 42.7 shows as "42 %". Progress should lie in 0–100 to match
			// the bar's maximum.
			_Progression.Text = ((int)progress).ToString() + " %";
			_ProgressBar.Value = (double)progress;
			_AssetMessage.Text = message;
		}

		public void ReportProgress(string messageHead, string message, float progress) {
			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action<string, string, float>(_ReportProgress), messageHead, message, progress);
		}

		void OnCancel(object sender, RoutedEventArgs e) {

		}

		void AsyncStart() {
			if (AsyncProcess != null)
				AsyncProcess(this);
			// Close is queued on the dispatcher because this code runs on the worker thread.
			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action(() => { Close(); }) );
		}

		void OnLoaded(object sender, RoutedEventArgs e) {
			Thread _thread = new Thread(AsyncStart);
			_thread.Start();
		}

	}
}
