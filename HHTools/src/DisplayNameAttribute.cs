/*
 * Attribute holding a property's display name, allowed once per property and inherited by
 * overrides.
 */
using System;

namespace HHTools
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DisplayNameAttribute : Attribute
    {
        public string DisplayName { get; private set; }

        public DisplayNameAttribute(string displayName)
        {
            // Empty strings are rejected as well, with ArgumentNullException.
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            DisplayName = displayName;
        }
    }
}
