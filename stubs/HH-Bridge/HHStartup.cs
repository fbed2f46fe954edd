// Stand-in for the native engine bridge (HH-Bridge_r, namespace HHBridge): the engine and its
// renderer are not rebuilt. Hook() plugs plain managed versions into EditorBackend: virtual paths
// are relative to the open project's root folder (its one pack), listings come from that folder on
// disk, images are decoded with WPF's decoders and cached; baking, building and native upgrades
// answer through the log that the engine is not present; rendering waits a frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Intrinsics.X86;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HHTools;
using HHTools.Controls;
using HHTools.Editors;
using HHTools.File;
using HHTools.Resources;
using HHTools.Utils;

namespace HHBridge
{
    public static class HHStartup
    {
        static string s_CurrentPack;
        static HardwareFeatures s_Hardware;
        static readonly ConcurrentDictionary<string, BitmapSource> s_Images = new ConcurrentDictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);

        public static void Hook()
        {
            EditorBackend.PurifyPath = p => UTPath.NormalizePath(p);
            EditorBackend.VirtualToPhysical = VirtualToPhysical;
            EditorBackend.PhysicalToVirtual = PhysicalToVirtual;
            EditorBackend.VirtualizeAbsolutePath = p => PhysicalToVirtual(p) ?? UTPath.NormalizePath(p);
            EditorBackend.GetOwnerPackFromFullPath = v => System.IO.File.Exists(VirtualToPhysical(v)) || Directory.Exists(VirtualToPhysical(v)) ? Root : null;
            EditorBackend.GetCurrentPack = () => s_CurrentPack ?? Root;
            EditorBackend.SetCurrentPack = p =>
            {
                if (!Directory.Exists(VirtualToPhysical(p)))
                    return false;
                s_CurrentPack = VirtualToPhysical(p);
                return true;
            };

            EditorBackend.PopulatePacks = packs => { packs.Add(PackFilter.GetRefFromString(Root)); return true; };
            EditorBackend.PopulateRegistry = showPackDependencies => Entries("").Select(e => new RegistryEntry(Directory.Exists(e), PhysicalToVirtual(e), Root, null, null)).ToList();
            EditorBackend.PopulateFiles = (folder, files) => files.AddRange(Entries(folder).Select(e => new FileItem(Root, PhysicalToVirtual(e), Directory.Exists(e))));
            EditorBackend.IsPathIgnored = (pack, v, showPackDependencies) => IsIgnored(v);

            EditorBackend.GetImageFromPath = Image;
            EditorBackend.GetNativeImageFromPath = Image;
            EditorBackend.LoadAndCacheNativeImageFromPath = q => (!q.ForceReload && s_Images.ContainsKey(q.Path)) || Cache(q.Path, Decode(q.IsEditorImage ? Path.Combine(AppSettings.ApplicationDirectory, q.Path) : VirtualToPhysical(q.Path)));
            EditorBackend.GetImageResult = p => { BitmapSource b; return s_Images.TryGetValue(p, out b) ? b : null; };
            EditorBackend.MaskImage = MaskImage;
            EditorBackend.UnloadOpenedFiles = () => { s_Images.Clear(); return true; };
            EditorBackend.NotifyResourceCreate = Forget;
            EditorBackend.NotifyResourceChange = Forget;
            EditorBackend.NotifyResourceDelete = Forget;
            EditorBackend.NotifyResourceRename = (from, to) => { Forget(from); Forget(to); };

            EditorBackend.FillAtlasSubRect = AtlasRects;
            EditorBackend.GetDependencies = Dependencies;
            EditorBackend.ProcessParticleEffectBuildReport = BuildReport;
            EditorBackend.ProcessImageReport = v => { BitmapSource b = Decode(VirtualToPhysical(v)); return b == null ? null : new ImageReport { DimensionX = b.PixelWidth, DimensionY = b.PixelHeight, DimensionZ = 1 }; };
            EditorBackend.GetHardwareFeatures = () => s_Hardware ?? (s_Hardware = new HardwareFeatures { Threads_MaxHWCount = Environment.ProcessorCount, Threads_Count = Environment.ProcessorCount, CPUFeatures_Supported = CpuFlags(), CPUFeatures_Enabled = CpuFlags() });
            EditorBackend.SetHardwareFeatures = h => { h.CPUFeatures_Supported = CpuFlags(); s_Hardware = h; };

            EditorBackend.StartupCore = () => true;
            EditorBackend.Startup = (root, projectPath, developer) => { s_CurrentPack = null; return Directory.Exists(root); };
            EditorBackend.EndStartup = () => Log("The engine is not present: the viewports stay blank and nothing is built or baked.");
            EditorBackend.Update = () => { };
            // A renderer's present waits for the next frame (60 a second): the engine thread renders when idle.
            EditorBackend.Render = () => System.Threading.Thread.Sleep(1000 / 60);
            EditorBackend.Shutdown = () => { s_Images.Clear(); Viewport.DestroyAll(); };
            EditorBackend.GetNativeUpgradeList = () => new List<UpgradeDesc>();

            // What only the engine can do
            EditorBackend.BuildMesh = p => Absent("Build of " + p);
            EditorBackend.BuildMeshes = l => Absent("Build of " + string.Join(", ", l));
            EditorBackend.BuildMultiAsset = (bitmaps, anims, meshes, fonts, particles) => Absent("Build of " + (bitmaps.Count + anims.Count + meshes.Count + fonts.Count + particles.Count) + " assets");
            EditorBackend.ImportSimCache = (files, output, window, count, names, lowPrecision) => Absent("Import of " + output);
            EditorBackend.BakeAsset = (v, platforms, deps, force, failed) => { failed.Add(Path.GetExtension(v)); return Absent("Bake of " + v); };
            EditorBackend.GetMeshSubNames = v => { Absent("Reading the meshes of " + v); return new List<string>(); };
            EditorBackend.GetImageFromTurbulenceSampler = (o, w, h, x, y, z, zoom, field) => { Absent("Sampling " + o.Name); return null; };
            EditorBackend.ProcessVectorFieldReport = v => { Absent("Reading " + v); return null; };
            EditorBackend.RunNativeUpgrade = (path, text, version) => { Absent("Upgrade of " + path + " to " + version); return null; };

            ObjectStore.Hook();
        }

