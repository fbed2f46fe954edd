/*
 * Picks a value editor for a property item. An editor type set on the item wins and is built by
 * reflection with the item as its only constructor argument. Otherwise the property's declared
 * type is tested against a fixed sequence of checks: bool, float, int and uint vectors, string,
 * then any other value type. A string editor is the fallback.
 */
using System;

namespace HHTools
{
    public static class EditorService
    {        
        public static ValueEditorBase GetEditor(PropertyItem propertyItem)
        {
            if (propertyItem == null)
            {
                throw new ArgumentNullException("propertyItem");
            }                                         

            // Use the given editor type.
            var editorType = propertyItem.EditorType;
            if (editorType != null)
            {
                // Activator looks for a constructor that takes the item as its single argument. If
                // the object it creates is not a ValueEditorBase, the as cast yields null, and
                // that null is returned without trying the type checks below.
                return Activator.CreateInstance(editorType, new[] { propertyItem }) as ValueEditorBase;
            }

            Type valueType = propertyItem.PropertyType;

            // Get editor for underlying property type
            var editor = GetEditor(valueType, propertyItem);

            // Go up the inheritance tree
            while (editor == null && valueType.BaseType != null)
            {
                valueType = valueType.BaseType;
                editor = GetEditor(valueType, propertyItem);
            }

            return editor;
        }

        /// <summary>
        /// Returns true only for the eleven built-in integral and floating-point types listed;
        /// char, bool, enums and nullable forms all return false.
        /// </summary>
        public static bool IsNumeric(Type valueType)
        {
            if (valueType != typeof(byte) && 
                valueType != typeof(short) &&
                valueType != typeof(int) &&
                valueType != typeof(long) &&
                valueType != typeof(sbyte) &&
                valueType != typeof(ushort) &&
                valueType != typeof(uint) &&
                valueType != typeof(ulong) &&
                valueType != typeof(decimal) &&
                valueType != typeof(double) &&
                valueType != typeof(float))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first matching check wins. A class deriving from one of the three vector bases gets
        /// a VectorEditor before the string checks are reached, while a vector with another element
        /// type, such as double, matches none of them and falls through to the final default.
        /// </summary>
        public static ValueEditorBase GetEditor(Type propertyType, PropertyItem property)
        {
            if (typeof(bool).IsAssignableFrom(propertyType))
            {
                return new BooleanEditor(property);
            }
            if (typeof(bool).IsAssignableFrom(propertyType))
            {
                return new BooleanEditor(property);
            }
            if (typeof(HHBaseObjectVector<float>).IsAssignableFrom(propertyType))
            {
                return new VectorEditor(property);
            }
            if (typeof(HHBaseObjectVector<int>).IsAssignableFrom(propertyType))
            {
                return new VectorEditor(property);
            }
            if (typeof(HHBaseObjectVector<uint>).IsAssignableFrom(propertyType))
            {
                return new VectorEditor(property);
            }
            // if it's a string, make it editable as well
            if (typeof(string).IsAssignableFrom(propertyType))
            {
                return new StringEditor(property, false);
            }
            // Any struct lands here. For example, int yields a string editor passed true, while an
            // enum or DateTime is passed false.
            if (typeof(ValueType).IsAssignableFrom(propertyType))
            {
                return new StringEditor(property, IsNumeric(propertyType));
            }

            // If we don't know, default to string editor
            return new StringEditor(property, false);
        }
    }
}
