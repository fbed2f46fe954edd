/*
 * Provides an equality comparer that treats content items as the same when their virtual paths
 * match, and the filter panel that sends search-text and resource-type changes to the shared view
 * model. The panel binds to the static ContentBrowserViewModel.ViewModel, focuses the search box
 * when created, and asks the view model to re-query whenever the text or a type checkbox changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Custom comparer for the Distinct() LINQ method 
    /// </summary>
    public class DistinctFPath : IEqualityComparer<ContentBrowserItem>
    {
        public bool Equals(ContentBrowserItem x, ContentBrowserItem y)
        {
            // Ordinal and case-sensitive string comparison, so "a/B" and "a/b" count as different
            // items.
            return x.VirtualPath.Equals(y.VirtualPath);
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.
        public int GetHashCode(ContentBrowserItem obj)
        {
            return obj.VirtualPath.GetHashCode();
        }
    }//end class

    /// <summary>
    /// ContentBrowser filter
    /// </summary>
    public partial class ContentBrowser_Filter : UserControl
    {
        public ContentBrowserViewModel ModelView
        {
            // Always the static view model instance, so every filter panel shares the same filter
            // state.
            get { return ContentBrowserViewModel.ViewModel; }
        }

        public ContentBrowser_Filter()
        {
            this.DataContext = ModelView;
            this.InitializeComponent();
            this._SearchTxt.Focus();
        }

        private void OnResourceTypeKeyDown(object sender, KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void OnFilterKeyDown(object sender, KeyEventArgs e)
        {
            // Typing in the filter box turns the search toggle on.
            this._SearchBox.IsChecked = true;
            base.OnKeyDown(e);
        }

        private void OnResourceCheckedChanged(object sender, EventArgs e)
        {
        }

        private void OnListPacksKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void OnFilteredChange(object sender, RoutedEventArgs e)
        {
            if (ModelView != null)
            {
                ModelView.QueryFilterChanged();
            }
        }

        private void OnFilterChanged(object sender, TextChangedEventArgs e)
        {
            if (ModelView != null)
            {
                ModelView.QueryFilterChanged();
            }
        }

        /// <summary>
        /// While true, checkbox changes only refresh IsResourceTypeCheckAll and skip the re-query.
        /// </summary>
        bool _OnRefreshing = false;
        private void OnResourceCheckedChanged(object sender, RoutedEventArgs e)
        {            
            // Raised on every check so a binding to the check-all state follows the individual
            // boxes.
            ModelView.OnPropertyChanged("IsResourceTypeCheckAll");         
            if(!_OnRefreshing)
                ModelView.QueryFilterChanged();
        }

        private void OnResourceUncheckedChanged(object sender, RoutedEventArgs e)
        {
            ModelView.OnPropertyChanged("IsResourceTypeCheckAll");
            if (!_OnRefreshing)
                ModelView.QueryFilterChanged();
        }
    }
}
