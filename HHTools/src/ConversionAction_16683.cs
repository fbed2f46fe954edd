/*
 * Renames two fields in pack resource files by giving the base replacer two literal substitutions,
 * which it applies in order to every file with a listed extension under the pack.
 */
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

        /// <summary>
        /// Each old text ends with " = ", so only assignments change: "AnimClip = 3" becomes
        /// "AnimResource = 3", while a bare "AnimClip" stays as it is.
        /// </summary>
        public override ReplacementTags[] GetReplacements()
        {
            // Only FluidFriction becomes Drag; SolidFriction is obsolete and is not carried into
            // Drag.
            return new ReplacementTags[]
            {
                new ReplacementTags("AnimClip = ", "AnimResource = "),
                new ReplacementTags("FluidFriction = ", "Drag = ")
            };
        }

        public override String Description()
        {
            return "    Sampler animtrack : Renamed the field 'AnimClip' to 'AnimResource'\n    Physics evolver : Removed obsolete 'SolidFriction', and renamed 'FluidFriction' to 'Drag'";
        }

    }
}
