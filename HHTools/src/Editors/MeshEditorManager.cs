/*
 * Registers mesh resources with the editor framework and opens them in a MeshEditor through one
 * shared instance. Opening a source file first derives a .pkcf configuration path beside it. When
 * that file is not on disk, it creates a Resource block with the mesh bake handler, with geometry,
 * skeleton and animation import turned on.
 */
using System;


using System.Windows;

namespace HHTools.Editors
{
    public class MeshEditorManager : AbstractEditorManager
    {
        /// <summary>
        /// The protected constructor means this field is the only instance.
        /// </summary>
        public static MeshEditorManager Instance = new MeshEditorManager();

        // Constructors
        protected MeshEditorManager() { }

        protected override void RegisterHighLevelResources()
        {
            string szResType = "Mesh";
            m_HLResSupportedType.Add(szResType);
            // Maps the Mesh resource type to this manager for open-with lookups.
            AbstractEditorManager.m_OpenWith.Add(HHTools.Resources.EResourceType.Mesh, this);
        }

        protected static HHBaseObject CreateBaseObjectIFN(string blockName, string nativeHandlerName, string resourcePath)
        {
            AsyncBaseObjectResult result = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(resourcePath + "/" + blockName, result);
            HHBaseObject obj = result.GetObject();

            // An existing block whose handler differs is deleted so it can be recreated below with
            // the requested handler.
            if (obj != null && obj.HandlerName != nativeHandlerName)
            {
                obj.Delete();
                obj = null;
            }


            if (obj == null)
            {
                // Creates the file if needed and places a fresh block at the origin.
                HHBaseObjectFile file = AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN(resourcePath, true);
                obj = AsyncBaseObjectResult.WaitingNewBaseObject(file, nativeHandlerName, blockName, new Point(0, 0));
            }
            return obj;
        }

        public static void SetupObjects(string filePath, out string resourcePath)
        {
            // For example, Meshes/rock.fbx gives Meshes/rock.pkcf, and an existing configuration
            // file is left untouched.
            resourcePath = System.IO.Path.ChangeExtension(filePath, ".pkcf");

            // Setup Resource

            if (System.IO.File.Exists(EditorBackend.VirtualToPhysical(resourcePath)) == false)
            {
                string resBlockName = "Resource";
                string resNativeHandler = "COvenBakeConfig_Mesh";

                HHBaseObject node = CreateBaseObjectIFN(resBlockName, resNativeHandler, resourcePath);

                node["ImportAnimation"].Value = true;
                node["ImportSkeleton"].Value = true;
                node["ImportGeometry"].Value = true;
            }
        }



        // Open HighLevel resource
        public override bool OpenHighLevelResource(string filePath)
        {
            string resourcePath;
            SetupObjects(filePath, out resourcePath);

            // The editor is registered on the configuration path, not on the source file.
            return RegisterEditor(resourcePath, "CNEdEditorMesh_Data", typeof(MeshEditor));
        }

        public override String Path()
        {
            return "Meshes/";
        }
    }
}
