/*
 * Lists the fields of the material proxy selected in the native editor in a property grid, and
 * rebuilds that list whenever the selection changes. The constructor stores the editor, binds the
 * window to itself, lists the fields once, then subscribes to the selection's notifiers; the
 * finalizer removes that subscription. Each field's numeric FieldType picks which value key is
 * read and which editor is attached.
 */
using System.Collections.Generic;

namespace HHTools.Editors
{

	public partial class MaterialProxyEditorTools_Parameters : HHDock.DockWindow{

			/// <summary>
			/// The FieldType codes compared in ListParameters match these members' ordinal values,
			/// so 3 means Type_Float.
			/// </summary>
			public enum EFieldType : int
			{
				Type_Texture, // 0,
				Type_TextureSampler, // 1,
				Type_String, // 2,
				Type_Float, // 3,
				Type_Float2, // 4,
				Type_Float3, // 5,
				Type_Float4, // 6,
				Type_ColorRGB, // 7,
				Type_ColorRGBA, // 8,
        __MaxFieldTypes, // 9,
			}

		

		public HHBaseObject NativeEditor;

		public MaterialProxyEditorTools_Parameters(dynamic ed)
		{
			
			NativeEditor = ed;
			DataContext = this;
			InitializeComponent();
			ListParameters();
			// The subscription comes after the first listing, so the grid is already filled before
			// any change arrives.
			NativeEditor["SelectedMaterialProxy"].Notifiers += OnSelectedMaterialProxyChanged;
		}



		~MaterialProxyEditorTools_Parameters ()
		{
			NativeEditor["SelectedMaterialProxy"].Notifiers -= OnSelectedMaterialProxyChanged;
		}

		/// <summary>
		/// Every selection change rebuilds the whole list from scratch.
		/// </summary>
		private bool OnSelectedMaterialProxyChanged(object o)
		{
			ListParameters();
			return true;
		}

		public void ListParameters()
		{
			// Each entry in Fields is a link, and links whose BaseObject is null are skipped
			// below.
			List<HHBaseObjectLink> params_ = NativeEditor["SelectedMaterialProxy"].Value.BaseObject["Fields"].Value;

			List<PropertyItem> properties = new List<PropertyItem>();
			foreach (HHBaseObjectLink l in params_) {
				HHBaseObject pp = l.BaseObject;
				if (pp != null) {
					PropertyItem propertyItem = null;
					// For example, FieldType 4 reads ValFloat2 and gets a slider whose first
					// attribute argument is 2.
					if (pp["FieldType"].Value == 0) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValTexturePath"]);
					} else if (pp["FieldType"].Value == 3) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValFloat"]);

						propertyItem.EditorType = typeof(SliderEditor);
						// The first argument runs from 1 to 4 across the Float to Float4 branches,
						// matching their value keys, and each uses 0 and 1 for the next two.
						SliderValueControlAttributes att = new SliderValueControlAttributes (1, 0f, 1f, false);
						propertyItem.Attributes = att;
					} else if (pp["FieldType"].Value == 4) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValFloat2"]);
						propertyItem.EditorType = typeof(SliderEditor);
						propertyItem.Attributes = new SliderValueControlAttributes (2, 0f, 1f, false);
					} else if (pp["FieldType"].Value == 5) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValFloat3"]);
						propertyItem.EditorType = typeof(SliderEditor);
						propertyItem.Attributes = new SliderValueControlAttributes (3, 0f, 1f, false);
						propertyItem.Visible = true;
					} else if (pp["FieldType"].Value == 6) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValFloat4"]);
						propertyItem.EditorType = typeof(SliderEditor);
						propertyItem.Attributes = new SliderValueControlAttributes (4, 0f, 1f, false);
						propertyItem.Visible = true;
					} else if (pp["FieldType"].Value == 7) {
						// Colours reuse the float keys: RGB reads ValFloat3 and RGBA reads
						// ValFloat4, but with a ColorEditor instead of a slider.
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp["ValFloat3"]);
						propertyItem.EditorType = typeof(ColorEditor);
						propertyItem.Visible = true;
					} else if (pp["FieldType"].Value == 8) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValFloat4"]);
						propertyItem.EditorType = typeof(ColorEditor);
						propertyItem.Visible = true;
					} else if (pp["FieldType"].Value == 2) {
						propertyItem = HBOProperties.BuildPropertyItem(pp["FieldName"].Value, pp ["ValStr"]);
					}
					// A code with no branch leaves propertyItem null, so that field is not shown.
					if (propertyItem != null)
						properties.Add (propertyItem);
				}
			}
			// The grid's selected object is replaced by the new list on each call.
			_PG.SelectedObject = properties;
		}




	}
}
