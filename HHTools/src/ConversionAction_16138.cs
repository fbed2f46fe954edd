/*
 * Turns the boolean InheritInitialVelocity values in the pack's resource files into float
 * literals, true to 1.0 and false to 0.0, through the inherited recursive replacement. The match
 * includes " = " and the semicolon, so a line written "InheritInitialVelocity=true;" is left as it
 * is.
 */
using System;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_16138 : ConversionActionHboFileReplacer
    {

        #region Constructors

        public ConversionAction_16138()
            : base(1, 5, 2, 16138)
        {
        }

        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            return new ReplacementTags[]
            {
                new ReplacementTags("InheritInitialVelocity = true;", "InheritInitialVelocity = 1.0000000e+000;"),
                new ReplacementTags("InheritInitialVelocity = false;", "InheritInitialVelocity = 0.0000000e+000;"),
            };
        }

        public override String Description()
        {
            return "    'InheritInitialVelocity' in spawners is now a float value between '0.0' and '1.0' instead of 'true' or 'false'";
        }

    }
}
