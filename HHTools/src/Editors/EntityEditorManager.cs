/*
 * A singleton manager that registers the "Entity" high-level resource type, opens such resources
 * in an EntityEditor, and reports "Entities/" as its path.
 */
using System.Windows;

namespace HHTools.Editors
{
	using HHTools.Resources;
	using HHTools.Data;
	public class EntityEditorManager : AbstractEditorManager
	{
		
		/// <summary>
		/// Protected so that callers use the shared Instance.
		/// </summary>
		protected EntityEditorManager() {}
		
		public static EntityEditorManager Instance = new EntityEditorManager();
		
		
		protected override void RegisterHighLevelResources ()
		{
			this.m_HLResSupportedType.Add("Entity"); 
			m_OpenWith.Add(EResourceType.Entity, this);
		}
		
		public override bool OpenHighLevelResource (string resourcePath)
		{
			return RegisterEditor(resourcePath, "CNedEditorEntity_Data", typeof(EntityEditor));
		}
		
		public override string Path()
		{
			return "Entities/";	
		}
		
	}

}
