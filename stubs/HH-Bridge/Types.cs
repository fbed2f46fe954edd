// Stand-in for the native engine bridge: the fields of the engine types that the program creates or
// opens where no object file holds them (the editors' view objects "<resource>/EDITOR" and the
// viewers' data objects, the backdrops an effect editor adds, the mesh import config, the module
// configs "Config/Editor.pkcf/<module>"). The engine's type information is not here: each field set
// is derived from what the program's own code reads and writes on those objects (the files named
// below), with the value the code treats as unset. Enumerated (GTT) fields hold an index into their
// value list; where the code names no values, they are named by their index, or the list names the
// one mode the stand-in has when the code gives no count either.
using System;
using System.Collections.Generic;
using System.Linq;
using HHTools;

namespace HHBridge
{
    public static class Types
    {
        const string ConfigFile = "Config/Editor.pkcf";
        static readonly string[] One = { "Default" };

        // BaseEditor*.cs (every editor's view: resize, resolution, commands), ResolutionMenuItem.
        static readonly object[] s_View =
        {
            "AspectRatio", -1f, "WidthResolution", -1f, "HeightResolution", -1f, "ResolutionName", "Default",
            "RenderFillMode", One, "DebugBufferMode", One, "DebugPanel", One,
            "PlaybackMode", new[] { "Once", "Repeat" },
            "SelectionMode", new[] { "None", "Translate", "Rotate", "Scale" },
            "TimeScale", 1f, "MoveSpeedCoeff", 1f, "MaxHistoryFramesLimit", 0, "SnapViewToAxis", 0,
            "CaptureThumbnail", false, "CaptureViewCoordinates", false, "IsGrabbed", false, "ShowDebug", false,
            "IsInFullscreenMode", false, "CenterView", false, "ResetView", false,
        };

        // BackdropNode, SceneLayers3D, Scene3DNodes: every backdrop layer.
        static readonly object[] s_Layer =
        {
            "IsVisible", true, "LayerName", "", "UniformScale", 1f, "Position", Vector(0, 0, 0), "EulerOrientation", Vector(0, 0, 0),
            "Childs", new HHBaseObjectArrayLink(),
        };

        static readonly Dictionary<string, object[]> s_Fields = new Dictionary<string, object[]>
        {
            // ParticleEditor, _TraceReport, _Attributes, LayerGroups, ParticleSampler, CurveNode,
            // NodeEditor_Backdrop, BackdropNode, PhysicEnvironmentTools, SceneLayers3D (editor camera).
            // DrawMediumBounds cycles through five modes (ParticleEditor.OnChangeModeShowBounds).
            { "CNEdEditorParticle_Data", new object[] {
                "EnableLocalizePages", false, "DefaultLocalizePages", false, "ShowGrid", false, "Reset", false,
                "DrawMediumBounds", new[] { "0", "1", "2", "3", "4" }, "OptimizationLevel", One,
                "HistoryPosToShow", 0, "MaxHistoryFramesCount", 1, "IsLayerGroupsExpanded", false,
                "ActiveExternalCurve", new HHBaseObjectLink(), "ActiveExternalCurveCursor", 0f, "ActiveExternalCurveIsEditable", false,
                "BackdropToShapeSamplerMapping", new HHBaseObjectArrayLink(), "BackdropToAnimTrackSamplerMapping", new HHBaseObjectArrayLink(),
                "BackdropToVectorFieldSamplerMapping", new HHBaseObjectArrayLink(), "Backdrops", new HHBaseObjectLink(),
                "SelectedBackdrop", "", "BackdropPath", "", "UncachedPosition", Vector(0, 0, 0), "UncachedEulerOrientation", Vector(0, 0, 0) } },
            // MeshEditor, MeshTreeView, MeshEditor_Animation, MeshBuilder.
            { "CNEdEditorMesh_Data", new object[] { "HmlFactory", new HHBaseObjectLink(), "ShowGrid", false, "CurrentAnimCursor", 0f, "AnimVirtualName", "", "MeshPath", "" } },
            // ModelEditor_Animation.
            { "CNEdEditorModel_Data", new object[] { "CurrentAnimCursor", 0f, "AnimVirtualName", "" } },
            // MaterialProxyEditor, MaterialProxyEditorTools_Materials and _Parameters.
            { "CNedEditorMaterialProxy_Data", new object[] { "SelectedMaterialProxy", new HHBaseObjectLink(), "MeshPath", "" } },
            // AtlasViewer.CreateAtlasViewer and OnSetTextureToShow.
            { "CNEdEditorAtlasViewer_Data", new object[] { "TextureToShow", One,
                "ParticleRenderer_Billboard", new HHBaseObjectLink(), "ParticleRenderer_Ribbon", new HHBaseObjectLink(), "ParticleSampler_Texture", new HHBaseObjectLink() } },
            // AudioViewer and CreateAudioViewer.
            { "CNEdEditorAudioViewer_Data", new object[] { "SampleMode", One, "ParticleEditor", new HHBaseObjectLink(), "ParticleSamplerSpectrum", new HHBaseObjectLink(),
                "ParticleSamplerCurve", new HHBaseObjectLink(), "ParticleSamplerDoubleCurve", new HHBaseObjectLink() } },
            // CurveEditor.CreateCurveEditor (its link field is named after the curve's handler), CurveNode, ParticleSampler.
            { "CNEdEditorCurve_Data", new object[] { "ShowColorBars", true, "IsEditable", true, "CursorCoordX", 0f,
                "ParticleSamplerCurve", new HHBaseObjectLink(), "ParticleSamplerDoubleCurve", new HHBaseObjectLink() } },
            // NodeEditor_Backdrop, BackdropLayers2DList, SceneLayers3DList.
            { "CNEdEditorBackdrop_List", new object[] { "BackgroundLayers2D", new HHBaseObjectArrayLink(), "ForegroundLayers2D", new HHBaseObjectArrayLink(),
                "SceneLayers3D", new HHBaseObjectArrayLink(), "Backdrops3DToSpawn", new HHBaseObjectArrayLink(),
                "IsBackgroundLayers2DExpanded", false, "IsForegroundLayers2DExpanded", false, "IsSceneLayers3DExpanded", false, "IsBackdrops3DToSpawnExpanded", false } },
            { "CNEdEditorBackdrop_Model3D", new object[] { "ResourceModel", "" } },
            { "CNEdEditorBackdrop_AnimTrack", new object[] { "AnimResource", "" } },
            // MeshEditorManager.SetupObjects, MeshEditor_Animation, MeshBuilder.
            { "COvenBakeConfig_Mesh", new object[] { "ImportAnimation", false, "ImportSkeleton", false, "ImportGeometry", false,
                "PublishedAnims", new HHBaseObjectArrayLink(), "OutputHmmPath", "", "ResourcePath", "", "SourceMeshPath", "",
                "TexturesFolderPaths", new HHBaseObjectVector<string>(), "AnimationPath", "", "MeshPath", "", "ModelPath", "",
                "LevelPath", "", "EntityPath", "", "MaterialProxyPath", "", "TexturePath", "" } },
            // The module configs (Editor.Startup): BaseEditor (frame limiter, volume, resolutions),
            // ResolutionMenuItem, PhysicEnvironmentTools; NodeEditor_Debug shows "Particles" whole.
            // MaxFPS 0 is no limit.
            { "Config_Core", new object[] { "MaxFPS", 0f } },
            { "Config_Audio", new object[] { "Volume_Master", 1f } },
            { "Config_Particles", new object[0] },
            { "Config_BaseEditor", new object[] { "ResolutionList", new HHBaseObjectVector<string>(), "Backdrops", new HHBaseObjectVector<string>() } },
        };

