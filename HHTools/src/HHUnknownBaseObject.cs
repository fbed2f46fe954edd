/*
 * Holds a name, a type string and a position as plain settable properties; nothing in it checks or
 * changes the values it is given.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace HHTools {
    public class HHUnknownBaseObject {
        public string Name { get; set; }
        public string Type { get; set; }
        public Point Position { get; set; }

        public HHUnknownBaseObject(string name, string type, Point position) {
            Name = name;
            Type = type;
            Position = position;
        }
    }
}
