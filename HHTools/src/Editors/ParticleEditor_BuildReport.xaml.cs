/*
 * Dock window listing the build report entries and summarising them in one icon and one message.
 * Callers fill the list with AddBuildReportData or empty it with ClearReport, then call Refresh;
 * neither call updates the view on its own. Refresh recomputes the summary, pushes it to the
 * editor's layer tool and forces the list control to re-read its items. Clicking an entry selects
 * its node in the layer tool.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using HHDock;

namespace HHTools.Editors
{
    public partial class ParticleEditor_BuildReport : DockWindow, INotifyPropertyChanged
    {
        public class PKVirtualizingStackPanel : VirtualizingStackPanel
        {
            /// <summary>
            /// Makes the protected BringIndexIntoView callable from outside the panel.
            /// </summary>
            public void BringIntoView( int index )
            {
                this.BringIndexIntoView( index );
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(name)); 
            }
        }

        public ParticleEditor m_Editor;
        public string BuildReportGlobalMessage { get; set; }
        public string Icon { get; set; }

        public List<BuildReportData> m_ReportList { get; set; }
        public HHBaseObject NativeEditor { get { return m_Editor.NativeEditor; } }
        public ParticleEditor_BuildReport(ParticleEditor ed)
        {
            
            m_ReportList = new List<BuildReportData>();

            this.m_Editor = ed;
            // The window is its own data context, so bindings resolve against m_ReportList, Icon
            // and the other properties here.
            this.DataContext = this;
            InitializeComponent();

        }

        public void ClearReport()
        {
            m_ReportList.Clear();
        }

        public void Refresh()
        {
            string iconType = "Yes";
            string message = "Everything is fine";
            // With an empty list the summary stays "Yes" / "Everything is fine".
            if (m_ReportList.Count > 0)
            {

                BuildReportData.ELevel eltype = BuildReportData.ELevel.Info;
                int nbError = 0;
                int nbWarning = 0;
                int nbInfo = 0;
                foreach (var item in m_ReportList)
                {
                    if (item.Level == BuildReportData.ELevel.Error)
                    {
                        ++nbError;
                    }
                    else if (item.Level == BuildReportData.ELevel.Warning)
                    {
                        ++nbWarning;
                    }
                    else
                    {
                        ++nbInfo;
                    }

                    // Relies on the enum order Info < Warning < Error to keep the highest level
                    // seen.
                    if (eltype < item.Level)
                    {
                        eltype = item.Level;
                    }
                }

                if (eltype == BuildReportData.ELevel.Error)
                {
                    iconType = "Error";
                }
                else if (eltype == BuildReportData.ELevel.Warning)
                {
                    iconType = "Warning";
                }

                

                // Only errors and warnings are counted: 1 error and 2 warnings give "Found 3
                // problems", while info entries alone leave "Everything is fine" in place.
                if (nbError + nbWarning > 0)
                {
                    message = "Found " + (nbError + nbWarning) + " problem";
                    if (nbError + nbWarning > 1) message += "s";
                }
            }

            Icon = iconType;
            BuildReportGlobalMessage = message;
            m_Editor.ToolLayers.OnPropertyChanged("BuildReportGlobalMessage");
            m_Editor.ToolLayers.OnPropertyChanged("BuildReportIcon");
            OnPropertyChanged("m_ReportList");
            // List<T> raises no collection change events, so the control is told explicitly to
            // re-read its items.
            _Report.Items.Refresh();
        }

        /// <summary>
        /// Returns the first entry whose TargetNode equals o, or null when none does.
        /// </summary>
        public BuildReportData BuildReportDataFromObjectIFP(HHBaseObject o)
        {
            foreach( BuildReportData b in m_ReportList )
            {
                if( b.TargetNode == o )
                {
                    return b;
                }
            }

            return null;
        }

        public void AddBuildReportData(BuildReportData rData)
        {
            m_ReportList.Add(rData);
        }

        void OnSelectNode( object sender, MouseButtonEventArgs e )
        {
            BuildReportData brd = _Report.SelectedItem as BuildReportData;

            if( brd != null )
            {
                // TargetParticleNode is passed as is, so it may be null when the node is not found
                // in any layer.
                this.m_Editor.ToolLayers.ClearAndSelectNode(brd.TargetParticleNode);
            }
        }
    }
}
