/*
 * Switches particle shape samplers that sample a mesh volume to surface sampling in every .pkfx
 * file under a folder. OnProcess passes each file, with a fixed Version value, to the inherited
 * UpdateFile_HBOVersioned, which calls the UpgradeFileTxt_HBO override here. The override matches
 * all CParticleSamplerShape and CShapeDescriptor blocks in the original text. For each sampler set
 * to Volume, it looks up the descriptor named by the sampler's Shape field, and changes the
 * dimensionality to Surface only when that descriptor is a mesh.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using HHTools.Utils;
using HHTools.Resources;

namespace HHTools
{
    public class ConversionAction_30644 : ConversionAction
    {
        public ConversionAction_30644()
            : base(1, 10, 0, 30644, true)
        { }

        public override string Description()
        {
            return "    Volume mesh sampler : Forced to 'Surface' mode to avoid behavior change since v1.9 and below.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bRet = true;
                foreach (string sFile in Directory.EnumerateFiles(basePath, "*.pkfx", SearchOption.AllDirectories))
                {
                    string sFileConv = sFile.Replace("\\", "/");
                    Version fileRevision = new Version(1, 10, 7, 31984); // Affects *.pkfx files only
                    bRet &= UpdateFile_HBOVersioned(sFileConv, logger, fileRevision);
                }
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        Regex _RxSampler = null;
        Regex _RxDescs = null;

        // Sampleshape update
        protected override String UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            if (_RxSampler == null)
            {
                // Both block patterns end at the first '}' followed by a character other than ';',
                // and that character stays in the match.
                Regex rx = new Regex(@"^CParticleSamplerShape\s?\S+\s*{.*?}(?<endchar>[^;])",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxSampler = rx;
            }
            if (_RxDescs == null)
            {
                Regex rx = new Regex(@"^CShapeDescriptor\s?\S+\s*{.*?}(?<endchar>[^;])",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxDescs = rx;
            }

            string convertedTxt = "";
            int firstNotConvertedChar = 0;
            MatchCollection samplerMatches = _RxSampler.Matches(fileTxt);
            // Descriptors are matched once on the original text and searched again for every
            // sampler; sampler edits never change them.
            MatchCollection shapeDescMatches = _RxDescs.Matches(fileTxt);
            foreach (Match m in samplerMatches)
            {
                convertedTxt += fileTxt.Substring(firstNotConvertedChar, m.Index - firstNotConvertedChar);
                firstNotConvertedChar = m.Index;

                string matchStr = m.Value;

                // Find sample shape dimensionality
                string keyDim = "SampleDimensionality = Volume;";
                string keyDimNew = "SampleDimensionality = Surface;";
                // Only the exact text "SampleDimensionality = Volume;", with single spaces, is
                // recognised.
                if (matchStr.Contains(keyDim))
                {
                    // Find shape name
                    string shapeNameField = "Shape = \"";
                    // For Shape = "Cube", the name is the text between the opening quote and the
                    // next quote, here Cube.
                    int shapeNameFieldPos = matchStr.IndexOf(shapeNameField);
                    
                    if (shapeNameFieldPos >= 0)
                    {
                        int shapeNameBeginPos = shapeNameFieldPos + shapeNameField.Length;
                        int shapeNameEndPos = matchStr.IndexOf("\"", shapeNameBeginPos);
                        // shapeNameEndPos is either -1 or past the opening quote, so this test
                        // only rules out a missing closing quote.
                        if (shapeNameEndPos > 0)
                        {
                            // Check that the referenced shape is a mesh
                            string shapeName = matchStr.Substring(shapeNameBeginPos, shapeNameEndPos - shapeNameBeginPos);

                            bool bIsMesh = false;
                            foreach (Match shapeDescM in shapeDescMatches)
                            {
                                // The first descriptor whose text contains the name anywhere
                                // decides. If it lacks "ShapeType = MESH;", the sampler stays
                                // Volume; otherwise it becomes Surface. If no descriptor contains
                                // the name, nothing changes.
                                if (shapeDescM.Value.Contains(shapeName))
                                {
                                    if (!shapeDescM.Value.Contains("ShapeType = MESH;"))
                                    {
                                        // No need to keep looking for the shape in the following matches in this case since we found it but have a non-mesh
                                        break;
                                    }
                                    else
                                    {
                                        bIsMesh = true;
                                        break;
                                    }
                                }
                            }

                            if (bIsMesh)
                            {
                                matchStr = matchStr.Replace(keyDim, keyDimNew);
                            }
                        }

                        
                    }
                }

                convertedTxt += matchStr;
                // Advances by the original match length, because the replacement makes the block
                // one character longer ("Surface" against "Volume").
                firstNotConvertedChar += m.Value.Length;
            }

            convertedTxt += fileTxt.Substring(firstNotConvertedChar, fileTxt.Length - firstNotConvertedChar);
            return convertedTxt;
        }
    }
}
