/*
 * Holds one build-report entry (severity, message, target object) and turns it into what the
 * report list shows: icon names, tooltip text, colours and the tree node to select. The first line
 * of the message is shown as the short text and the full text goes into the tooltip. The tree node
 * is looked up through the layers of the tree view passed to the constructor whenever it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace HHTools.Editors
{
    public class BuildReportData : DependencyObject, INotifyPropertyChanged
    {
        public enum ELevel
        {
            Info,
            Warning,
            Error,
        }

        ParticleEditor_Treeview m_TreeView;


        public ELevel Level { get; set; }
        string ShortDescription;

        public string Description;

        public HHBaseObject TargetNode { get; set; }
        public ParticleNode TargetParticleNode
        {
            get
            {
                // Walks the layers in order and stops at the first one reporting a match; the
                // result is null when that node is not a ParticleNode.
                List<AbstractNode> layers = m_TreeView.m_LayerList;

                AbstractNode outNode = null;

                bool found = false;
                foreach( var layer in layers )
                {
                    found = layer.FindNodeFromBaseObject(TargetNode, out outNode);

                    if( found )
                        break;

                }

                return outNode  as ParticleNode;
            }
        }

        /// <summary>
        /// Maps the level to the icon key "Error", "Warning" or "Info".
        /// </summary>
        public string IconError
        {
            get
            {
                if( Level == ELevel.Error )
                {
                    return "Error";
                }
                else if ( Level == ELevel.Warning )
                {
                    return "Warning";
                }
                else
                {
                    return "Info";
                }
            }
        }

        public string NodeHandlerName()
        {
            // Entries without a target object report "Unknown" as both handler name and icon.
            if( TargetNode == null )
            {
                return "Unknown";
            }

            return TargetNode.HandlerName;
        }

        public string IconHandler { get { return NodeHandlerName(); } }

        public string Message
        {
            get
            {
                return ShortDescription;
            }
        }


        public string TooTip
        {
            get
            {
                ParticleNode parentNode = TargetParticleNode;
                // Prefers the tree node's name; falls back to the handler name when no node is
                // found.
                string handlerNode = parentNode != null?parentNode.Name:NodeHandlerName();

                string message = (Level == ELevel.Error)?"An error occurred in":((Level == ELevel.Warning)?"A warning occurred in":"Information from");
 
                // For example, a warning gives "A warning occurred in node 'Emitter':\n" followed
                // by the full description.
                message += " node '" +handlerNode+"':\n"+
                        Description;

                return message;
            }
        }

        /// <summary>
        /// Each read builds a new brush: red for errors, orange for warnings, gray otherwise.
        /// </summary>
        public Brush TextForegroundColor
        {
            get
            {
                if( Level == ELevel.Error )
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else if( Level == ELevel.Warning )
                {
                    return new SolidColorBrush(Colors.Orange);
                }
                else
                {
                    return new SolidColorBrush(Colors.Gray);
                }
            }
        }

        public Brush TextBackgroundColor
        {
            get
            {
                if( Level == ELevel.Error )
                {
                    // Alpha 40 out of 255 keeps the row tint faint behind the text.
                    return new SolidColorBrush(Color.FromArgb(40,200, 0, 0));
                }
                else if( Level == ELevel.Warning )
                {
                    return new SolidColorBrush(Color.FromArgb(40, 200, 60, 0));
                }
                else
                {
                    return new SolidColorBrush(Color.FromArgb(40, 100, 100, 100));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        public BuildReportData(ParticleEditor_Treeview treeView, ELevel level, HHBaseObject o, string message )
        {
            m_TreeView = treeView;
            Description = message;
            // Only the text before the first line break becomes the short message: "Bad value\nat
            // frame 3" shows "Bad value".
            var index = Description.IndexOf("\n");
            if( index >= 0 )
            {
                ShortDescription = Description.Substring(0, index);
            }
            else
            {
                ShortDescription = Description;
            }
            Level = level;
            TargetNode = o;
            
        }
    }
}
