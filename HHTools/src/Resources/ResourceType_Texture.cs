/*
 * Declares four resource types (texture atlas, font, vector field and texture) and the report
 * classes the backend fills for images and vector fields. Vector fields and textures share one
 * asynchronous pattern. StartProcessResourcesInfos marks the item as syncing and queues
 * _ProcessResource on the thread pool. The worker asks EditorBackend for a report and posts it to
 * the UI thread, where NotifyEndResult sets the status and a Dimensions text. A null report counts
 * as one error and leaves Dimensions as "?".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Resources
{
    /// <summary>
    /// Image facts read by ResourceType_Texture.NotifyEndResult. Compression is a code that method
    /// turns into a format label, and an unlisted code adds no label.
    /// </summary>
    public class ImageReport
    {
        public int DimensionX;
        public int DimensionY;
        public int DimensionZ;
        public int Compression;
        public bool GammaCorrected;
        public bool Cubemap;
    }

    /// <summary>
    /// Vector-field facts. A Format of 1, 2 or 3 maps to the label Fp32, Fp16 or U8SN, and any
    /// other value adds no label.
    /// </summary>
    public class VectorFieldReport
    {
        public int DimensionX;
        public int DimensionY;
        public int DimensionZ;
        public int Format;
    }

    /// <summary>
    /// Atlas type for .pkat files, highlighted green, with a Dimensions category. It defines no
    /// analysis override of its own.
    /// </summary>
    public class ResourceType_TextureAtlas : AbstractResourceType
    {
        public ResourceType_TextureAtlas(bool init) : base(init)
        {
            ResourceType = EResourceType.TextureAtlas;
            HighLightColor = Colors.Green;
            ResourceInfosCategories.Add("Dimensions");
        }

        public ResourceType_TextureAtlas() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".pkat");

            base.InitializeDefaultSettings();
        }
    }

    /// <summary>
    /// Font type for .ttf, .otf and .pkfm files, highlighted yellow-green, with no extra info
    /// categories.
    /// </summary>
    public class ResourceType_Font : AbstractResourceType
    {
        public ResourceType_Font(bool init) : base(init)
        {
            ResourceType = EResourceType.Font;
            HighLightColor = Colors.YellowGreen;
        }

        public ResourceType_Font() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".ttf");
            SupportedExtensions.Add(".otf");
            SupportedExtensions.Add(".pkfm");

            base.InitializeDefaultSettings();
        }
    }

    public class ResourceType_VectorField : AbstractResourceType
    {
        public ResourceType_VectorField(bool init) : base(init)
        {
            ResourceType = EResourceType.VectorField;
            HighLightColor = Colors.Blue;
            ResourceInfosCategories.Add("Dimensions");
        }

        public ResourceType_VectorField() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".fga");
            SupportedExtensions.Add(".pkvf");

            base.InitializeDefaultSettings();
        }

        /// <summary>
        /// Handles a vector-field result on the UI thread. A report passes error count 0, so with
        /// zero warnings and infos the status becomes Success. A null report gives one error with
        /// the text "Failed loading vector-field".
        /// </summary>
        void NotifyEndResult(ContentBrowserItem it, VectorFieldReport buildReport)
        {
            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            statusInfo.UpdateStatus((buildReport != null ? 0 : 1), 0, 0, (buildReport == null ? "Failed loading vector-field" : ""), null, null);

            var dimInfo = it.ResourceInfosCollection["Dimensions"];
            string dims = "?";
            if (buildReport != null)
            {
                // All three axes are always shown. For example, dimensions 64, 32 and 16 with
                // Format 2 give "64x32x16 Fp16".
                dims = buildReport.DimensionX + "x" + buildReport.DimensionY + "x" + buildReport.DimensionZ;
                switch (buildReport.Format)
                {
                    case 1: dims += " Fp32"; break;
                    case 2: dims += " Fp16"; break;
                    case 3: dims += " U8SN"; break;
                }
            }
            dimInfo.Value = dims;

            it.OnPropertyChanged("ResourceInfosCollection");
            it.IsSyncing = false;
            it.OnPropertyChanged("IsSyncing");
        }

        void _ProcessResource(object stateInfo)
        {
            ContentBrowserItem it = stateInfo as ContentBrowserItem;
            // Only the backend call happens on this worker thread. The report reaches
            // NotifyEndResult through the UI dispatcher.
            var buildReport = EditorBackend.ProcessVectorFieldReport(it.VirtualPath);
            DispatcherHelper.UIThread.BeginInvoke(new Action<ContentBrowserItem, VectorFieldReport>(NotifyEndResult), it, buildReport);
        }

        public override void StartProcessResourcesInfos(ContentBrowserItem it)
        {
            it.IsSyncing = true;
            it.OnPropertyChanged("IsSyncing");
            it.OnPropertyChanged("SyncIcon");

            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            // Status reads Sync from here until NotifyEndResult runs.
            statusInfo.StartProcess();

            System.Threading.ThreadPool.QueueUserWorkItem(_ProcessResource, it);
        }

        public override ResourceInfo GetResourceInfo(ContentBrowserItem it, string key)
        {
            // Dimensions starts as a plain info holding "?" until analysis writes the real text.
            // Other keys fall through to the base type.
            if (key == "Dimensions") return new ResourceInfo("?");
            return base.GetResourceInfo(it, key);
        }
    }

    /// <summary>
    /// Texture type for common image files plus .dds, .pkm and .pvr, highlighted dark green. Its
    /// Dimensions category is filled by analysis.
    /// </summary>
    public class ResourceType_Texture : AbstractResourceType
    {
        public ResourceType_Texture(bool init) : base(init)
        {
            ResourceType = EResourceType.Texture;
            HighLightColor = Colors.DarkGreen;
            ResourceInfosCategories.Add("Dimensions");
        }

        public ResourceType_Texture() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".dds");
            SupportedExtensions.Add(".png");
            SupportedExtensions.Add(".jpg");
            SupportedExtensions.Add(".jpeg");
            SupportedExtensions.Add(".tga");
            SupportedExtensions.Add(".exr");
            SupportedExtensions.Add(".hdr");
            SupportedExtensions.Add(".tif");
            SupportedExtensions.Add(".tiff");
            SupportedExtensions.Add(".pkm");
            SupportedExtensions.Add(".pvr");

            base.InitializeDefaultSettings();
        }

        void NotifyEndResult(ContentBrowserItem it, ImageReport buildReport)
        {
            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            // A report yields Success, and a null report yields one error with the text "Failed
            // loading image". When a report exists the empty error string is ignored, because
            // errorCount is 0.
            statusInfo.UpdateStatus((buildReport != null ? 0 : 1), 0, 0, (buildReport == null ? "Failed loading image" : ""), null, null);

            var dimInfo = it.ResourceInfosCollection["Dimensions"];
            string dims = "?";
            if (buildReport != null)
            {
                dims = buildReport.DimensionX + "x" + buildReport.DimensionY;
                // Depth is shown only when it is above 1, so flat images show two axes.
                if (buildReport.DimensionZ > 1)
                    dims += "x" + buildReport.DimensionZ;
                // For example, 512 by 256 with depth 1, Compression 103, GammaCorrected true and
                // Cubemap false gives "512x256 DXT5 sRGB". An unlisted code adds no format label,
                // but the sRGB and CUBE suffixes still apply.
                switch (buildReport.Compression)
                {
                    case 1:   dims += " L8"; break;
                    case 2:   dims += " LA8"; break;
                    case 3:   dims += " BGR8"; break;
                    case 4:   dims += " BGRA8"; break;
                    case 5:   dims += " BGRA4"; break;
                    case 101: dims += " DXT1"; break;
                    case 102: dims += " DXT3"; break;
                    case 103: dims += " DXT5"; break;
                    case 104: dims += " BC4"; break;
                    case 105: dims += " BC5"; break;
                    case 106: dims += " BC6"; break;
                    case 107: dims += " BC7"; break;
                    case 200: dims += " ETC1"; break;
                    case 300: dims += " PVRTC1-4"; break;
                    case 301: dims += " PVRTC1-2"; break;
                    case 302: dims += " PVRTC1-4A"; break;
                    case 303: dims += " PVRTC1-2A"; break;
                    case 1001: dims += " L32F"; break;
                    case 1002: dims += " LA32F"; break;
                    case 1003: dims += " RGBA32F"; break;
                    case 1101: dims += " L16F"; break;
                    case 1102: dims += " LA16F"; break;
                    case 1103: dims += " RGBA16F"; break;
                }
                dims += (buildReport.GammaCorrected ? " sRGB" : "");
                dims += (buildReport.Cubemap ? " CUBE" : "");
            }
            dimInfo.Value = dims;

            it.OnPropertyChanged("ResourceInfosCollection");
            it.IsSyncing = false;
            it.OnPropertyChanged("IsSyncing");
        }

        void _ProcessResource(object stateInfo)
        {
            ContentBrowserItem it = stateInfo as ContentBrowserItem;
            // Runs on a thread-pool thread. The report is handed to NotifyEndResult on the UI
            // thread.
            var buildReport = EditorBackend.ProcessImageReport(it.VirtualPath);
            DispatcherHelper.UIThread.BeginInvoke(new Action<ContentBrowserItem, ImageReport>(NotifyEndResult), it, buildReport);
        }

        public override void StartProcessResourcesInfos(ContentBrowserItem it)
        {
            it.IsSyncing = true;
            it.OnPropertyChanged("IsSyncing");
            it.OnPropertyChanged("SyncIcon");

            var statusInfo = it.ResourceInfosCollection["Status"] as ResourceInfo_BuildStatus;
            // Shows Sync before the work is queued, so the status reads Sync until the result
            // arrives.
            statusInfo.StartProcess();

            System.Threading.ThreadPool.QueueUserWorkItem(_ProcessResource, it);
        }

        public override ResourceInfo GetResourceInfo(ContentBrowserItem it, string key)
        {
            if (key == "Dimensions") return new ResourceInfo("?");
            return base.GetResourceInfo(it, key);
        }
    }
}
