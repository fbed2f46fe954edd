/*
 * Wraps a material object as a node in the mesh editor and shows its fields in a property grid.
 * RefreshProperties reads the object's "Fields" array and sorts it by name. It then maps each
 * field's numeric FieldType to a property item bound to the matching value member, with slider
 * editors for float vectors and color editors for colors. The node refuses every dropped node and
 * empties its child list when FillProperties runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools.Editors
{
    public class MaterialNode : MeshNode
    {
        public override string NodeType()
        {
            return "Material";
        }
        public override String NodeName()
        {
            return "Resource";
        }
        /// <summary>
        /// Members take the default values 0 to 8 in order, so Texture is 0, String is 2, Float3 is
        /// 5 and ColorRGBA is 8; these are the raw numbers RefreshProperties compares FieldType
        /// against.
        /// </summary>
        public enum EFieldTypeGTTID
        {

            GTTID_Type_Texture,
            GTTID_Type_TextureSampler,
            GTTID_Type_String,
            GTTID_Type_Float,
            GTTID_Type_Float2,
            GTTID_Type_Float3,
            GTTID_Type_Float4,
            GTTID_Type_ColorRGB,
            GTTID_Type_ColorRGBA,
            __MaxFieldTypes

        };
        protected override System.Windows.Media.Brush GetDefaultBackgroundColor()
        {
            // An ARGB string with alpha FF, giving an opaque light gray behind the node.
            return (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFEFEFEF");
        }

        /// <summary>
        /// RefreshProperties returns null while BaseObject is null.
        /// </summary>
        public MaterialNode(MeshEditor ed, MeshNode parent,HHBaseObject l) : base(ed, parent)
        {
            BaseObject = l;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }

        public override Panel RefreshProperties()
        {


            if (BaseObject != null)
            {
                // "Fields" is read without a check once BaseObject is set.
                HHBaseObjectArrayLink fields = BaseObject["Fields"].Value;
                // Sorts in place before the loop, so the item list is built in field-name order.
                fields.OrderByFieldName();
                var propertyObject = new List<PropertyItem>();
                // Links whose BaseObject is null add no item.
                foreach (HHBaseObjectLink myfield in fields)
                {
                    HHBaseObject field = myfield.BaseObject;
                    if (field != null)
                    {
                        PropertyItem item = null;
                        // The dynamic cast lets the stored value be compared with an int literal;
                        // each branch then binds the item to the one value member that suits that
                        // type.
                        if (((dynamic)field)["FieldType"].Value == 0)
                        {
                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValTexturePath"]);
                            item.Category = "Textures";
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 3)
                        {
                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat"]);
                            item.EditorType = typeof(SliderEditor);
                            // The first argument matches the component count, which is 1, 2, 3 and
                            // 4 across the float branches; each slider spans 0.0 to 1.0.
                            SliderValueControlAttributes attr = new SliderValueControlAttributes(1, 0.0f, 1.0f, false, false);
                            item.Attributes = attr;                           
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 4)
                        {

                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat2"]);
                            item.EditorType = typeof(SliderEditor);
                            item.Attributes = new SliderValueControlAttributes(2,0.0f,1.0f,false,false);
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 5)
                        {

                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat3"]);
                            item.EditorType = typeof(SliderEditor);
                            item.Attributes = new SliderValueControlAttributes(3,0.0f,1.0f,false,false);
                            item.Visible = true;
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 6)
                        {

                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat4"]);
                            item.EditorType = typeof(SliderEditor);
                            item.Attributes = new SliderValueControlAttributes(4,0.0f,1.0f,false,false);
                            item.Visible = true;
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 7)
                        {
                            // ColorRGB reads the same ValFloat3 member as Float3 but uses
                            // ColorEditor, and ColorRGBA does the same with ValFloat4.
                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat3"]);
                            item.EditorType = typeof(ColorEditor);
                            item.Visible = true;
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 8)
                        {
                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValFloat4"]);
                            item.EditorType = typeof(ColorEditor);
                            item.Visible = true;
                        }
                        else
                        if (((dynamic)field)["FieldType"].Value == 2)
                        {
                            // String fields keep the default editor chosen by BuildPropertyItem.
                            item = HBOProperties.BuildPropertyItem(field["FieldName"].Value, field["ValStr"]);
                        }


                        // TextureSampler (1), and any value outside 0 to 8, matches no branch, so
                        // item stays null and the field is left out of the grid.
                        if (item != null)
                        {
                            propertyObject.Add(item);

                        }
                    }
                }
                // The grid receives the item list itself as its selected object.
                return new PropertyGrid() { SelectedObject = propertyObject };
            }
            return null;
        }
        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {

            // Returning false rejects any node dropped here, whatever the index.
            return false;
        }

        public override void FillProperties()
        {
            // Fields appear only in the property grid, so this node keeps no child nodes.
            Childs.Clear();
        }

    }
}
