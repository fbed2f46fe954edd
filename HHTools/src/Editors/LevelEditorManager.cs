/*
 * Singleton manager that claims the "Level" resource type and opens level resources as LevelEditor
 * instances, passing CNEdEditorLevel_Data to RegisterEditor.
 */
using System;
using System.IO;

namespace HHTools.Editors
{
    public class LevelEditorManager : AbstractEditorManager
    {
        public static LevelEditorManager Instance = new LevelEditorManager();

        protected LevelEditorManager()
        {
        }
        protected override void RegisterHighLevelResources()
        {
            string LevelEditorType = "Level";
            this.m_HLResSupportedType.Add(LevelEditorType);
            // Adds this instance to the static open-with table that is shared by all managers, so
            // Level resources are routed here.
            AbstractEditorManager.m_OpenWith.Add(HHTools.Resources.EResourceType.Level, this);
        }

        public override bool OpenHighLevelResource(String resourcePath)
        {
            return RegisterEditor(resourcePath, "CNEdEditorLevel_Data", typeof(LevelEditor));
        }

        public override string Path()
        {
            return "Levels/";
        }

    }
}
