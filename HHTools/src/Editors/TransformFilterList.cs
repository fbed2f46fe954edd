/*
 * Holds the four transform filter names in a fixed order and turns a filter name or index into an
 * icon resource key.
 */
using System;
using System.Collections.Generic;

namespace HHTools.Editors
{
    public class TransformFilterList : List<string>
    {
        /// <summary>
        /// Shared instance that the name-based Icon overload searches.
        /// </summary>
        public static TransformFilterList List = new TransformFilterList();

        public TransformFilterList()
        {
            Add("none");
            Add("translate");
            Add("rotate");
            Add("full");
        }

        /// <summary>
        /// For example, Icon(3, true) gives "Field_TransformFilter_3_Disabled".
        /// </summary>
        public static string Icon(int id, bool disabled = false)
        {
            return "Field_TransformFilter_" + id.ToString() + (disabled ? "_Disabled" : "");
        }

        /// <summary>
        /// An unknown name makes IndexOf return -1, which gives "Field_TransformFilter_-1".
        /// </summary>
        public static string Icon(string name, bool disabled = false)
        {
            return Icon(List.IndexOf(name), disabled);
        }
    }
}
