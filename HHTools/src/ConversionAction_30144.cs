/*
 * Renames and removes mesh bake settings inside each COvenBakeConfig_Mesh block of every .pkcf
 * file under a folder. OnProcess hands each file to the inherited UpdateFile_HBOVersioned, which
 * calls the UpgradeFileTxt_HBO override here. The override rebuilds the text from the unchanged
 * gaps and the edited config blocks. A file without "COvenBakeConfig_Mesh" is returned as it is.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using HHTools.Utils;
using HHTools.Resources;
using System.Windows.Forms;

namespace HHTools
{
    public class ConversionAction_30144 : ConversionAction
    {
        public ConversionAction_30144()
            : base(1, 10, 0, 30144, true)
        { }

        public override string Description()
        {
            return "    Mesh importer/baker : Renamed following properties:\n    - 'Animation' --> 'ImportAnimation'\n    - 'Skeleton' --> 'ImportSkeleton'\n    - 'Geometry' --> 'ImportGeometry'\n    - 'Vertices' --> 'Positions'";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bRet = true;
                foreach (string sFile in Directory.EnumerateFiles(basePath, "*.pkcf", SearchOption.AllDirectories))
                {
                    string sFileConv = sFile.Replace("\\", "/");
                    bRet &= UpdateFile_HBOVersioned(sFileConv, logger);
                }
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        Regex _RxMeshConfig = null;

        // Mesh config parameters update
        protected override String UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger)
        {
            // Speed test
            if (!fileTxt.Contains("COvenBakeConfig_Mesh"))
                return fileTxt;

            String convertedTxt = fileTxt;

            if (_RxMeshConfig == null)
            {
                // A block runs from a line starting with COvenBakeConfig_Mesh, lazily across
                // lines, to the first '}' followed by a character other than ';', that character
                // included. The (?m) inline option repeats the Multiline flag.
                Regex rx = new Regex(@"(?m)^COvenBakeConfig_Mesh(?:\n|\r\n|.)*?{*}[^;]",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxMeshConfig = rx;
            }

            MatchCollection configMatches = _RxMeshConfig.Matches(convertedTxt);
            if (configMatches.Count > 0)
            {
                String replacementText = "";
                int configLastAddedPosition = 0;
                foreach (Match configMatch in configMatches)
                {
                    int thisOldStart = configMatch.Index;
                    // Copies the untouched text between the previous block and this one, using
                    // positions in the original text.
                    replacementText += convertedTxt.Substring(configLastAddedPosition, thisOldStart - configLastAddedPosition);
  
                    String configMatchText = configMatch.Value;

                    // Replace keywords
                    configMatchText = configMatchText.Replace("\tAnimation =", "\tImportAnimation =");
                    // Keys are renamed only when preceded by a tab and followed by exactly " =",
                    // so "\tVertices = 3;" becomes "\tPositions = 3;" while lines with other
                    // spacing are left alone.
                    configMatchText = configMatchText.Replace("\tSkeleton =", "\tImportSkeleton =");
                    configMatchText = configMatchText.Replace("\tGeometry =", "\tImportGeometry =");
                    configMatchText = configMatchText.Replace("\tVertices =", "\tPositions =");

                    // Remove old parameters
                    configMatchText = Regex.Replace(configMatchText, @"^\s*(ResourcePath|ResourceRootDirectory|OutputPkmmPath|BlendShapes|CustomStreams|BoundarySmooth|BoundaryAutoDetect|Skinning)\s*=\s*\S+\s*;\s*^", "", RegexOptions.Multiline | RegexOptions.Compiled);

                    // Save updated value
                    replacementText += configMatchText;
                    // The deletion above removes each listed setting from the start of its line
                    // through ';' and the whitespace up to the next line start, so "\tSkinning =
                    // true;\n" vanishes whole. The next copy resumes right after the original
                    // match.
                    configLastAddedPosition = thisOldStart + configMatch.Value.Length;
                }

                // Add everything that didn't match
                replacementText += convertedTxt.Substring(configLastAddedPosition, convertedTxt.Length - configLastAddedPosition);

                // Final file assembly
                convertedTxt = replacementText;
            }

            // When no block matches, the text is returned as it came in.
            return convertedTxt;
        }
    }
}
