// Stand-in for the native engine bridge: the engine's class tree and each class's fields, as far
// as the program's own code names them (the files named below): the classes it tests, looks up,
// creates or lists, each with its base, and the fields it reads and writes on their objects, with
// the value the code treats as unset and the category a panel filters them by; also the fields of
// the editors' view objects ("<resource>/EDITOR") and of the module configs ("Config/Editor.pkcf/
// <module>"). Enumerated (GTT) fields hold an index into their value list; where the code names no
// values, they are named by their index, or the list names the one mode the stand-in has when the
// code gives no count either.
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

        // BaseEditor*.cs (every editor's view: resize, resolution, commands), ResolutionMenuItem;
        // CaptureSettings shows the "Capture" ones, the particle editor's NodeEditor the others.
        static readonly object[] s_View =
        {
            "AspectRatio", -1f, "WidthResolution", -1f, "HeightResolution", -1f, "ResolutionName", "Default",
            "Debug/RenderFillMode", One, "Debug/DebugBufferMode", One, "Debug/DebugPanel", One,
            "Animation Settings/PlaybackMode", new[] { "Once", "Repeat" },
            "SelectionMode", new[] { "None", "Translate", "Rotate", "Scale" },
            "Animation Settings/TimeScale", 1f, "Camera Settings/MoveSpeedCoeff", 1f, "MaxHistoryFramesLimit", 0, "SnapViewToAxis", 0,
            "Capture/CaptureThumbnail", false, "Capture/CaptureViewCoordinates", false, "Internal/IsGrabbed", false, "Debug/ShowDebug", false,
            "Internal/IsInFullscreenMode", false, "Internal/CenterView", false, "Internal/ResetView", false,
        };

        static readonly object L = new HHBaseObjectLink(), A = new HHBaseObjectArrayLink(), S = new HHBaseObjectVector<string>();
        const string F = "Factory properties/";
        static readonly string[] AttributeTypes = { "float", "float2", "float3", "float4", "int", "int2", "int3", "int4" };

        // ParticleSampler, ParticleFluxFunction, ParticleEvolverSpline (the properties they list),
        // ParticleLayer and CurveEditor (the values they write): every curve. A new curve has two
        // keys, at times 0 and 1 (CreateFluxFunctionAction and ParticleLayer write their values).
        static readonly object[] s_Curve =
        {
            "ValueType", 0, "Times", Vector(0, 1), "FloatValues", Vector(0, 0), "FloatTangents", Vector(0, 0, 0, 0),
            "MinLimits", Vector(0, 0, 0, 0), "MaxLimits", Vector(0, 0, 0, 0), "IsProbabilityCurve", false, "Quality", 0,
        };

        // BackdropNode, SceneLayers3D, Scene3DNodes: every backdrop layer; LightNode, CameraNode and
        // BackdropEnvironmentTools show a 3D layer's place under "3D Backdrops".
        static readonly object[] s_Layer =
        {
            "IsVisible", true, "LayerName", "", "3D Backdrops/UniformScale", 1f, "3D Backdrops/Position", Vector(0, 0, 0),
            "3D Backdrops/EulerOrientation", Vector(0, 0, 0), "Internal/Childs", A,
        };

        // Audio2DNode, Sound3DNode.
        static readonly object[] s_Sound = { "SoundPath", "", "SoundVolume", 1f, "SoundTimeWindow_Start", 0f, "SoundTimeWindow_Duration", 0f };

        // The engine classes that the program's own code tests (IsTypeOf, BaseObjectHandlers[...]),
        // creates or lists ("New ..." menus bind a class's child list), as "Class : Base", then the
        // fields the code reads on their objects (the files named above each group) with the
        // value the code treats as unset. "Category/Field" gives the category that a panel filters
        // on; a string[] value is an enumerated field and its choices. A class has its bases' fields.
        static readonly Dictionary<string, object[]> s_Classes = new Dictionary<string, object[]>
        {
            // LayerGroups, ParticleFolder, ParticleEffect, CreateFolderAction, CreateLayerAction, ParticleLayer,
            // SoundLayer, DECAL, Block.sci. Cycling a folder's type rebuilds it and keeps it a folder
            // (LayerGroups.OnCycleFolderType, which also hands the new folder a LayerGroups list).
            { "CActionFactory", new object[0] },
            { "CActionFactoryWithChilds : CActionFactory", new object[] { "ChildList", A, "LayerGroups", A } },
            { "CActionFactoryWithSequentialChilds : CActionFactoryWithChilds", new object[0] },
            { "CActionFactoryWithRandomChilds : CActionFactoryWithChilds", new object[0] },
            { "CActionFactoryParticleSpawnerBase : CActionFactory", new object[] { "Descriptor", L, "DurationInSeconds", 0f, "SpawnCount", 0f,
                "Delay", 0f, "Infinite", false, "Internal/FluxFunction", L, "Internal/Evaluator", L } },
            { "CActionFactorySound : CActionFactory", new object[] { "VisibleInEditor", true, "Delay", 0f } },
            { "CActionFactoryDecalSpawner : CActionFactory", new object[] { "Delay", 0f } },
            // ParticleEffect, Attributes, ParticleEditor_Attributes, AttributeDeclaration, SpatialLayers, CreateSpatialLayerAction,
            // ParticleEditor_SpatialLayerFields.
            { "CParticleEffect", new object[] { "OnSpawn", L, "LayerGroups", A, "SpatialLayers", L, "CustomAttributes", L } },
            { "CParticleAttributeList", new object[] { "AttributeList", A, "SamplerList", A } },
            { "CParticleAttributeDeclaration", new object[] { "AttributeName", "", "AttributeType", AttributeTypes, "AttributeDescription", "", "HasMin", false, "HasMax", false,
                "DefaultValueF1", 0f, "DefaultValueF2", Vector(0, 0), "DefaultValueF3", Vector(0, 0, 0), "DefaultValueF4", Vector(0, 0, 0, 0),
                "MinValueF1", 0f, "MinValueF2", Vector(0, 0), "MinValueF3", Vector(0, 0, 0), "MinValueF4", Vector(0, 0, 0, 0),
                "MaxValueF1", 0f, "MaxValueF2", Vector(0, 0), "MaxValueF3", Vector(0, 0, 0), "MaxValueF4", Vector(0, 0, 0, 0),
                "DefaultValueI1", 0, "DefaultValueI2", Ints(0, 0), "DefaultValueI3", Ints(0, 0, 0), "DefaultValueI4", Ints(0, 0, 0, 0),
                "MinValueI1", 0, "MinValueI2", Ints(0, 0), "MinValueI3", Ints(0, 0, 0), "MinValueI4", Ints(0, 0, 0, 0),
                "MaxValueI1", 0, "MaxValueI2", Ints(0, 0), "MaxValueI3", Ints(0, 0, 0), "MaxValueI4", Ints(0, 0, 0, 0) } },
            { "CParticleSpatialLayerList", new object[] { "LayerList", A } },
            { "CParticleSpatialDescriptor", new object[] { "LayerName", "", "CustomFields", A } },
            // ParticleDescriptor, ParticleLayer, ParticleFields, ParticleField, LayerFieldsHelper, ParticleEventsList,
            // ParticleEditor_Event, CreateEventAction, ScriptEditorInstance (compile writes Expression).
            { "CParticleDescriptor", new object[] { "Visible", true, "MergeMediumIFP", false, "Internal/SpawnEvaluator", L, "Internal/Renderer", L,
                "States", A, "CustomEvents", A, "Samplers", A, "CustomFields", A, "VirtualParentFields", A } },
            { "CParticleFieldDeclaration", new object[] { "FieldName", "", "FieldType", new[] { "u8", "i8", "int", "int2", "int3", "int4", "float", "float2", "float3", "float4" },
                "TransformFilter", new[] { "none", "translate", "rotate", "full" }, "EnableSimCacheLerp", false } },
            { "CParticleEventDeclaration", new object[] { "EventName", "", "EventAction", L } },
            { "CCompilerSyntaxNodeExpression", new object[] { "Expression", "" } },
            // ParticleState, CreateStateAction, EvolverHelper, ParticleEvolver*.cs and ParticleEditor.Evolvers.bis.cs
            // (the sampler pickers look their field up by name), ParticleEvolverScript (its tooltip names the rates).
            { "CParticleState", new object[] { "StateName", "", "Evolvers", A } },
            { "CParticleEvolver", new object[] { "Active", true } },
            { "CParticleEvolver_Spawner : CParticleEvolver", new object[] { "Descriptor", L, "Internal/FluxFunction", L } },
            { "CParticleEvolver_Script : CParticleEvolver", new object[] { "Expression", L, "UpdateRate", new[] { "Full", "Half", "Quarter", "Eighth" } } },
            { "CParticleEvolver_Field : CParticleEvolver", new object[] { "Name", "", "Evaluator", L } },
            { "CParticleEvolver_Collisions : CParticleEvolver", new object[] { "Collider", L } },
            { "CParticleEvolver_Attractor : CParticleEvolver", new object[] { "Shape", "" } },
            { "CParticleEvolver_Projection : CParticleEvolver", new object[] { "Shape", "" } },
            { "CParticleEvolver_Physics : CParticleEvolver", new object[] { "VelocityFieldSampler", "" } },
            { "CParticleEvolver_SpatialInsertion : CParticleEvolver", new object[] { "SpatialLayer", "" } },
            { "CParticleEvolver_Flocking : CParticleEvolver", new object[] { "SpatialLayer", "" } },
            { "CParticleEvolver_LimitDistance : CParticleEvolver", new object[] { "DistanceSampler", L } },
            { "CParticleEvolver_Localspace : CParticleEvolver", new object[] { "ChildList", A } },
            // ParticleSampler*.cs, ParticleSamplersList, Attributes, AttributeSampler, CreateSamplerAction,
            // ParticleShapeDescriptor (ShapeTypeToIconName names the shapes), ParticleEditor_Treeview, CurveNode.
            { "CParticleSampler", new object[] { "SamplerName", "", "SamplerDescription", "", "UserData", "", "AttributeSamplerAtEvolve", false } },
            { "CParticleSamplerCurve : CParticleSampler", s_Curve },
            { "CParticleSamplerDoubleCurve : CParticleSampler", s_Curve },
            { "CParticleSamplerTexture : CParticleSampler", new object[] { "TextureResource", "" } },
            { "CParticleSamplerShape : CParticleSampler", new object[] { "Shape", L } },
            { "CParticleSamplerProceduralTurbulence : CParticleSampler", new object[0] },
            { "CParticleSamplerAnimTrack : CParticleSampler", new object[] { "AnimResource", "", "Sampler", L } },
            { "CParticleSamplerSpectrum : CParticleSampler", new object[0] },
            { "CSamplerCurve", s_Curve },
            { "CShapeDescriptor", new object[] { "ShapeType", new[] { "Box", "Sphere", "ComplexEllipsoid", "Cylinder", "Capsule", "Cone", "Plane", "Mesh", "Collection" },
                "MeshResource", "", "SubMeshIndex", 0, "CustomName", "", "SamplingHeuristic", 0 } },
            { "CShapeDescriptorCollection : CShapeDescriptor", new object[] { "SubShapes", A } },
            // ParticleRenderer*.cs, ParticleRenderersList, CreateRendererAction, ParticleEditor_Treeview.
            { "CParticleRenderer", new object[0] },
            { "CParticleRenderer_Billboard : CParticleRenderer", new object[0] },
            { "CParticleRenderer_Ribbon : CParticleRenderer", new object[0] },
            { "CParticleRenderer_Mesh : CParticleRenderer", new object[] { "Meshes", A } },
            { "CParticleRenderer_Sound : CParticleRenderer", new object[] { "Sounds", A } },
            { "CParticleRenderer_List", new object[] { "Renderers", A } },
            { "CParticleRenderer_Mesh_Descriptor", new object[] { "Mesh", "", "SubMeshId", 0, "CustomName", "", "Material", 0, "MaterialParametersFields", S,
                "Diffuse", "", "Normal", "", "Specular", "", "DiffuseColor", Vector(0, 0, 0, 0), "AmbientColor", Vector(0, 0, 0, 0) } },
            { "CParticleRenderer_Sound_Descriptor", new object[] { "SoundPath", "" } },
            // Backdrops. BackdropFolder and SceneLayers3D make a layer's node from the class name
            // ("CNEdEditorBackdrop_Image" is an ImageNode): the nodes under BackdropLayers2DList are
            // 2D layers, the others 3D layers. BackdropNode, SceneLayers3D, SocketSelector, the *Node.cs
            // files; LightNode, CameraNode and BackdropEnvironmentTools filter by category (the latter
            // shows a light factory's "Factory properties").
            { "CNEdEditorBackdrop_Layer2D", s_Layer },
            { "CNEdEditorBackdrop_Layer3D", s_Layer.Concat(new object[] { "Internal/Sockets", S }).ToArray() },
            { "CNEdEditorBackdrop_Image : CNEdEditorBackdrop_Layer2D", new object[] { "ImagePath", "" } },
            { "CNEdEditorBackdrop_Brush : CNEdEditorBackdrop_Layer2D", new object[] { "BackgroundColorTop", Vector(0, 0, 0, 1), "BackgroundColorBottom", Vector(0, 0, 0, 1),
                "BackgroundColorIsInLinearSpace", false } },
            { "CNEdEditorBackdrop_Cubemap : CNEdEditorBackdrop_Layer2D", new object[] { "CubemapTexture", "", "CubemapColor", Vector(1, 1, 1, 1) } },
            { "CNEdEditorBackdrop_Audio2D : CNEdEditorBackdrop_Layer2D", s_Sound },
            { "CNEdEditorBackdrop_Model3D : CNEdEditorBackdrop_Layer3D", new object[] { "ResourceModel", "" } },
            { "CNEdEditorBackdrop_AnimTrack : CNEdEditorBackdrop_Layer3D", new object[] { "AnimResource", "" } },
            { "CNEdEditorBackdrop_Effect : CNEdEditorBackdrop_Layer3D", new object[] { "ResourceEffect", "" } },
            { "CNEdEditorBackdrop_Alembic : CNEdEditorBackdrop_Layer3D", new object[] { "ResourceAlembic", "", "BuildNormals", false } },
            { "CNEdEditorBackdrop_Curve : CNEdEditorBackdrop_Layer3D", new object[] { "SamplerCurve", L } },
            { "CNEdEditorBackdrop_Video : CNEdEditorBackdrop_Layer2D", new object[] { "Video", "" } },
            { "CNEdEditorBackdrop_Sound3D : CNEdEditorBackdrop_Layer3D", s_Sound },
            { "CNEdEditorBackdrop_Grid : CNEdEditorBackdrop_Layer3D", new object[0] },
            { "CNEdEditorBackdrop_Text : CNEdEditorBackdrop_Layer3D", new object[0] },
            { "CNEdEditorBackdrop_Wind : CNEdEditorBackdrop_Layer3D", new object[0] },
            { "CNEdEditorBackdrop_VectorField : CNEdEditorBackdrop_Layer3D", new object[0] },
            { "CNEdEditorBackdrop_Light : CNEdEditorBackdrop_Layer3D", new object[] { "Internal/LightFactory", L, "Light Properties/LightDistance", 0f, "Light Properties/IsCentered", false } },
            { "CNEdEditorBackdrop_Camera : CNEdEditorBackdrop_Layer3D", new object[] { "Internal/CameraFactory", L, "Camera Properties/AttachToSocket", "" } },
            { "CNEdEditorLightFactory", new object[] { F + "NearClipPlane", 0f, F + "FarClipPlane", 0f, F + "Fov", 0f, F + "AspectRatio", 0f, F + "Exposure", 0f, F + "RenderTarget", "",
                F + "Magnitude", 0f, F + "CastsShadows", false, F + "SpotFalloff", 0f, F + "Color", Vector(1, 1, 1), F + "LinearAttenuationCoeff", 0f, F + "QuadraticAttenuationCoeff", 0f,
                F + "HideShadowLimits", false, F + "DrawSphericalAreaLight", false, F + "SphericalAreaLightIntensityDrawCoeff", 0f, F + "LightSize", 0f, F + "LightType", 0, F + "ShadowMapSize", 0 } },
            { "CNEdEditorCameraFactory", new object[] { "NearClipPlane", 0f, "FarClipPlane", 0f, "Fov", 0f, "AspectRatio", 0f, "Exposure", 0f, "RenderTarget", "",
                "ImageKey", "", "MinExposure", 0f, "MaxExposure", 0f, "ExposureAdjustSpeed", 0f, "FocusAdjustSpeed", 0f, "LensAperture", 0f, "LensFocal", 0f,
                "MaxCoCRadius", 0f, "LuminanceHistogramFilterWindow", Vector(0, 0), "LightType", 0 } },
            // Nodal editor (Block.sci, NodalEditor, MetaBlockData, LayerBlockData), level editor (LevelEditor,
            // SceneInspector), model and mesh editors (ModelEditorTools*, MeshEditor_Animation).
            { "CNEdMetaBlock", new object[] { "SubBlocks", A } },
            { "CNEdLayerBlock", new object[] { "SubBlocks", A, "Color", Vector(1, 1, 1, 1) } },
            { "CCMGameDescriptor", new object[] { "Container", L } },
            { "CEntityContainerFactory", new object[] { "Scripts", L, "Entities", A } },
            { "CEntityFactory", new object[0] },
            { "CEntityFactory_SubEntityReference : CEntityFactory", new object[0] },
            { "CHmlMeshTreeNode_ModelRef", new object[0] },
            { "CBaseObjectStringPair", new object[] { "String0", "", "String1", "" } },

            // The editors' own objects. ParticleEditor, _TraceReport, _Attributes, LayerGroups, ParticleSampler,
            // CurveNode, NodeEditor_Backdrop, BackdropNode, PhysicEnvironmentTools, SceneLayers3D (editor camera);
            // NodeEditor and NodeEditor_SceneSettings show it by category (CursorVelocityFactor by name).
            // DrawMediumBounds cycles through five modes (ParticleEditor.OnChangeModeShowBounds).
            { "CNEdEditorParticle_Data", new object[] {
                "EnableLocalizePages", false, "DefaultLocalizePages", false, "Grid/ShowGrid", false, "Internal/Reset", false,
                "Debug/DrawMediumBounds", new[] { "0", "1", "2", "3", "4" }, "Debug/OptimizationLevel", One, "Camera Settings/CursorVelocityFactor", 1f,
                "Internal/HistoryPosToShow", 0, "Internal/MaxHistoryFramesCount", 1, "Internal/IsLayerGroupsExpanded", false,
                "ActiveExternalCurve", L, "Internal/ActiveExternalCurveCursor", 0f, "Internal/ActiveExternalCurveIsEditable", false,
                "BackdropToShapeSamplerMapping", A, "BackdropToAnimTrackSamplerMapping", A, "BackdropToVectorFieldSamplerMapping", A, "Backdrops", L,
                "Internal/SelectedBackdrop", "", "Internal/BackdropPath", "", "Internal/UncachedPosition", Vector(0, 0, 0), "Internal/UncachedEulerOrientation", Vector(0, 0, 0) } },
            // MeshEditor, MeshTreeView, MeshEditor_Animation, MeshBuilder.
            { "CNEdEditorMesh_Data", new object[] { "HmlFactory", L, "ShowGrid", false, "CurrentAnimCursor", 0f, "AnimVirtualName", "", "MeshPath", "" } },
            // ModelEditor_Animation; LevelEditorManager and EntityEditorManager open their editors on these.
            { "CNEdEditorModel_Data", new object[] { "CurrentAnimCursor", 0f, "AnimVirtualName", "" } },
            { "CNEdEditorLevel_Data", new object[0] },
            { "CNedEditorEntity_Data", new object[0] },
            // MaterialProxyEditor, MaterialProxyEditorTools_Materials and _Parameters.
            { "CNedEditorMaterialProxy_Data", new object[] { "SelectedMaterialProxy", L, "MeshPath", "" } },
            // AtlasViewer.CreateAtlasViewer and OnSetTextureToShow.
            { "CNEdEditorAtlasViewer_Data", new object[] { "TextureToShow", One,
                "ParticleRenderer_Billboard", L, "ParticleRenderer_Ribbon", L, "ParticleSampler_Texture", L } },
            // AudioViewer and CreateAudioViewer.
            { "CNEdEditorAudioViewer_Data", new object[] { "SampleMode", One, "ParticleEditor", L, "ParticleSamplerSpectrum", L,
                "ParticleSamplerCurve", L, "ParticleSamplerDoubleCurve", L } },
            // CurveEditor.CreateCurveEditor (its link field is named after the curve's handler), CurveNode, ParticleSampler.
            { "CNEdEditorCurve_Data", new object[] { "ShowColorBars", true, "IsEditable", true, "CursorCoordX", 0f,
                "ParticleSamplerCurve", L, "ParticleSamplerDoubleCurve", L, "SamplerCurve", L } },
            // NodeEditor_Backdrop, BackdropLayers2DList, SceneLayers3DList.
            { "CNEdEditorBackdrop_List", new object[] { "BackgroundLayers2D", A, "ForegroundLayers2D", A, "SceneLayers3D", A, "Backdrops3DToSpawn", A,
                "IsBackgroundLayers2DExpanded", false, "IsForegroundLayers2DExpanded", false, "IsSceneLayers3DExpanded", false, "IsBackdrops3DToSpawnExpanded", false } },
            // MeshEditorManager.SetupObjects, MeshEditor_Animation, MeshBuilder (which fills the project's
            // folders in before each build); ModelNode shows the import settings by category and saves
            // the materials' state in MaterialUpgrader.
            { "COvenBakeConfig_Mesh", new object[] { "Animation/ImportAnimation", false, "Animation/ImportSkeleton", false, "Geometry/ImportGeometry", false,
                "Animation/PublishedAnims", A, "General/OutputHmmPath", "", "General/ResourcePath", "", "Internal/SourceMeshPath", "",
                "Internal/TexturesFolderPaths", S, "Internal/AnimationPath", "", "Internal/MeshPath", "", "Internal/ModelPath", "",
                "Internal/LevelPath", "", "Internal/EntityPath", "", "Internal/MaterialProxyPath", "", "Internal/TexturePath", "", "Internal/MaterialUpgrader", "" } },
            // The module configs (Editor.Startup): BaseEditor (frame limiter, volume, resolutions),
            // ResolutionMenuItem, PhysicEnvironmentTools; NodeEditor_Debug shows "Particles" whole.
            // MaxFPS 0 is no limit.
            { "Config_Core", new object[] { "MaxFPS", 0f } },
            { "Config_Audio", new object[] { "Volume_Master", 1f } },
            { "Config_Particles", new object[0] },
            { "Config_BaseEditor", new object[] { "ResolutionList", S, "Backdrops", S } },
        };

        static readonly Dictionary<string, string> s_Base = s_Classes.Keys.Where(k => k.Contains(" : ")).ToDictionary(k => Name(k), k => k.Substring(k.IndexOf(" : ") + 3));
        static readonly Dictionary<string, object[]> s_Own = s_Classes.ToDictionary(kv => Name(kv.Key), kv => kv.Value);

        static string Name(string entry)
        {
            int colon = entry.IndexOf(" : ");
            return colon < 0 ? entry : entry.Substring(0, colon);
        }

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
            return HHBaseObjectLink.FilePathFromFullName(fullName) == ConfigFile && s_Own.ContainsKey(handler) ? handler : null;
        }

        /// <summary>The engine's classes, each after its base: the engine registers them all at start.</summary>
        public static IEnumerable<string> Classes
        {
            get { return s_Own.Keys.Where(c => !c.StartsWith("Config_")); }
        }

        /// <summary>
        /// The classes the handler derives from, nearest first. A class that only a file names
        /// derives from each known class its name extends (CParticleSamplerFoo is a CParticleSampler),
        /// descriptors apart from what they describe.
        /// </summary>
        public static List<string> Bases(string handler)
        {
            List<string> bases = new List<string>();
            if (!s_Own.ContainsKey(handler))
                bases.AddRange(s_Own.Keys.Where(c => handler.Length > c.Length && handler.StartsWith(c) && !handler.EndsWith("_Descriptor")).OrderByDescending(c => c.Length).Take(1));
            string b;
            while (s_Base.TryGetValue(bases.Count == 0 ? handler : bases[bases.Count - 1], out b))
                bases.Add(b);
            return bases;
        }

        /// <summary>The known fields of the handler's objects, its bases' first: name, value, and the value list of an enumerated field.</summary>
        public static IEnumerable<Tuple<string, object, List<string>>> Fields(string handler)
        {
            return Own(handler).Select(f => Tuple.Create(f.Item1, f.Item3, f.Item4));
        }

        /// <summary>The category the field has in the handler's class, "" for a field the stand-in doesn't know.</summary>
        public static string Category(string handler, string field)
        {
            return Own(handler).Where(f => f.Item1 == field).Select(f => f.Item2).FirstOrDefault() ?? "";
        }

        static IEnumerable<Tuple<string, string, object, List<string>>> Own(string handler)
        {
            IEnumerable<object> all = Enumerable.Empty<object>();
            foreach (string c in Bases(handler).AsEnumerable().Reverse().Concat(new[] { handler }))
            {
                object[] own;
                if (s_Own.TryGetValue(c, out own))
                    all = all.Concat(own);
            }
            if (IsEditorData(handler))
                all = s_View.Concat(all);
            object[] pairs = all.ToArray();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                string[] name = ((string)pairs[i]).Split('/');
                string[] values = pairs[i + 1] as string[];
                yield return Tuple.Create(name[name.Length - 1], name.Length > 1 ? name[0] : "", values != null ? 0 : pairs[i + 1], values != null ? values.ToList() : null);
            }
        }

        static HHBaseObjectVector<float> Vector(params float[] v)
        {
            return new HHBaseObjectVector<float>(v.ToList());
        }

        static HHBaseObjectVector<int> Ints(params int[] v)
        {
            return new HHBaseObjectVector<int>(v.ToList());
        }
    }
}
