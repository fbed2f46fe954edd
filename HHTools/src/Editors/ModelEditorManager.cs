/*
 * Singleton manager that registers the Model resource type and opens model resources in a
 * ModelEditor. It passes RegisterEditor the data-type name "CNEdEditorModel_Data". Path returns
 * "Models/", which matches the Models entry in ResourceTypeItem.ResourcesDefaultFolders.
 */
using System.IO;
using System.Windows.Controls;
using HHTools.Resources;
using System.Windows;
using System.Xml.Serialization;
using HHTools.Data;
using HHTools.Editors;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class ModelEditorManager : AbstractEditorManager
    {
        public static ModelEditorManager Instance = new ModelEditorManager();

        protected ModelEditorManager()
        {
        }

        protected override void RegisterHighLevelResources()
        {
            m_HLResSupportedType.Add("Model");
            m_OpenWith.Add(EResourceType.Model, this);
        }

        public override bool OpenHighLevelResource(string resourcePath)
        {
            return RegisterEditor(resourcePath, "CNEdEditorModel_Data", typeof(ModelEditor));
        }

        public override string Path()
        {
            return "Models/";
        }
    }
}
