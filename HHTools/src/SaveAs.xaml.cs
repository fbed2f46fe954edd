/*
 * Asks for a file name to save under, offering the names of files in the same folder that share
 * the source file's extension. When the name matches one of them, it confirms the overwrite first.
 * The window also reports whether the user cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace HHTools
{
    public partial class SaveAs : Window
    {
        public bool m_Canceled;
        public SaveAs(string physicalPath, string newName)
        {
            var directory = Path.GetDirectoryName(physicalPath);
            var ext = Path.GetExtension(physicalPath);

            var filelist = new List<string>();
            // Only the top folder is searched. The extension check uses ordinal string equality,
            // so ".TXT" and ".txt" do not match.
            foreach(var elt in Directory.EnumerateFiles(directory))
            {
                if(Path.GetExtension(elt) == ext)
                    filelist.Add(Path.GetFileNameWithoutExtension(elt));
            }
            this.Extension = ext;
            this.FileName = newName;
            this.FileCollection = filelist;
            // The DataContext is set before InitializeComponent so the XAML bindings find these
            // properties as soon as they load.
            this.DataContext = this;

            // Starts as cancelled, so closing the window by any route other than the two buttons
            // still reads as cancelled.
            this.m_Canceled = true;
            InitializeComponent();
        }

        public List<string> FileCollection { get; set; }
        public string Extension { get; set; }

        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SaveAs));

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public void OnOk(object o, EventArgs e)
        {
            // The list holds names without their extension, so the overwrite prompt appears only
            // when the typed name matches one in that form.
            if (FileCollection.Contains(FileName))
            {
                // Forward slashes become backslashes and doubled backslashes are collapsed twice,
                // so "a//b" becomes "a\\b" and then "a\b".
                var file = 
                    FileName.Replace('/', '\\').Replace("\\\\", "\\").Replace("\\\\", "\\");
                var message = "Are you sure you want to overwrite :" +
                    '\n' +
                    file;
                var result = MessageBox.Show(message, "Info", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if(result != MessageBoxResult.Yes)
                {
                    m_Canceled = true;
                    DialogResult = false;
                    return;
                }
            }
            m_Canceled = false;
            DialogResult = true;
        }

        public void OnNo(object o, EventArgs e)
        {
            // "No" leaves m_Canceled false while DialogResult is false, which lets callers tell a
            // refusal apart from a cancel.
            m_Canceled = false;
            DialogResult = false;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking an entry in the list copies its text into FileName.
            if (e.AddedItems.Count > 0)
                FileName = e.AddedItems[0].ToString();
        }
    }
}
