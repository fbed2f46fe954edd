/*
 * Declares the sound resource type for .mp3, .wav and .ogg files, highlighted cadet blue, with
 * base visibility and categories. The parameterless constructor passes init false.
 */
using System.Windows;

namespace HHTools.Resources
{
    public class ResourceType_Sound : AbstractResourceType
    {
        public ResourceType_Sound(bool init) : base(init)
        {
            ResourceType = EResourceType.Sound;
            HighLightColor = System.Windows.Media.Colors.CadetBlue;
        }

        public ResourceType_Sound() : this(false)
        {}
        
        public override void InitializeDefaultSettings()
        {
            SupportedExtensions.Add(".mp3");
            SupportedExtensions.Add(".wav");
            SupportedExtensions.Add(".ogg");

            base.InitializeDefaultSettings();
        }
    }
}
