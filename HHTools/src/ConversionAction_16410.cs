/*
 * Renames the flipbook properties TextureID, FirstTextureID and LastTextureID to their Frame forms
 * in the pack's resource files through the inherited replacement. The first rule includes the
 * opening quote, so it matches only "TextureID = " followed by a quote; the other two match
 * whatever value follows.
 */
using System;
using System.Linq;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_16410 : ConversionActionHboFileReplacer
    {

        #region Constructors

        public ConversionAction_16410()
            : base(1, 5, 2, 16410)
        {
        }
        
        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            return new ReplacementTags[]
            {
                new ReplacementTags("TextureID = \"", "OutputFrameID = \""),
                new ReplacementTags("FirstTextureID = ", "FirstFrameID = "),
                new ReplacementTags("LastTextureID = ", "LastFrameID = "),
            };
        }

        public override String Description()
        {
            return "    Renamed properties of the evolver flipbook from '*Texture*' to '*Frame*'";
        }

    }
}
