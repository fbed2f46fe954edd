using System;
using System.Collections.Generic;
using System.Linq;

namespace HHTools
{
    /// <summary>
    /// Builds the property grid rows of base objects: one PropertyItem per field. An edit goes
    /// through Setter to the field(s), a reset through ResetValue; changes coming from the field
    /// come back through its Notifiers and VisibilityUpdaters, which PropertyItem.Dispose removes.
    /// </summary>
    public static class HBOProperties
    {
        public static List<PropertyItem> BuildPropertyItems(HHBaseObject obj)
        {
            return obj.Fields.Select(f => BuildPropertyItem(f.Name, f, null)).ToList();
        }

        /// <summary>
        /// Only the fields that every object has, with the same value type, are listed; an edit
        /// is written to all of them.
        /// </summary>
        public static List<PropertyItem> BuildPropertyItemsFromObjs(List<HHBaseObject> objs)
        {
            return HHBaseObject.GetCommonFields(objs).Select(kv => BuildPropertyItem(kv.Key, kv.Value[0], kv.Value)).ToList();
        }

        public static PropertyItem BuildPropertyItem(string displayName, HHBaseObjectField field)
        {
            return BuildPropertyItem(displayName, field, null);
        }

        static PropertyItem BuildPropertyItem(string displayName, HHBaseObjectField field, List<HHBaseObjectField> commonFields)
        {
            object value = field.Value;
            PropertyItem item = new PropertyItem(value != null ? value.GetType() : typeof(object), value, displayName);
            if (field.Category != null)
                item.Category = field.Category;
            item.Description = field.Description;
            item.ReferenceField = field;
            item.CommonReferenceFields = commonFields;
            item.EditorType = EditorTypeOf(field, item.PropertyType);

            List<HHBaseObjectField> targets = commonFields ?? new List<HHBaseObjectField> { field };
            item.Setter = v =>
            {
                bool done = true;
                foreach (HHBaseObjectField f in targets)
                    done &= f.SetNewValue(v);
                return done;
            };
            item.ResetValue = () => targets.All(f => f.OnResetValue());

            field.Notifiers += item.UpdateFromSource;
            field.VisibilityUpdaters += item.UpdateVisibility;
            item.UpdateVisibility(field.Visibility);
            return item;
        }

        /// <summary>
        /// EditorService picks by value type alone; what only the field tells (a GTT index, links,
        /// a list of strings) picks the editor here. Null leaves the choice to EditorService.
        /// </summary>
        static Type EditorTypeOf(HHBaseObjectField field, Type valueType)
        {
            if (field.IsGTT)
                return typeof(GTTString);
            if (valueType == typeof(HHBaseObjectVector<string>))
                return typeof(ArrayStringEditor);
            if (valueType == typeof(HHBaseObjectArrayLink))
                return typeof(ArrayLinksEditor);
            if (valueType == typeof(HHBaseObjectLink))
                return typeof(ResourceLinkEditor);
            return null;
        }
    }
}
