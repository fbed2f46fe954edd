// Stand-in for the native engine bridge: the field lists of a particle layer and of a spatial
// layer, which the Fields panels ask of the particle editor's object (LayerFieldsHelper). The
// engine answers from the declarations that the descriptor's list field links, one SFieldProperties
// each in the caller's array, then calls the caller back with the count.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using HHTools;
using HHTools.Editors;

namespace HHBridge
{
    public static partial class ObjectStore
    {
        delegate void FillFieldsCall(IntPtr descriptor, IntPtr fields, IntPtr notify);

        // The caller reads the names after the call: each string is kept, once.
        static readonly Dictionary<string, IntPtr> s_Ansi = new Dictionary<string, IntPtr>();

        /// <summary>Parent fields are virtual: they take no storage in the layer.</summary>
        static void AddFieldCalls(HHBaseObject editor)
        {
            AddCall(editor, LayerFieldsHelper.k_HboMethod_Fields, new FillFieldsCall((d, f, n) => FillFields(d, f, n, LayerFieldsHelper.k_HboFieldName_Fields, false)));
            AddCall(editor, LayerFieldsHelper.k_HboMethod_ParentFields, new FillFieldsCall((d, f, n) => FillFields(d, f, n, LayerFieldsHelper.k_HboFieldName_ParentFields, true)));
            AddCall(editor, LayerFieldsHelper.k_HboMethod_Spatial, new FillFieldsCall((d, f, n) => FillFields(d, f, n, LayerFieldsHelper.k_HboFieldName_Fields, false)));
        }

        /// <summary>
        /// Answered on the UI thread, after the field changes set before the call are read back
        /// there (Set), so the list holds them. The caller's array has room for 128.
        /// </summary>
        static void FillFields(IntPtr descriptor, IntPtr fields, IntPtr notify, string list, bool isVirtual)
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(() =>
            {
                HHBaseObject d = Objects().FirstOrDefault(o => o.NativeBaseObject == descriptor);
                List<HHBaseObject> declarations = d == null ? new List<HHBaseObject>()
                    : Links((object)d[list]["Value"]).Select(l => Find(l.BasebjectPath())).Where(o => o != null).Take(128).ToList();
                for (int i = 0; i < declarations.Count; i++)
                    Marshal.StructureToPtr(Properties(declarations[i], isVirtual), fields + i * Marshal.SizeOf<SFieldProperties>(), false);
                Marshal.GetDelegateForFunctionPointer<LayerFieldsHelper.NotifyDelegate>(notify)((uint)declarations.Count);
            }));
        }

        /// <summary>A declared field: used, dynamic and editable; u8 and i8 take a byte, int and float components four.</summary>
        static SFieldProperties Properties(HHBaseObject declaration, bool isVirtual)
        {
            HHBaseObjectField typeField = declaration["FieldType"];
            string type = Values(typeField)[(int)typeField["Value"]];
            char last = type[type.Length - 1];
            return new SFieldProperties
            {
                FieldName = Ansi((string)declaration["FieldName"]["Value"]),
                FieldType = Ansi(type),
                BaseObject = Ansi(declaration.CachedKey),
                StorageSize = type.EndsWith("8") ? 1u : 4u * (char.IsDigit(last) ? (uint)(last - '0') : 1u),
                IsUsed = 1,
                IsEditable = 1,
                IsVirtual = (byte)(isVirtual ? 1 : 0),
                EnableSimCacheLerp = (byte)((bool)declaration["EnableSimCacheLerp"]["Value"] ? 1 : 0),
                TransformFilter = Convert.ToByte(declaration["TransformFilter"]["Value"]),
            };
        }

        static IntPtr Ansi(string s)
        {
            IntPtr p;
            if (!s_Ansi.TryGetValue(s, out p))
                s_Ansi[s] = p = Marshal.StringToHGlobalAnsi(s);
            return p;
        }
    }
}
