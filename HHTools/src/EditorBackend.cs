/*
 * Keeps a static table of delegates through which the editor reaches a native back end for
 * building assets, walking packs, files and the registry, mapping paths, loading and masking
 * images, atlases, reports and the update, render and shutdown loop. A host assigns the
 * properties, and callers invoke them directly. No property has a default, so calling one that was
 * never assigned throws NullReferenceException. IsValid lets the host confirm that the required
 * subset has been filled in before use. UpgradeDesc is the element type of the list returned by
 * GetNativeUpgradeList.
 */
using System;
using System.Collections.Generic;
using HHTools.Editors;
using HHTools.File;
using HHTools.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HHTools
{
    /// <summary>
    /// Pairs a Version with its description text, and is returned in a list by
    /// GetNativeUpgradeList.
    /// </summary>
    public class UpgradeDesc
    {
        public Version                  m_Version;
        public string                   m_Description;
    }
    // MicroSoft Windows Backend Implementation, that can be overridden on other platform inside the core.
    public class EditorBackend
    {
        /// <summary>
        /// IsValid does not check this logger, so it may still be null after validation passes.
        /// </summary>
        public static System.Action<string>                         CLogInfo { get; set; }

        public static System.Func<string>                           GetCurrentPack { get; set; }
        public static System.Func<string, bool>                     SetCurrentPack { get; set; }

        // Compile Resources
        public static System.Func<string, bool>                     BuildMesh { get; set; }
        public static System.Func<List<string>, bool>               BuildMeshes { get; set; }
        public static System.Func<List<string>, string, int, int, bool> BuildVirtualTexture { get; set; }
        public static System.Func<List<string>, List<string>, List<string>, List<string>, List<string>, bool> BuildMultiAsset { get; set; }
        public static System.Func<List<string>, string, Window, int, List<string>, List<bool>, bool> ImportSimCache { get; set; }

        // File system
        public static System.Func<List<PackFilter>, bool>           PopulatePacks { get; set; }
        /// <summary>
        /// This hook returns nothing, so any files it produces can only come back through the list
        /// passed in.
        /// </summary>
        public static System.Action<string, List<FileItem>>         PopulateFiles { get; set; }
        public static System.Func<bool, List<RegistryEntry>>        PopulateRegistry { get; set; }
        public static System.Func<string, string, bool, bool>       IsPathIgnored { get; set; }

        public static System.Func<string, string>                   VirtualizeAbsolutePath { get; set; }
        public static System.Func<string, string>                   VirtualToPhysical { get; set; }
        /// <summary>
        /// Unlike VirtualToPhysical beside it, neither PhysicalToVirtual nor
        /// GetOwnerPackFromFullPath is required by IsValid.
        /// </summary>
        public static System.Func<string, string>                   PhysicalToVirtual { get; set; }
        public static System.Func<string, string>                   GetOwnerPackFromFullPath { get; set; }
        public static System.Func<string, string>                   PurifyPath { get; set; }


        // Startup
        public static System.Func<bool>                             StartupCore { get; set; }
        public static System.Func<string, string, bool, bool>       Startup { get; set; }
        public static System.Action                                 EndStartup { get; set; }
        public static System.Func<List<UpgradeDesc>>                GetNativeUpgradeList { get; set; }
        public static System.Func<string, string, System.Version, string> RunNativeUpgrade { get; set; }

        // Else 
        public static System.Func<string, bool, BitmapSource>       GetImageFromPath { get; set; }
        public static System.Func<string, bool, BitmapSource>       GetNativeImageFromPath { get; set; }
        /// <summary>
        /// Neither this cached loader nor GetImageResult is checked by IsValid.
        /// </summary>
        public static System.Func<ImageLoadQueryDesc, bool>         LoadAndCacheNativeImageFromPath { get; set; }

        public static System.Func<string, BitmapSource>             GetImageResult { get; set; }
        
        /// <summary>
        /// IsValid does not require UnloadOpenedFiles, even though it requires the hooks on either
        /// side of it.
        /// </summary>
        public static System.Func<bool>                             UnloadOpenedFiles { get; set; }
        public static System.Func<BitmapSource, bool, bool, bool, bool, BitmapSource> MaskImage { get; set; }
        public static System.Func<HHBaseObject, int, int, float, float, 
                                    float, float, int, BitmapSource> GetImageFromTurbulenceSampler { get; set; }

        /// <summary>
        /// IsValid does not require GetMeshSubNames, GetDependencies, BakeAsset or the four Notify
        /// hooks.
        /// </summary>
        public static System.Func<string, List<string>>             GetMeshSubNames { get; set; }
        public static System.Func<string, Dictionary<string, CDependencyEntryDesc>, 
                                    string, bool>                   GetDependencies { get; set; }
        public static System.Func<string, List<PlatformSettings>, bool, bool, List<string>, bool> BakeAsset { get; set; }

        public static System.Action<string>                         NotifyResourceCreate { get; set; }
        public static System.Action<string>                         NotifyResourceChange { get; set; }
        public static System.Action<string, string>                 NotifyResourceRename { get; set; }
        public static System.Action<string>                         NotifyResourceDelete { get; set; }

        public static System.Func<HHBaseObject, string, string, bool> BuilAndWriteAtlas { get; set; }
        public static System.Func<HHBaseObject, List<AtlasSubRect>> FillAtlasSubRect { get; set; }
        public static System.Action<List<VirtualBlock>>             AutoLayout { get; set; }

        /// <summary>
        /// None of the report hooks or hardware feature hooks is required by IsValid.
        /// </summary>
        public static System.Func<string, ParticleEffectBuildReport> ProcessParticleEffectBuildReport { get; set; }
        public static System.Func<string, ImageReport>              ProcessImageReport { get; set; }
        public static System.Func<string, VectorFieldReport>        ProcessVectorFieldReport { get; set; }

        public static System.Func<HardwareFeatures>                 GetHardwareFeatures { get; set; }
        public static System.Action<HardwareFeatures>               SetHardwareFeatures { get; set; }

        /// <summary>
        /// The per-frame Update and Render hooks and Shutdown are required by IsValid.
        /// </summary>
        public static System.Action Update { get; set; }
        public static System.Action Render { get; set; }
        public static System.Action Shutdown { get; set; }
        
        /// <summary>
        /// Returns true only when each of the 29 delegates listed is non-null. It checks only that
        /// a hook is present, not what it does. Properties left out of the list, such as logging,
        /// reverse path mapping, cached image loading, resource notifications, baking, reports and
        /// hardware features, can stay null and still pass.
        /// </summary>
        public static bool IsValid()
        {
            return (GetCurrentPack != null && 
                SetCurrentPack != null && 
                BuildMesh != null && 
                BuildMeshes != null && 
                BuildVirtualTexture != null && 
                BuildMultiAsset != null && 
                ImportSimCache != null && 
                PopulatePacks != null && 
                PopulateFiles != null && 
                PopulateRegistry != null && 
                IsPathIgnored != null && 
                VirtualizeAbsolutePath != null && 
                VirtualToPhysical != null &&
                PurifyPath != null &&
                StartupCore != null && 
                Startup != null && 
                EndStartup != null &&
                GetNativeUpgradeList != null &&
                RunNativeUpgrade != null &&
                GetImageFromPath != null &&
                GetNativeImageFromPath != null &&
                MaskImage != null &&
                GetImageFromTurbulenceSampler != null &&
                BuilAndWriteAtlas != null &&
                FillAtlasSubRect != null &&
                AutoLayout != null && 
                Update != null &&
                Render != null &&
                Shutdown != null
                );
        }
    }
}
