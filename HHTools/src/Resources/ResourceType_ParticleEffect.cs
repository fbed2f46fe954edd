/*
 * Declares the particle-effect resource type for .pkfx files and analyzes such effects
 * asynchronously. StartProcessResourcesInfos flags the item as syncing and queues _ProcessResource
 * on the thread pool. That worker asks EditorBackend for a build report and posts it to the UI
 * thread. There, NotifyEndResult writes the status and counts into the item's infos and clears
 * IsSyncing. The item's ResourceInfosCollection is the state that all three steps share.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Resources
{
    public class ResourceType_ParticleEffect : AbstractResourceType
    {
        public ResourceType_ParticleEffect(bool init) : base(init)
        {
            ResourceType = EResourceType.ParticleEffect;
            HighLightColor = Colors.Orange;
            // GetResourceInfo builds an integer info for each of these six names. NotifyEndResult
            // fills only Mediums, RMediums, Nodes and Dependencies.
            ResourceInfosCategories.Add("Overdraw");
            ResourceInfosCategories.Add("Particles");
            ResourceInfosCategories.Add("Mediums");
            ResourceInfosCategories.Add("RMediums");
            ResourceInfosCategories.Add("Nodes");
            ResourceInfosCategories.Add("Dependencies");
        }

        public ResourceType_ParticleEffect() : this(false)
        {}

        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".pkfx");

            base.InitializeDefaultSettings();
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It expects Status to be a
        /// ResourceInfo_BuildStatus and the four count keys to be ResourceInfo_Int, since each
        /// as-cast yields null otherwise.
        /// </summary>
        void NotifyEndResult(ContentBrowserItem it, ParticleEffectBuildReport buildReport)
        {
            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            var mediumsInfo = it.ResourceInfosCollection["Mediums"] as ResourceInfo_Int;
            var rMediumsInfo = it.ResourceInfosCollection["RMediums"] as ResourceInfo_Int;
            var nodesInfo = it.ResourceInfosCollection["Nodes"] as ResourceInfo_Int;
            var dependeciesInfo = it.ResourceInfosCollection["Dependencies"] as ResourceInfo_Int;
            // Starts at 1, so a missing report counts as one error unless RunValidateCommandLine
            // changes the value through its ref parameter.
            int nbErrors = 1;
            if (buildReport != null)
            {
                nbErrors = buildReport.ErrorCount;
                // The report's error count is passed to RunValidateCommandLine by reference, so
                // UpdateStatus receives whatever count that call leaves.
                RunValidateCommandLine(it.AbsolutePath, ref nbErrors);
                statusInfo.UpdateStatus(nbErrors, buildReport.WarningCount, buildReport.InfoCount, buildReport.ErrorString, buildReport.WarningString, buildReport.InfoString);
                mediumsInfo.NumericValue = buildReport.NbMediums;
                rMediumsInfo.NumericValue = buildReport.NbRenderMediums;
                nodesInfo.NumericValue = buildReport.NodeCount;
                dependeciesInfo.NumericValue = buildReport.Dependencies;
            }
            else
            {
                RunValidateCommandLine(it.AbsolutePath, ref nbErrors);
                // With no report, warnings and infos are zero and every count info is reset to 0.
                statusInfo.UpdateStatus(nbErrors, 0, 0, "Failed loading effect", null, null);
                mediumsInfo.NumericValue = 0;
                rMediumsInfo.NumericValue = 0;
                nodesInfo.NumericValue = 0;
                dependeciesInfo.NumericValue = 0;
            }

            it.OnPropertyChanged("ResourceInfosCollection");
            // IsSyncing is cleared and notified last, so the busy state ends only after all infos
            // are written.
            it.IsSyncing = false;
            it.OnPropertyChanged("IsSyncing");
        }

        void _ProcessResource(object stateInfo)
        {
            ContentBrowserItem it = stateInfo as ContentBrowserItem;
            // Runs on a thread-pool thread and touches no item property itself. The item and
            // report go to NotifyEndResult through BeginInvoke on the UI dispatcher.
            var buildReport = EditorBackend.ProcessParticleEffectBuildReport(it.VirtualPath);
            DispatcherHelper.UIThread.BeginInvoke(new Action<ContentBrowserItem, ParticleEffectBuildReport>(NotifyEndResult), it, buildReport);
        }

        public override void StartProcessResourcesInfos(ContentBrowserItem it)
        {
            it.IsSyncing = true;
            it.OnPropertyChanged("IsSyncing");
            it.OnPropertyChanged("SyncIcon");

            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            // Status shows Sync before the work is queued and keeps it until NotifyEndResult
            // replaces it.
            statusInfo.StartProcess();

            System.Threading.ThreadPool.QueueUserWorkItem(_ProcessResource, it);
        }

        public override ResourceInfo GetResourceInfo(ContentBrowserItem it, string key)
        {
            if (key == "Overdraw") return new ResourceInfo_Int(it);
            if (key == "Particles") return new ResourceInfo_Int(it);
            if (key == "Mediums") return new ResourceInfo_Int(it);
            if (key == "RMediums") return new ResourceInfo_Int(it);
            if (key == "Nodes") return new ResourceInfo_Int(it);
            if (key == "Dependencies") return new ResourceInfo_Int(it);

            return base.GetResourceInfo(it, key);
        }
    }
}