        /// <summary>An editor's native object, which the view is built on ("CNEd...Editor..._Data").</summary>
        public static bool IsEditorData(string handler)
        {
            return handler.StartsWith("CNEdEditor", StringComparison.OrdinalIgnoreCase) && handler.EndsWith("_Data");
        }

        /// <summary>
        /// For a module config object, the stand-in's handler whose fields it has (it is created
        /// when asked for and missing, and a file's one gets those its text lacks); else null.
        /// </summary>
        public static string ConfigHandler(string fullName)
        {
            string handler = "Config_" + HHBaseObjectLink.ObjectNameFromFullName(fullName);
            return HHBaseObjectLink.FilePathFromFullName(fullName) == ConfigFile && s_Fields.ContainsKey(handler) ? handler : null;
        }

        /// <summary>The known fields of the handler's objects: name, value, and the value list of an enumerated field.</summary>
        public static IEnumerable<Tuple<string, object, List<string>>> Fields(string handler)
        {
            object[] own;
            s_Fields.TryGetValue(handler, out own);
            IEnumerable<object> all = (own ?? new object[0]).AsEnumerable();
            if (IsEditorData(handler))
                all = s_View.Concat(all);
            else if (handler.StartsWith("CNEdEditorBackdrop_") && handler != "CNEdEditorBackdrop_List")
                all = s_Layer.Concat(all);
            object[] pairs = all.ToArray();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                string[] values = pairs[i + 1] as string[];
                yield return Tuple.Create((string)pairs[i], values != null ? 0 : pairs[i + 1], values != null ? values.ToList() : null);
            }
        }

        /// <summary>
        /// The classes the program's own code tests objects against (IsTypeOf, BaseObjectHandlers[...]):
        /// the engine registers every class at start, so these exist before any object does.
        /// </summary>
        public static readonly string[] TestedClasses =
        {
            "CActionFactory", "CActionFactoryDecalSpawner", "CActionFactoryParticleSpawnerBase", "CActionFactorySound",
            "CActionFactoryWithChilds", "CActionFactoryWithRandomChilds", "CActionFactoryWithSequentialChilds",
            "CCMGameDescriptor", "CCompilerSyntaxNodeExpression", "CEntityContainerFactory", "CEntityFactory",
            "CNEdLayerBlock", "CNEdMetaBlock", "CParticleEvolver", "CParticleRenderer", "CParticleSampler",
            "CParticleSamplerShape", "CParticleSpatialDescriptor", "CShapeDescriptor",
        };

        /// <summary>
        /// Without the engine's class tree, a class derives from each tested class its name extends
        /// (CParticleSamplerCurve is a CParticleSampler); descriptors stay apart from what they describe.
        /// </summary>
        public static bool Derives(string handler, string baseClass)
        {
            return handler.Length > baseClass.Length && handler.StartsWith(baseClass) && !handler.EndsWith("_Descriptor");
        }

        static HHBaseObjectVector<float> Vector(params float[] v)
        {
            return new HHBaseObjectVector<float>(v.ToList());
        }
    }
}
