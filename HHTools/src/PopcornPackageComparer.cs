using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using HHTools;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace HHTools
{
    /// <summary>
    /// Specialized comparer for PopcornPackageDL, when you want to order the collection
    /// from version > version and date > date
    /// </summary>
    public class PopcornPackageComparer : IComparer<PopcornPackageDL>
    {
        /// <summary>
        /// Sorts newest first: the higher Version comes before the lower, and on equal versions the
        /// later LastUpdateTimeInt comes first.
        /// </summary>
        public int Compare(PopcornPackageDL lhs, PopcornPackageDL rhs)
        {
            // if both version are differents	
            if (lhs.Version < rhs.Version)
            {
                return +1;
            }
            if (lhs.Version > rhs.Version)
            {
                return -1;
            }

            // if both last update are differents
            if (lhs.LastUpdateTimeInt < rhs.LastUpdateTimeInt)
            {
                return +1;
            }
            if (lhs.LastUpdateTimeInt > rhs.LastUpdateTimeInt)
            {
                return -1;
            }

            // Same version and same update time compare equal, so the sort decides their relative
            // order.
            return 0;
        }
    }
}
