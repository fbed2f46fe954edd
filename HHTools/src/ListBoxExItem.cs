// Item container for ListBoxEx

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

  namespace HHTools
  {
    public class ListBoxExItem : ListBoxItem
    {
      private       ListBoxEx ParentSelector;
      private       long _LastTick;
      private       bool _IsSelected;
      private       object _CurrentActiveItem;
      /// <summary>
      /// 500 ms expressed in ticks: 500 × 10,000 = 5,000,000 ticks.
      /// </summary>
      private const long _DoubleClickCheckInterval = 500L * TimeSpan.TicksPerMillisecond;
  
  
      public ListBoxExItem(ListBoxEx lst)
      {
        ParentSelector = lst;
      }
  
  
  
      protected override void OnMouseEnter(MouseEventArgs e)
      {
      }
  
  
  
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
        // DateTime.Now.Ticks is not that accurate in .Net 4 (~ 10 milliseconds), possible solution: http://stackoverflow.com/a/5415709/2155998
        long TmpTickNow = DateTime.Now.Ticks;
        // A press within 500 ms of the last accepted press is dropped entirely. _LastTick is only
        // updated on accepted presses, so with presses at 0, 300 and 600 ms the third one gets
        // through.
        if (TmpTickNow - _LastTick <= _DoubleClickCheckInterval) return;  // double-clicking a tree item should not toggle expension of the item
        _LastTick = TmpTickNow;
        
        // This is a static flag and is cleared again before every call to base. The early returns
        // above run before it is set.
        if (ParentSelector.IsContentBrowserRelated()) ContentBrowser_Treeview._TreeviewUpdating = true;   // notify the Selection change handler in Treeview to ignore event on left mouse click
  
        _CurrentActiveItem = ParentSelector.ItemContainerGenerator.ItemFromContainer(this);
        if (_CurrentActiveItem == null) return;
  
        
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))  // selecting items in between
        {
          int TmpID_Prev = -1, TmpID_Next = ParentSelector.ItemContainerGenerator.IndexFromContainer(this);
          int TmpCount   = ParentSelector.SelectedItems.Count;
          // The range anchor is the first entry of SelectedItems, not necessarily the item clicked
          // last.
          if (TmpCount > 0) TmpID_Prev = ParentSelector.Items.IndexOf(ParentSelector.SelectedItems[0]);
          
          var TmpListCP = new List<object>();  // current selected (maybe) items, which should not unselect
          foreach (var Item in ParentSelector.SelectedItems) TmpListCP.Add(Item);
  
          var TmpList = new List<object>();
          if (TmpID_Prev >= 0)  // has previously selected item
          {
            // The walk runs from the anchor toward the clicked item, excluding the anchor, and
            // reaches the clicked index in either direction. The anchor is appended afterwards.
            if (TmpID_Next > TmpID_Prev) for (int i = TmpID_Prev + 1; i <= TmpID_Next; i++) { var Item = ParentSelector.Items[i]; if (Item != null) TmpList.Add(Item); }
            else for (int i = TmpID_Prev - 1; i >= TmpID_Next; i--) { var Item = ParentSelector.Items[i]; if (Item != null) TmpList.Add(Item); }
            var Itm = ParentSelector.Items[TmpID_Prev]; if (Itm != null) TmpList.Add(Itm);
  
            // The items that were already selected and the new range both stay selected.
            // Everything else, hidden entries included, is unselected.
            if (ParentSelector != null)
              ParentSelector.UnselectAllIncludingHiddenItemsExcept(TmpListCP, TmpList);
  
            if (ParentSelector != null)
              ParentSelector.ReleaseMouseCapture();
            // On mouse up Shift is still down, so the up handler neither toggles nor collapses
            // this selection.
            _IsSelected = true;
            e.Handled   = true;
            return;
          }
        }
        else if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) 
              && !Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt)
              && IsSelected)  // only one item selected, use cached _CurrentActiveItem
        {
          // This branch is taken only for a plain click on an item that is already selected. It is
          // dynamic because the bound item type is only known at runtime.
          dynamic TmpIT = _CurrentActiveItem;
          int TmpCount = ParentSelector.SelectedItems.Count;
          if (TmpCount <= 1)
          {
            if (TmpIT != null && TmpIT != DependencyProperty.UnsetValue)
            {
              if (ParentSelector != null)
                ParentSelector.UnselectAllIncludingHiddenItems(TmpIT);
              
              // Cleared before setting IsSelected so the tree view's selection handler reacts to
              // this change.
              ContentBrowser_Treeview._TreeviewUpdating = false;  // reset for further items
              TmpIT.IsSelected = true;
              TmpIT.OnPropertyChanged("IsSelected");
  
              // In the content browser this falls through to base. Clearing _IsSelected makes
              // mouse up leave the selection alone, so the item can be dragged.
              if (ParentSelector.IsContentBrowserRelated()) _IsSelected = false;  // in content browser, we want to override the intent to unselect this item to make it draggable with one hand
              else
              {
                e.Handled = true;
                if (ParentSelector != null)
                  ParentSelector.ReleaseMouseCapture();
                return;
              }
            }
  
            ContentBrowser_Treeview._TreeviewUpdating = false;
            base.OnMouseLeftButtonDown(e);
            if (ParentSelector != null)
              ParentSelector.ReleaseMouseCapture();
            return;
          }
        }
  
        // within code branches above, we somehow should have gone though, this last branch should not even be reached in those cases
        // for example selecting all items with shift: if user is selecting from at least one already selected item, we need to NOT unselect that item anymore, or expensive fall-back only negates this selection effort in the next for loop
        // also do not destroy selection on left click if only one item is selected
        if (IsSelected)
        {
          ContentBrowser_Treeview._TreeviewUpdating = false;
          // Pressing on an already selected item keeps the whole multi-selection so it can be
          // dragged. On release, Ctrl unselects this item, and no modifier collapses the selection
          // to this item.
          _IsSelected = true;
          e.Handled = true;
          if (ParentSelector != null)
            ParentSelector.ReleaseMouseCapture();
          return;
        }
  
        // With Ctrl held, the existing selection is kept and base toggles this item.
        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))  // if ctrl is pressed down, disallow unselecting existing items anyway
        {
          dynamic TmpIT = ParentSelector.ItemContainerGenerator.ItemFromContainer(this);
          if (ParentSelector != null)
            ParentSelector.UnselectAllIncludingHiddenItems(TmpIT);
          
          // "open" tree to show the current node if it was somehow made invisible with a search string
          // raise onpropertychange event because selected item will not always be visible - going from one 'disabled' to the next will not raise the event anyway
          if (ParentSelector.Name == "_Treeview" || ParentSelector.Name == "_Preview")
            if (TmpIT != null && TmpIT != DependencyProperty.UnsetValue)
            {
              ContentBrowser_Treeview._TreeviewUpdating = false;  // reset for further items
              TmpIT.IsSelected = true;
              TmpIT.OnPropertyChanged("IsSelected");
            }
        }
  
        // With false, OnMouseLeftButtonUp skips its own handling and defers to base.
        _IsSelected = false;  // for left mouse click up handler above
  
        ContentBrowser_Treeview._TreeviewUpdating = false;
        base.OnMouseLeftButtonDown(e);
        if (ParentSelector != null)
          ParentSelector.ReleaseMouseCapture();
      }
  
  
  
      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
        // This only acts when the press marked the item as selected and it is still selected at
        // release.
        if (_IsSelected && IsSelected)
        {
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
            // A Ctrl click on a selected item unselects it on release rather than on press, so a
            // drag can still start.
            IsSelected  = false;
            e.Handled   = true;
            return;
          }
  
          else if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) 
                && !Keyboard.IsKeyDown(Key.LeftAlt)   && !Keyboard.IsKeyDown(Key.RightAlt))
          {
            if (ParentSelector != null) 
            {
              var TmpCurItem = ParentSelector.ItemContainerGenerator.ItemFromContainer(this) as ContentBrowserItem;
              ParentSelector.UnselectAllIncludingHiddenItems(TmpCurItem);
            }
  
            IsSelected = true;  // works only after deselect of all items above, else unselects all items
  
            e.Handled = true;
            return;
          }
        }
        
        base.OnMouseLeftButtonUp(e);
      }
  
  
  
      protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
      {
        if (IsSelected)
        {
          // A right click on a selected item keeps the current multi-selection untouched.
          _IsSelected       = true;
          e.Handled         = true;
          ParentSelector.ReleaseMouseCapture();
          return;
        }
  
        // A plain right click on an unselected item first unselects all others, then base selects
        // it.
        if (!Keyboard.IsKeyDown(Key.LeftShift)   && !Keyboard.IsKeyDown(Key.RightShift)
         && !Keyboard.IsKeyDown(Key.LeftCtrl)    && !Keyboard.IsKeyDown(Key.RightCtrl)) 
        {
          if (ParentSelector != null) 
          {
            var TmpCurItem = ParentSelector.ItemContainerGenerator.ItemFromContainer(this) as ContentBrowserItem;  // same as in OnMouseLeftButtonUp
            ParentSelector.UnselectAllIncludingHiddenItems(TmpCurItem);
          }
        }
  
        _IsSelected = false;
        ParentSelector.ReleaseMouseCapture();
        base.OnMouseRightButtonDown(e);
      }
  
  
  
      protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
      {
        base.OnMouseRightButtonUp(e);
      }
      
  
  
    }
  }
