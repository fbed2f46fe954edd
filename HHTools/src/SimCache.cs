/*
 * Plain data records for a simulation cache, with no behavior of their own. SimCacheField
 * describes one cached field by name, channel count, integer and low-precision flags and
 * visibility, and starts valid with a RefCount of 1. SimCacheFrame holds a frame's particle count
 * and timestamp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HHTools
{
    public class SimCacheField
    {
        public SimCacheField(string name, int channelCount, bool isInt, bool isLowPrecision, Visibility fieldVisibility)
        {
            Name = name;
            ChannelCount = channelCount;
            IsInt = isInt;
            IsValid = true;
            IsLowPrecision = isLowPrecision;
            FieldVisibility = fieldVisibility;
            RefCount = 1;
        }

        public string Name;
        public int ChannelCount;
        public int RefCount;
        public bool IsInt;
        public bool IsLowPrecision;
        public bool IsValid;
        public Visibility FieldVisibility;
    }

    public class SimCacheFrame
    {
        public SimCacheFrame()
        {
        }

        public int ParticleCount;
        public float Timestamp;
    }
}
