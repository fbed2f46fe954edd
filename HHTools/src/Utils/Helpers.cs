using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Utils
{
    /// <summary>
    /// A module of the editor that is started once and shut down at exit.
    /// </summary>
    public interface IModule
    {
        bool Startup();
        void Shutdown();
    }

    /// <summary>
    /// An ObservableCollection that can sort itself in place; the sort is stable, so sorting by
    /// one key and then by another keeps the first order inside equal keys.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public SortableObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            List<T> sorted = direction == ListSortDirection.Ascending
                ? this.OrderBy(keySelector).ToList()
                : this.OrderByDescending(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = IndexOf(sorted[i]);
                if (oldIndex != i)
                    Move(oldIndex, i);
            }
        }
    }

    /// <summary>
    /// Measures the time between Start and Stop.
    /// </summary>
    public class PerfTimer
    {
        private readonly Stopwatch m_Watch = new Stopwatch();

        public void Start()
        {
            m_Watch.Restart();
        }

        public void Stop()
        {
            m_Watch.Stop();
        }

        /// <summary>
        /// The measured time, in seconds.
        /// </summary>
        public double GetDuration()
        {
            return m_Watch.Elapsed.TotalSeconds;
        }
    }

    /// <summary>
    /// Calls a method given apart from its target and arguments; a native entry point is called
    /// through a delegate of the given type made for it.
    /// </summary>
    public static class DirectInvoker
    {
        public static object InvokeDirect(MethodInfo method, object target, object[] args)
        {
            return method.Invoke(target, args);
        }

        public static object InvokeAndCreateClassTypeIFN(string name, IntPtr addr, MethodInfo method, Type delegateType, object target, object[] args)
        {
            if (addr != IntPtr.Zero)
                return Marshal.GetDelegateForFunctionPointer(addr, delegateType).DynamicInvoke(args);
            return method.Invoke(target, args);
        }
    }

    public static class TreeviewHelper
    {
        /// <summary>
        /// The container of type T under the point, searched upward from the element hit.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null)
                return null;
            if (element is T)
                return (T)element;
            return TryFindParent<T>(element);
        }

        /// <summary>
        /// The container 'index' rows after the one under the point, in the same items control;
        /// null past the last row.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point, int index) where T : DependencyObject
        {
            T found = TryFindFromPoint<T>(reference, point);
            if (found == null || index == 0)
                return found;
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(found);
            if (owner == null)
                return null;
            int row = owner.ItemContainerGenerator.IndexFromContainer(found) + index;
            return owner.ItemContainerGenerator.ContainerFromIndex(row) as T;
        }

        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParent(child);
            while (parent != null && !(parent is T))
                parent = GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// The 'index'-th parent of type T above child (0 is the nearest).
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child, int index) where T : DependencyObject
        {
            T found = TryFindParent<T>(child);
            for (int i = 0; i < index && found != null; i++)
                found = TryFindParent<T>(found);
            return found;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
                return null;
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            FrameworkContentElement content = child as FrameworkContentElement;
            return content != null ? content.Parent : LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The list item that holds item in the list.
        /// </summary>
        public static ListBoxItem GetTreeViewItem(ItemsControl container, object item)
        {
            return container == null ? null : container.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
        }
    }

    /// <summary>
    /// An image that shows an icon of the application's resources, chosen by key with HHImage.Key.
    /// </summary>
    public class HHIcon : Image
    {
        public HHIcon()
        {
            Width = 16;
            Height = 16;
        }
    }

    public static class HHImage
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(string), typeof(HHImage), new PropertyMetadata(null, OnKeyChanged));

        public static void SetKey(DependencyObject element, string value)
        {
            element.SetValue(KeyProperty, value);
        }

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = d as Image;
            if (image != null)
                image.Source = e.NewValue == null ? null : image.TryFindResource(e.NewValue) as ImageSource;
        }
    }
}