        public static void Log(string message)
        {
            FileLogger.Instance.AddMessageLog(ELogSeverity.Warning, "Engine", message);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => OutputLog.Instance.m_Output.AddMessageLog(ELogSeverity.Warning, "Engine", message)));
        }

        static bool Absent(string what)
        {
            Log(what + ": the engine is not present.");
            return false;
        }

        #region Paths

        static string Root
        {
            get { return UTPath.NormalizePath(Editor.m_ProjectSettings.RootProjectFolder); }
        }

        static string VirtualToPhysical(string v)
        {
            if (v == null)
                return null;
            v = UTPath.NormalizePath(v);
            return Path.IsPathFullyQualified(v) ? v : UTPath.Join(Root, v);
        }

        /// <summary>The path inside the project's root folder, or null when it is outside.</summary>
        static string PhysicalToVirtual(string p)
        {
            p = UTPath.NormalizePath(p);
            string root = Root;
            if (p == null || !p.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                return null;
            return p.Length == root.Length ? "" : p[root.Length] == '/' ? p.Substring(root.Length + 1) : null;
        }

        /// <summary>Under a path the project excludes, and not under one it includes again.</summary>
        static bool IsIgnored(string v)
        {
            var settings = Editor.m_ProjectSettings.GlobalSettings;
            Func<string, bool> under = prefix => !string.IsNullOrEmpty(prefix) && (v + "/").StartsWith(UTPath.NormalizePath(prefix) + "/", StringComparison.OrdinalIgnoreCase);
            return settings.ExcludePathList.Any(under) && !settings.IncludePathList.Any(under);
        }

        /// <summary>Files and folders under the virtual folder, recursively, less the ignored ones.</summary>
        static IEnumerable<string> Entries(string folder)
        {
            string physical = VirtualToPhysical(folder);
            if (!Directory.Exists(physical))
                return Enumerable.Empty<string>();
            return Directory.EnumerateFileSystemEntries(physical, "*", SearchOption.AllDirectories)
                .Select(e => UTPath.NormalizePath(e)).Where(e => !IsIgnored(PhysicalToVirtual(e)));
        }

        #endregion

        #region Images

        static BitmapSource Decode(string physical)
        {
            try
            {
                using (FileStream stream = System.IO.File.OpenRead(physical))
                {
                    BitmapSource b = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                    b.Freeze();
                    return b;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static bool Cache(string path, BitmapSource b)
        {
            if (b != null)
                s_Images[path] = b;
            return b != null;
        }

        static BitmapSource Image(string v, bool useCache)
        {
            BitmapSource b = null;
            if (v == null || (useCache && s_Images.TryGetValue(v, out b)))
                return b;
            b = Decode(VirtualToPhysical(v));
            Cache(v, b);
            return b;
        }

        static void Forget(string path)
        {
            string physical = VirtualToPhysical(path);
            foreach (string key in s_Images.Keys.Where(k => string.Equals(VirtualToPhysical(k), physical, StringComparison.OrdinalIgnoreCase)))
            {
                BitmapSource b;
                s_Images.TryRemove(key, out b);
            }
        }

        /// <summary>The image with the hidden colour channels set to 0, and opaque when alpha is hidden.</summary>
        static BitmapSource MaskImage(BitmapSource source, bool r, bool g, bool b, bool a)
        {
            if (source == null)
                return null;
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                if (!b) pixels[i] = 0;
                if (!g) pixels[i + 1] = 0;
                if (!r) pixels[i + 2] = 0;
                if (!a) pixels[i + 3] = 255;
            }
            BitmapSource masked = BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
            masked.Freeze();
            return masked;
        }

        #endregion

        #region Resources

        /// <summary>
        /// The rectangles of the atlas file the object's AtlasDefinition names: one "x0, y0, x1, y1"
        /// line each, as fractions of the texture.
        /// </summary>
        static List<AtlasSubRect> AtlasRects(HHBaseObject o)
        {
            string physical = VirtualToPhysical(o.ContainsField("AtlasDefinition") ? (string)o["AtlasDefinition"]["Value"] : null);
            if (physical == null || !System.IO.File.Exists(physical))
                return null;
            List<AtlasSubRect> rects = new List<AtlasSubRect>();
            foreach (string line in System.IO.File.ReadAllLines(physical).Where(l => l.Trim().Length > 0))
            {
                double[] c = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                rects.Add(new AtlasSubRect { ID = (uint)rects.Count, Rect = new Rect(new Point(c[0], c[1]), new Point(c[2], c[3])) });
            }
            return rects;
        }

        /// <summary>The files of the project that the resource names in its text, and theirs in turn.</summary>
        static bool Dependencies(string v, Dictionary<string, CDependencyEntryDesc> found, string cacheFolder)
        {
            string physical = VirtualToPhysical(v);
            if (physical == null || !System.IO.File.Exists(physical) || found.ContainsKey(v.ToLower()))
                return false;
            found[v.ToLower()] = new CDependencyEntryDesc(v, physical);
            foreach (string named in Named(physical))
                Dependencies(named, found, cacheFolder);
            return true;
        }

        /// <summary>The quoted virtual paths in an object file's text that name files of the project.</summary>
        static IEnumerable<string> Named(string physical)
        {
            ObjectText text;
            try
            {
                text = ObjectText.Parse(System.IO.File.ReadAllText(physical));
            }
            catch (FormatException)
            {
                return Enumerable.Empty<string>();
            }
            return text.Blocks.SelectMany(b => b.Fields).SelectMany(f => f.Value.StartsWith("{") ? ObjectText.Items(f.Value) : new List<string> { f.Value })
                .Where(s => s.Length > 2 && s.StartsWith("\"")).Select(ObjectText.Unquote)
                .Where(s => !s.StartsWith("$") && System.IO.File.Exists(VirtualToPhysical(s))).Distinct();
        }

        static ParticleEffectBuildReport BuildReport(string v)
        {
            string physical = VirtualToPhysical(v);
            if (!System.IO.File.Exists(physical))
                return null;
            try
            {
                ObjectText text = ObjectText.Parse(System.IO.File.ReadAllText(physical));
                return new ParticleEffectBuildReport { NodeCount = text.Blocks.Count, Dependencies = Named(physical).Count(), InfoCount = 1, InfoString = "Not built: the engine is not present.", ErrorString = "", WarningString = "" };
            }
            catch (FormatException e)
            {
                return new ParticleEffectBuildReport { ErrorCount = 1, ErrorString = e.Message, WarningString = "", InfoString = "" };
            }
        }

        /// <summary>The CPU feature bits of PerfSettings; F16C has no probe of its own here and comes with AVX2.</summary>
        static int CpuFlags()
        {
            bool[] bits = { Sse2.IsSupported, Sse41.IsSupported, Pclmulqdq.IsSupported, Bmi2.IsSupported, Avx2.IsSupported, Fma.IsSupported, false, Avx.IsSupported, Avx2.IsSupported, Avx512F.IsSupported };
            return Enumerable.Range(0, bits.Length).Where(i => bits[i]).Sum(i => 1 << i);
        }

        #endregion
    }
}
