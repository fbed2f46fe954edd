using System;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_16683 : ConversionActionHboFileReplacer
    {

        #region Constructors

        public ConversionAction_16683()
            : base(1, 5, 2, 16683)
        {
        }

        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            // Both friction fields map to Drag, so a file that had both ends up with two Drag
            // entries.
            return new ReplacementTags[]
            {
                new ReplacementTags("AnimClip = ", "AnimResource = "),
                new ReplacementTags("SolidFriction = ", "Drag = "),
                new ReplacementTags("FluidFriction = ", "Drag = ")
            };
        }

        public override String Description()
        {
            return "    Sampler animtrack : Renamed the field 'AnimClip' to 'AnimResource'\n    Physics evolver : Removed obsolete 'SolidFriction', and renamed 'FluidFriction' to 'Drag'";
        }

    }
}
