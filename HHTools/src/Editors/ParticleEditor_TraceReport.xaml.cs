/*
 * Shows a trace report for the particle editor as a grid of per-field values, plus a list of
 * source mediums supplied by RefreshReport. The history position is held in the native editor's
 * "HistoryPosToShow" field rather than locally. A notifier on that field raises PropertyChanged so
 * bindings re-read it, and Dispose detaches that notifier. Mouse wheel input moves the position,
 * kept between 0 and MaxHistoryFramesCount, and the buttons pass selection requests on to the
 * native editor.
 */
#region Usings / Namespaces
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;

using HHDock;

#endregion

namespace HHTools.Editors
{
	public class FieldReportData : DependencyObject, INotifyPropertyChanged
	{
		public string FieldName { get; set; }
		public string RealType { get; set; }
		public string Value { get; set; }
		
		/// <summary>
		/// The search is case-insensitive and looks for the substrings INF, IND or NAN anywhere in
		/// the text, so "nan" counts as invalid; a null string throws NullReferenceException.
		/// </summary>
		public bool IsValueStringInvalid(string v)
		{
			bool bIsInvalid = (v.IndexOf("INF", StringComparison.OrdinalIgnoreCase) != -1);
			bIsInvalid |= (v.IndexOf("IND", StringComparison.OrdinalIgnoreCase) != -1);
			bIsInvalid |= (v.IndexOf("NAN", StringComparison.OrdinalIgnoreCase) != -1);
			return bIsInvalid;
		}

		public string TextForegroundColor
		{
			get
			{
				if (IsValueStringInvalid(Value) == false)
					return "White";
				return "#FFFFFF";
			}
		}
		/// <summary>
		/// The background is dark grey for a normal value and dark red when IsValueStringInvalid
		/// flags the value.
		/// </summary>
		public string TextBackgroundColor
		{
			get
			{
				if (IsValueStringInvalid(Value) == false)
					return "#2A2A2A";
				return "#500000";
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Interaction logic for ParticleEditor_TraceReport.xaml
	/// </summary>
	public partial class ParticleEditor_TraceReport : DockWindow, INotifyPropertyChanged, IDisposable
	{
		public ParticleEditor m_Editor;
		public List<FieldReportData> m_ReportList { get; set; }

		public HHBaseObject NativeEditor { get { return m_Editor.NativeEditor; } }

		#region Refresh Traced Fields
		List<string> _SourceMediumList;
		public List<string> SourceMediumList { get { return _SourceMediumList; } }
		
		public string SourcePageCount { get { return _SourcePageCount.Text; } set { _SourcePageCount.Text = value; } }
		public string SourcePageParticleCount { get { return _SourcePageParticleCount.Text; } set { _SourcePageParticleCount.Text = value; } }
		public string HitParticleCount { get { return _HitParticleCount.Text; } set { _HitParticleCount.Text = value; } }

		public void SelectProblematicParticles(object sender, RoutedEventArgs e)
		{
			m_Editor.NativeEditor.AsyncInvokeDelegate("SelectProblematicParticles");
		}

		public void GoToNextSelectedParticle(object sender, RoutedEventArgs e)
		{
			m_Editor.NativeEditor.AsyncInvokeDelegate("GoToNextSelectedParticle");
		}
		#endregion

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		public ParticleEditor_TraceReport(ParticleEditor ed)
		{
			m_ReportList = new List<FieldReportData>();

			m_Editor = ed;
			DataContext = this;

			// Automatic History Refresh
			var HistoryPosToShowHboField = NativeEditor["HistoryPosToShow"];
			HistoryPosToShowHboField.Notifiers += UpdateFromSource;

			InitializeComponent();
		}
		public void Dispose()
		{
			var HistoryPosToShowHboField = NativeEditor["HistoryPosToShow"];
			HistoryPosToShowHboField.Notifiers -= UpdateFromSource;
		}

		/// <summary>
		/// The data is copied into the existing m_ReportList, so the grid keeps the same list
		/// instance, while the mediums list is stored by reference.
		/// </summary>
		public void RefreshReport(ref List<FieldReportData> data, ref List<string> mediums)
		{
			// Refresh report grid
			m_ReportList.Clear();
			m_ReportList.AddRange(data);
			OnPropertyChanged("m_ReportList");
			_Report.Items.Refresh();

			// Setup source mediums
			_SourceMediumList = mediums;
			OnPropertyChanged("SourceMediumList");
			_Mediums.Items.Refresh();
		}

		public void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// With the usual wheel step of 120, 120/100 moves one position and -120/100 moves back
			// one, because integer division truncates toward zero.
			int newValue = HistoryPosToShow + e.Delta / 100;
			if (newValue < 0)
				HistoryPosToShow = 0;
			else if (newValue > MaxHistoryFramesCount)
				HistoryPosToShow = MaxHistoryFramesCount;
			else
				HistoryPosToShow = newValue;
		}
		/// <summary>
		/// The native "HistoryPosToShow" field calls this on change, and it only tells bindings to
		/// re-read the value.
		/// </summary>
		bool UpdateFromSource(object value)
		{
			OnPropertyChanged("HistoryPosToShow");
			return true;
		}

		public int HistoryPosToShow
		{
			get { return (int)NativeEditor["HistoryPosToShow"].Value; }
			set { NativeEditor["HistoryPosToShow"].Value = value; }
		}
		public int MaxHistoryFramesCount
		{
			// The native field stores a frame count, and this exposes the last valid index; for
			// example, a count of 60 gives a maximum position of 59, and the setter adds 1 back.
			get {	return (int)(NativeEditor["MaxHistoryFramesCount"].Value - 1); }
			set
			{
				NativeEditor["MaxHistoryFramesCount"].Value = value + 1;
				OnPropertyChanged("HistoryPosToShow");
				OnPropertyChanged("MaxHistoryFramesCount");
			}
		}
	}
}
