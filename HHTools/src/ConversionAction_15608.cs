/*
 * Supplies four class-name renames for particle curve samplers, animation tracks and clips, and
 * particle effects. The inherited OnProcess applies them to every file with a listed extension
 * throughout the pack tree. Each rename is a plain substring replacement, so it also changes any
 * longer identifier that contains the old name.
 */
using System;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_15608 : ConversionActionHboFileReplacer
    {

        #region Constructors

        public ConversionAction_15608()
            : base(1, 4, 1, 15608)
        {
        }

        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            return new ReplacementTags[]
            {
                new ReplacementTags("CParticleStreamFunctionSampleArray", "CParticleSamplerCurve"),
                new ReplacementTags("CEntityAnimation", "CAnimationTrack"),
                new ReplacementTags("CSceneAnimation", "CAnimationClip"),
                new ReplacementTags("CParticleSystemFactory", "CParticleEffect"),
            };
        }

        public override String Description()
        {
            return "    Renamed curve sampler objects, animation tracks and particle effect objects";
        }

    }
}
