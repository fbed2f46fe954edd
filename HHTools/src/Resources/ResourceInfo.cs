/*
 * Wraps per-asset column values so they can be shown and sorted. The base type holds an arbitrary
 * Value, renders it through the overridable GetStringValue, and orders instances through
 * CompareTo, which forwards to the virtual OnCompareTo. Each subclass binds to a
 * ContentBrowserItem and computes a file size, a last-write date or an integer count, overriding
 * both the text and the ordering so columns sort by the underlying quantity rather than by text.
 * File size and date are read from disk on every access and are not cached.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace HHTools.Resources
{
    /// <summary>
    /// Pairs a category name with a sort direction; it holds only data and has no behaviour.
    /// </summary>
    public class ResourceInfoCategorySortDesc
    {
        public string CategoryName;
        public bool Ascending;
    }

    public class ResourceInfo: DependencyObject, INotifyPropertyChanged, System.IComparable
    {
        #region INotify Interface

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing happens; the property setters here
            // never call this, so callers must raise it themselves.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public ResourceInfo()
        {
            IsVisible = true;
        }

        public ResourceInfo(object value)
        {
            IsVisible = true;
            Value = value;
        }

        #region public Members

        [Bindable(true)]
        public bool IsVisible
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

        public string StringValue
        {
            get
            {
                return GetStringValue();
            }
        }

        /// <summary>
        /// Reads Value directly, so Value must be set before StringValue is used; the subclasses
        /// override this and ignore Value.
        /// </summary>
        protected virtual string GetStringValue()
        {
            return Value.ToString();
        }

        public virtual int OnCompareTo(ResourceInfo other)
        {
            return string.Compare(StringValue, other.StringValue);
        }

        /// <summary>
        /// An argument that is not a ResourceInfo reaches OnCompareTo as null.
        /// </summary>
        public int CompareTo(object other)
        {
            return OnCompareTo(other as ResourceInfo);
        }

        #endregion

    }

    /// <summary>
    /// ResourceInfo wrapper subclass specific to the file size 
    /// </summary>
    public class ResourceInfo_FileSize: ResourceInfo
    {
        ContentBrowserItem Asset
        {
            get;
            set;
        }

        long FileSize
        {
            get
            {
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(Asset.AbsolutePath);
                    // Integer division truncates, so a 1,500-byte file reports 1 Kb and anything
                    // under 1,024 bytes reports 0.
                    return fi.Length / 1024;
                }
                catch (Exception)
                {
                    // Any failure while reading the file, such as a missing path, yields 0, which
                    // looks the same as a small file.
                    return 0;
                }
            }
        }

        public ResourceInfo_FileSize(ContentBrowserItem it)
        {
            Asset = it;
            // Hidden by default, unlike the base constructors, which set IsVisible to true.
            IsVisible = false;
        }


        protected override string GetStringValue()
        {
            return FileSize.ToString() + " Kb";
        }


        public override int OnCompareTo(ResourceInfo other)
        {
            return this.FileSize.CompareTo((other as ResourceInfo_FileSize).FileSize);
        }

    }

    /// <summary>
    /// ResourceInfo wrapper subclass dedicated to holding dates specific to a given resource info col
    /// </summary>
    public class ResourceInfo_FileDate : ResourceInfo
    {
        ContentBrowserItem Asset
        {
            get;
            set;
        }

        DateTime FileDate
        {
            get
            {
                return System.IO.File.GetLastWriteTime(Asset.AbsolutePath);
            }
        }

        public ResourceInfo_FileDate(ContentBrowserItem it)
        {
            Asset = it;
            IsVisible = false;
        }

        public string TooltipString
        {
            get
            {
                var dt = FileDate;
                return dt.ToLongDateString() + ", " + FileDate.ToShortTimeString();
            }
        }

        protected override string GetStringValue()
        {
            var dt = FileDate;

            // Parts are not zero-padded, so month 3 renders as "3" and month 11 as "11";
            // OnCompareTo therefore orders by FileDate, because as text "11" would sort before
            // "3".
            return dt.Year + "/" + dt.Month + "/" + dt.Day;
        }


        public override int OnCompareTo(ResourceInfo other)
        {
            return this.FileDate.CompareTo((other as ResourceInfo_FileDate).FileDate);
        }


    }


    /// <summary>
    /// ResourceInfo Variant specifically dedicated to integer values
    /// </summary>
    public class ResourceInfo_Int : ResourceInfo
    {
        ContentBrowserItem Asset
        {
            get;
            set;
        }

        public int NumericValue;

        public ResourceInfo_Int(ContentBrowserItem it)
        {
            Asset = it;
            IsVisible = false;
            // Stays 0 until a caller assigns the count.
            NumericValue = 0;
        }


        protected override string GetStringValue()
        {
            return NumericValue.ToString();
        }


        public override int OnCompareTo(ResourceInfo other)
        {
            // Items of another type hold no count in this column ("N/A"): compared as text.
            if (!(other is ResourceInfo_Int))
                return base.OnCompareTo(other);
            return this.NumericValue.CompareTo((other as ResourceInfo_Int).NumericValue);
        }

    }

}
