/*
 * Tracks the analysis state of one content-browser item as a resource info. It reads "None" at
 * first, "Sync" once StartProcess runs, and then whatever UpdateStatus derives from error, warning
 * and info counts. UpdateStatus also sets a tooltip, a sort key and a highlight brush on the item.
 * Each change raises property notifications so that bindings refresh.
 */
namespace HHTools.Resources
{
    public class ResourceInfo_BuildStatus : ResourceInfo
    {
        private ContentBrowserItem AssociatedItem;
        /// <summary>
        /// Sort rank. It is -1 until UpdateStatus runs, then 0 for Error, 1 for Warning, 2 for Info
        /// and 3 for Success.
        /// </summary>
        private int StatusKey;

        public ResourceInfo_BuildStatus(ContentBrowserItem it)
        {
            this.AssociatedItem = it;
            this.StatusKey = -1;
            this.ToolTipText = "Click on the 'Analyze resources' button.";
        }

        protected override string GetStringValue() { return BuildStatus; }
        private string BuildStatus = "None";
        private string ToolTipText;
        public string TooltipString { get { return ToolTipText; } }

        /// <summary>
        /// Compares by StatusKey alone. Unanalyzed items (-1) rank below errors, and errors rank
        /// below warnings, infos and successes. The other info must be a ResourceInfo_BuildStatus,
        /// because the as-cast yields null for any other type.
        /// </summary>
        public override int OnCompareTo(ResourceInfo other)
        {
            int otherKey = (other as ResourceInfo_BuildStatus).StatusKey;
            if (StatusKey == otherKey)
                return 0;
            else if (StatusKey > otherKey)
                return 1;
            return -1;
        }

        /// <summary>
        /// Marks the item as syncing. Raising StringValue makes bound views reread the status word.
        /// </summary>
        public void StartProcess()
        {
            BuildStatus  = "Sync";
            ToolTipText = "Syncing !";
            OnPropertyChanged("StringValue");
        }

        public void UpdateStatus(int errorCount, int warningCount, int infoCount, string errorString, string warningString, string infoString)
        {
            // The tooltip is rebuilt from scratch on every call. For example, errorCount 1 and
            // warningCount 2 give "1 Error, 2 Warnings.". A detail section follows only for a
            // count that is non-zero and whose string is not null.
            ToolTipText = "";
            if (errorCount == 0 && warningCount == 0)
            {
                ToolTipText += "Everything is fine !";
            }
            else
            {
                // Errors & Warnings
                ToolTipText += errorCount.ToString() + " Error" + ((errorCount == 1) ? "" : "s") + ", ";
                ToolTipText += warningCount.ToString() + " Warning" + ((warningCount == 1) ? "" : "s") + ".\n";
                if (errorCount != 0 && errorString != null)
                    ToolTipText += "\nErrors:\n" + errorString;
                if (warningCount != 0 && warningString != null)
                    ToolTipText += "\nWarnings:\n" + warningString;
            }
            // Infos
            if (infoCount != 0)
                ToolTipText += "\nInfos:\n" + infoString;

            // Set status
            if (errorCount != 0)
            {
                // Errors take priority, then warnings, then infos, so any error decides the status
                // whatever the other counts are. Each branch also replaces the item's status brush
                // and notifies InfoStatusColor.
                BuildStatus = "Error";
                StatusKey = 0;
                AssociatedItem.InfoStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 120, 0, 0));
                AssociatedItem.OnPropertyChanged("InfoStatusColor");
            }
            else if (warningCount != 0)
            {
                BuildStatus = "Warning";
                StatusKey = 1;
                AssociatedItem.InfoStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 224, 149, 0));
                AssociatedItem.OnPropertyChanged("InfoStatusColor");
            }
            else if (infoCount != 0)
            {
                BuildStatus = "Info";
                StatusKey = 2;
                AssociatedItem.InfoStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 100, 100, 100));
                AssociatedItem.OnPropertyChanged("InfoStatusColor");
            }
            else
            {
                BuildStatus = "Success";
                StatusKey = 3;
                // Alpha 0 makes the brush fully transparent, so a successful item shows no status
                // colour.
                AssociatedItem.InfoStatusColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                AssociatedItem.OnPropertyChanged("InfoStatusColor");
            }
            OnPropertyChanged("StringValue");
        }
    }
}
