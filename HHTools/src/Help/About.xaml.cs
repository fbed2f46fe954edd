using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace HHTools.Help
{
    /// <summary>
    /// Logique d'interaction pour About.xaml
    /// </summary>
    public partial class About : Window
    {
        /****************************************/
        // STATICS 
        private static About _uniqueInstance;
        
        static bool _initialized = false;

        public static About Instance
        {
            get
            {
                // The _initialized flag, not a null check, decides whether a window is created, so
                // both statics are always reset together.
                if (!_initialized)
                {
                    _initialized = true;
                    _uniqueInstance = new About();
                }

                return _uniqueInstance;
            }
        }

        public static void CloseInstanceIFP()
        {
            if (_uniqueInstance != null)
            {
                _uniqueInstance.Close();
                _uniqueInstance = null;
                _initialized = false;
            }
        }

        /****************************************/

        public About()
        {
            this.DataContext = this;
            InitializeComponent();
        }
        
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        public string CurrVersionString
        {
            get { return "Version: " + Editor.Version; }
        }

        public string CopyrightString
        {
            get { return "©2017 Northwind Software. All rights reserved"; }
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            // Only the cached instance clears the static state, so closing a separately
            // constructed About leaves the shared one in place.
            if (_uniqueInstance == this)
            {
                _uniqueInstance = null;
                _initialized = false;
            }
        }

    }
}
