/*
 * Declares the structs and enums that describe editor fields, source spans, time control, units,
 * axes and CPU features. Sequential layout with Pack = 8 fixes field order and alignment, which
 * matters when these structs are exchanged with native memory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HHTools.Editors
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SFieldProperties
    {
        /// <summary>
        /// These three members are raw pointers rather than strings, so reading their text takes an
        /// explicit Marshal call.
        /// </summary>
        public IntPtr FieldName;
        public IntPtr FieldType;
        public IntPtr BaseObject;
        public uint StorageSize;
        /// <summary>
        /// The flags are bytes rather than bool, so each takes exactly one byte in the layout;
        /// treat nonzero as set.
        /// </summary>
        public byte IsUsed, IsSpawnContant, IsEvolveContant, IsEditable, IsVirtual, IsPrivate, IsSimCacheField, EnableSimCacheLerp, TransformFilter;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct SSourceSpanProperties
{
    /// <summary>
    /// Offset and span are unsigned, so neither can be negative.
    /// </summary>
    public uint StartOffset;
    public uint Span;

    public int ValueInt;
    public float ValueFloat;

    public byte IsIntType;
}

namespace HHTools.Editors
{
    /// <summary>
    /// Pause is zero, the absence of every flag, so HasFlag(Pause) is always true; test for it with
    /// equality instead. The other modes are single bits that can be combined, e.g. Play | Forward
    /// = 5.
    /// </summary>
    [Flags]
    public enum TimeControlMode : byte
    {
        Pause = 0,
        Play = 1 << 0,
        Backward = 1 << 1,
        Forward = 1 << 2,

        SeekBegin = 1 << 3,
        SeekEnd = 1 << 4
    }
}

namespace HHTools
{
    /// <summary>
    /// Explicit values keep the numbers fixed even if members are reordered.
    /// </summary>
    public enum EHHBaseObjectFieldVisibility : int
    {
        Field_Visible = 0,
        Field_Frozen = 1,
        Field_Invisible = 2
    }

    public enum EHHBaseObjectFieldCaracs : int
    {
        FieldCaracs_None,
        FieldCaracs_ResourceEffect,
        FieldCaracs_ResourceTexture,
        FieldCaracs_ResourceTextureAtlas,
        FieldCaracs_ResourceFont,
        FieldCaracs_ResourceVectorField,
        FieldCaracs_ResourceMesh,
        FieldCaracs_ResourceAlembic,
        FieldCaracs_ResourceVideo,
        FieldCaracs_ResourceSound,
        FieldCaracs_ResourceSimCache,
        FieldCaracs_Path,
        FieldCaracs_ExternalLink,
        FieldCaracs_Color,
        FieldCaracs_Hex,
        FieldCaracs_Slider,
        FieldCaracs_TextBuffer
    }

    public enum ESurfaceCombine : int
    {
        Combine_Average = 0,
        Combine_Multiply = 1,
        Combine_Min = 2,
        Combine_Max = 3
    }

    public enum ESurfaceCombine2 : int
    {
        Combine_Average = 0,
        Combine_Multiply = 1,
        Combine_Min = 2,
        Combine_Max = 3
    }

    public enum HardwarePreset : int
    {
        Custom = 0,
        Desktop = 1,
        Console = 2,
        Mobile =3
    }

    public enum EUnitSystem : int
    {
        Unit_Millimeter, Unit_Centimeter, Unit_Decimeter, Unit_Meter, Unit_Kilometer, Unit_Inch, Unit_Foot,
        Unit_Yard, Unit_Mile
    }

    public enum EAxisSystem : int
    {
        Axis_RightHand_Y_Up = 0,
        Axis_RightHand_Z_Up, Axis_LeftHand_Y_Up, Axis_LeftHand_Z_Up
    }

    /// <summary>
    /// Bit 6 is unused: AVX1 starts at 1 &lt;&lt; 7 = 128, so SSE2 | AVX2 is 1 + 256 = 257.
    /// </summary>
    [Flags]
    public enum CPUFlags : int
    {
        SSE2 = 1 << 0,
        SSE4 = 1 << 1,
        CLMUL = 1 << 2,
        BMI2 = 1 << 3,
        F16C = 1 << 4,
        FMA = 1 << 5,
        AVX1 = 1 << 7,
        AVX2 = 1 << 8,
        AVX512 = 1 << 9
    }
}
