/*
 * Registers the material proxy resource type with the inherited editor-manager tables and opens
 * such resources in a MaterialProxyEditor. RegisterHighLevelResources adds the type name to the
 * supported-type list and maps EResourceType.MaterialProxy to this manager. OpenHighLevelResource
 * passes the path, a data-type name and the editor type to the inherited RegisterEditor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using HHTools.Resources;
using System.Windows;
using System.Xml.Serialization;
using HHTools.Data;

namespace HHTools.Editors
{
    public class MaterialProxyEditorManager : AbstractEditorManager
    {
        /// <summary>
        /// The constructor is protected, so outside code reaches the manager through this static
        /// instance.
        /// </summary>
        public static MaterialProxyEditorManager Instance = new MaterialProxyEditorManager();
        private Dictionary<String, BaseEditor> m_ListEditors;

        protected MaterialProxyEditorManager()
        {
        }

        protected override void RegisterHighLevelResources()
        {
            m_ListEditors = new Dictionary<string, BaseEditor>();
            string desc = "MaterialProxy";
            m_HLResSupportedType.Add(desc);
            m_OpenWith.Add(EResourceType.MaterialProxy, this);
        }

        public override bool OpenHighLevelResource(String filePath)
        {
            return RegisterEditor(filePath, "CNedEditorMaterialProxy_Data", typeof(MaterialProxyEditor));
        }

        public override string Path()
        {
            // Relative folder with a trailing slash, matching the MaterialProxies entry in
            // ResourceTypeItem.ResourcesDefaultFolders.
            return "MaterialProxies/";
        }
    }
}
