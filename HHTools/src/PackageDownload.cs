using System;

namespace HHTools
{
    /// <summary>
    /// A downloadable package as the package comparer orders it: its version and the time of its
    /// last update (a sortable integer).
    /// </summary>
    public class PopcornPackageDL
    {
        public Version Version { get; set; }
        public long LastUpdateTimeInt { get; set; }
    }
}
