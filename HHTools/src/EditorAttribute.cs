/*
 * Marks a property with the name of the editor type to use for it. The name is given either as a
 * string or as a Type, whose assembly-qualified name is stored, and two attributes are equal when
 * those names match.
 */
using System;

namespace HHTools
{
    // Attribute that indicate editor to use.
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class EditorAttribute : Attribute
    {
        public EditorAttribute(string typeName)
        {
            // An empty name is rejected as well as null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            EditorTypeName = typeName;
        }

        public EditorAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            EditorTypeName = type.AssemblyQualifiedName;
        }

        public string EditorTypeName
        {
            get;
            private set;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            var attr = obj as EditorAttribute;
            // The stored names are compared as ordinal strings, so a short type name and the
            // assembly-qualified name of the same type count as different editors.
            return attr != null && attr.EditorTypeName == EditorTypeName;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
