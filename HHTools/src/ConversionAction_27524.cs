/*
 * Upgrades every .pkfx file under a folder to a new set of turbulence sampler parameters.
 * OnProcess walks the folder and hands each file to UpdateFile. UpdateFile reads the leading
 * "Version = ...;" statement and runs _Upgrade when the file has no such header or IsOlderVersion
 * reports it as older. It writes the result back with a new header, but only if the text changed.
 * _Upgrade finds each CParticleSamplerProceduralTurbulence block, reads the old values, strips the
 * old field lines and appends recomputed Wavelength, Strength, Lacunarity, Gain and, when needed,
 * GainMultiplier and TimeScale lines. Its regexes are built on first use and kept in fields for
 * later files.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

using HHTools.Utils;
using HHTools.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace HHTools
{
    public class ConversionAction_27524 : ConversionAction
    {
        public ConversionAction_27524()
            : base(1, 9, 0, 27524, true)
        { }

        public override string Description()
        {
            return "    Turbulences : New turbulence parameters, can be tweaked more easily. Removed 'UseNoiseDerivatives', now always on.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // A null or empty folder counts as failure, not as nothing to do.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bRet = true;
                // Results are combined with &=, so one failing file makes the action return false
                // while the remaining files are still processed. An exception from the enumeration
                // itself lands in the catch and also yields false.
                foreach (string sFile in Directory.EnumerateFiles(basePath, "*.pkfx", SearchOption.AllDirectories))
                {
                    // The path passed on, and quoted in the Gain warning, uses forward slashes
                    // only.
                    string sFileConv = sFile.Replace("\\", "/");
                    bRet &= UpdateFile(sFileConv, logger);
                }
                return bRet;
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
            }

            return false;
        }

        public bool UpdateFile(string filePath, IOutputLogger logger)
        {
            try
            {
                // Execute a command line, useful for exemple with p4 to check out the file if it is not writable
                RunCommandLineBeforeUpgrading(filePath);
                
                // The original text is kept in fileTxtOld so that a file _Upgrade leaves unchanged
                // is not rewritten.
                string fileTxtOld = System.IO.File.ReadAllText(filePath);
                string fileTxt = fileTxtOld;

                // Retrieve version number
                string sKeywordVersion = "Version";
                string sVersion = "";
                string sLine = "";
                // The header is taken to be everything before the first ';'. With whitespace
                // removed, its first seven characters must read "Version" and the part after '='
                // is the version string: "Version = 1.9.0.27000;" gives sVersion "Version" and
                // sLine "1.9.0.27000".
                int iSC = fileTxt.IndexOf(';');
                // If there is no ';', or the text starts with one, sVersion stays empty, which the
                // check below treats as a file without a header.
                if (iSC > 0)
                {
                    sLine = fileTxt.Substring(0, iSC);
                    sLine = Regex.Replace(sLine, @"\s+", "");
                    // If the first statement is shorter than seven characters once whitespace is
                    // removed, Substring throws. The catch below reports it and UpdateFile returns
                    // false.
                    sVersion = sLine.Substring(0, sKeywordVersion.Length);
                    int iEqual = sLine.IndexOf('=');
                    sLine = sLine.Substring(iEqual + 1, sLine.Length - iEqual - 1);
                }

                // IsOlderVersion receives the parsed version text, or an empty string when no
                // header was parsed.
                bool bOlder = IsOlderVersion(sLine);
                if (sVersion.CompareTo(sKeywordVersion) != 0 || bOlder) // the file is not up to date
                {
                    fileTxt = _Upgrade(filePath, fileTxt, logger);

                    // An unchanged file is left on disk as it was, old header included.
                    if (fileTxt != fileTxtOld)
                    {
                        // Rebuilds the header. Without a header, "Version = ...;" and a new line
                        // are prepended and all upgraded text is kept. With a header, everything
                        // up to and including the first ';' is dropped and replaced. iSC was
                        // measured on the original text, so this relies on every edit lying after
                        // the header's ';'.
                        fileTxt = "Version = " + VersionString() + ";" + (sVersion.CompareTo(sKeywordVersion) != 0 ? "\n" : "") + fileTxt.Substring(sVersion.CompareTo(sKeywordVersion) != 0 ? 0 : iSC+1);
                        WriteFile(filePath, fileTxt, logger);
                    }
                }
            }
            catch (Exception e)
            {
                NotifyException(e, logger);
                return false;
            }

            return true;
        }

        // Returns the value of the last match
        private float _GetLastMatchFloat(Regex rx, string str, float defaultValue)
        {
            // Each match's "value" group is parsed with the invariant culture, so "0.5" reads as
            // one half whatever the machine's locale. With no match, the default passes through
            // unchanged. A value float.Parse rejects throws up to UpdateFile's catch.
            MatchCollection mc = rx.Matches(str);
            foreach (Match m in mc)
            {
                string value = m.Groups["value"].ToString();
                // Each match overwrites the value, so the last assignment in the block wins.
                defaultValue = float.Parse(value, CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }
        /// <summary>
        /// Works like _GetLastMatchFloat but for booleans: bool.Parse accepts "true" or "false" in
        /// any letter case, and anything else throws.
        /// </summary>
        private bool _GetLastMatchBool(Regex rx, string str, bool defaultValue)
        {
            MatchCollection mc = rx.Matches(str);
            foreach (Match m in mc)
            {
                string value = m.Groups["value"].ToString();
                defaultValue = bool.Parse(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Compiled patterns cached on the instance; each is built on the first _Upgrade call and
        /// reused for every later file this instance handles.
        /// </summary>
        Regex _RxTurb = null;
        Regex _RxTimeScale = null;
        Regex _RxSpinVar = null;
        Regex _RxScale = null;
        Regex _RxStrength = null;
        Regex _RxLacunarity = null;
        Regex _RxGain = null;
        Regex _RxDerivative = null;

        // Turbulences
        private String _Upgrade(string filePath, string fileTxt, IOutputLogger logger)
        {
            if (_RxTurb == null)
            {
                // Matches one turbulence block: a line starting with the class name, an optional
                // space and a name, then, with Singleline letting '.' cross lines, lazily
                // everything up to the first '}' followed by a character other than ';'. That
                // character is captured as endchar and is part of the match.
                Regex rx = new Regex(@"^CParticleSamplerProceduralTurbulence\s?\S+\s*{.*?}(?<endchar>[^;])",
                    RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
                _RxTurb = rx;
            }
            if (_RxTimeScale == null)
            {
                // Each field pattern matches a whole "Name = value;" line including its line
                // break, so Replace with "" removes the line outright. Because the match is
                // leftmost and \s* crosses lines, blank lines just before the field are removed
                // with it.
                Regex rx = new Regex(@"^\s*TimeScale\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxTimeScale = rx;
            }
            if (_RxSpinVar == null)
            {
                Regex rx = new Regex(@"^\s*TimeRandomVariation\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxSpinVar = rx;
            }
            if (_RxScale == null)
            {
                // "^\s*Scale" only matches when Scale is the first word on its line, so a
                // TimeScale line is not caught here.
                Regex rx = new Regex(@"^\s*Scale\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxScale = rx;
            }
            if (_RxStrength == null)
            {
                Regex rx = new Regex(@"^\s*Strength\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxStrength = rx;
            }
            if (_RxLacunarity == null)
            {
                Regex rx = new Regex(@"^\s*Lacunarity\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxLacunarity = rx;
            }
            if (_RxGain == null)
            {
                Regex rx = new Regex(@"^\s*Gain\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxGain = rx;
            }
            if (_RxDerivative == null)
            {
                Regex rx = new Regex(@"^\s*UseNoiseDerivatives\s*=\s*(?<value>\S+);\s*(\n|\r\n)",
                    RegexOptions.Multiline | RegexOptions.Compiled);
                _RxDerivative = rx;
            }

            string convertedTxt = "";
            int firstNotConvertedChar = 0;
            // Rebuilds the text piece by piece: the untouched gap before each match is copied from
            // the original, then the rewritten block. firstNotConvertedChar holds positions in the
            // original fileTxt, because m.Index refers to it.
            MatchCollection mc = _RxTurb.Matches(fileTxt);
            foreach (Match m in mc)
            {
                convertedTxt += fileTxt.Substring(firstNotConvertedChar, m.Index - firstNotConvertedChar);
                firstNotConvertedChar = m.Index;

                // The rename is applied before any value is read, so _RxSpinVar finds the value
                // under either spelling.
                string matchTxt = m.Value;
                // Rename RandomTimeVariation --> TimeRandomVariation
                matchTxt = matchTxt.Replace("RandomTimeVariation", "TimeRandomVariation");

                // Read values for processing
                float iTimeScale = _GetLastMatchFloat(_RxTimeScale, matchTxt, 0);
                // Missing fields take the defaults given here. A missing UseNoiseDerivatives
                // counts as true, and a missing TimeScale reads as 0, which leaves TimeScale
                // untouched further down.
                float iSpinVariation = _GetLastMatchFloat(_RxSpinVar, matchTxt, 0.5f); // default value
                float iOldScale = _GetLastMatchFloat(_RxScale, matchTxt, 0.5f); // default value
                float iOldStrength = _GetLastMatchFloat(_RxStrength, matchTxt, 1.0f); // default value
                float iOldLacunarity = _GetLastMatchFloat(_RxLacunarity, matchTxt, 0.5f); // default value
                float iOldGain = _GetLastMatchFloat(_RxGain, matchTxt, 0.5f); // default value
                bool bOldDerivative = _GetLastMatchBool(_RxDerivative, matchTxt, true); // default value

                // The old lines are removed before the new ones are appended, so each parameter
                // appears only once in the block.
                matchTxt = _RxScale.Replace(matchTxt, "");
                matchTxt = _RxStrength.Replace(matchTxt, "");
                matchTxt = _RxLacunarity.Replace(matchTxt, "");
                matchTxt = _RxGain.Replace(matchTxt, "");
                matchTxt = _RxDerivative.Replace(matchTxt, "");
                // TimeScale is removed only when it is non-zero and TimeRandomVariation is 0. In
                // that case a converted value is appended at the end of the block; otherwise the
                // line stays as written.
                if (iTimeScale != 0.0f  && iSpinVariation == 0.0f)
                {
                    matchTxt = _RxTimeScale.Replace(matchTxt, "");
                }

                // New in this revision:
                float WavelengthNew = iOldScale;
                // Every new value is written later with format "e7" and the invariant culture, so
                // 0.25 appears as 2.5000000e-001 with a dot separator.
                float StrengthNew = 0.1f;
                float LacunarityNew = iOldLacunarity;
                float GainNew = iOldGain;
                float GainMultiplierNew = 1.0f;

                // New method (revision >= 27524): 
                if (bOldDerivative)
                {
                    // Worked example: Strength 1 and Scale 0.5 give 1 × 0.5 × 0.5 = 0.25, while
                    // Lacunarity and Gain are carried over unchanged.
                    StrengthNew = iOldStrength * iOldScale * iOldScale;
                }
                else // old method (revision < 27524):
                {
                    // Here Strength grows linearly with the old Scale (Strength 2 and Scale 0.5
                    // give 0.5), and Gain is divided by Lacunarity.
                    StrengthNew = iOldStrength * iOldScale * 0.5f;

                    GainNew = iOldGain / iOldLacunarity;
                    // A Gain above 1 is clamped to 1 and the excess is kept as GainMultiplier,
                    // with a warning. For example, Gain 0.8 and Lacunarity 0.5 give 1.6, written
                    // as Gain 1 and GainMultiplier 1.6. A Lacunarity of 0 gives infinity, or NaN
                    // when Gain is 0, instead of throwing.
                    if (GainNew > 1.0f)
                    {
                        logger.AddMessageLog(ELogSeverity.Warning, Revision.ToString(), "Turbulence out of bounds: Gain=" + GainNew.ToString("e3") + ", using unsafe 'GainMultiplier' in file \"" + filePath + "\"");

                        GainMultiplierNew = GainNew;
                        GainNew = 1.0f;
                    }
                }

                // Update converted string
                convertedTxt += matchTxt;
                // Advances by the original match length, since offsets refer to the original text.
                // The copied block still ends in '}' plus endchar; the next step cuts those two
                // characters so the new lines land inside the block, and both are appended again
                // afterwards.
                firstNotConvertedChar += m.Value.Length;

                // Remove last ');' before replacement
                convertedTxt = convertedTxt.Substring(0, convertedTxt.Length - 2);

				// Add the new parameters
				convertedTxt +=
                    "\tWavelength = " + WavelengthNew.ToString("e7", CultureInfo.InvariantCulture) + ";\n"
                    + "\tStrength = " + StrengthNew.ToString("e7", CultureInfo.InvariantCulture) + ";\n"
                    + "\tLacunarity = " + LacunarityNew.ToString("e7", CultureInfo.InvariantCulture) + ";\n"
                    + "\tGain = " + GainNew.ToString("e7", CultureInfo.InvariantCulture) + ";\n";

                // GainMultiplier is written only when the clamp above set it.
                if (GainMultiplierNew != 1.0f)
                    convertedTxt +=
                        "\tGainMultiplier = " + GainMultiplierNew.ToString("e7", CultureInfo.InvariantCulture) + ";\n";

                // The old TimeScale is divided by 2π, so 6.2831853 becomes 1.0.
                if (iTimeScale != 0.0f && iSpinVariation == 0.0f)
                {
                    // Convert and reinsert removed TimeScale
                    float NewRotationSpeed = iTimeScale / (2.0f * (float)Math.PI);

                    convertedTxt +=
                        "\tTimeScale = " + NewRotationSpeed.ToString("e7", CultureInfo.InvariantCulture) + ";\n";
                }

                convertedTxt += "}";

                // Add the closing char tonot destroy potential potential trailing and being bound data
                convertedTxt += m.Groups["endchar"].Value;
            }

            // Copies whatever follows the last match. With no turbulence block, the result equals
            // fileTxt and UpdateFile writes nothing.
            convertedTxt += fileTxt.Substring(firstNotConvertedChar, fileTxt.Length - firstNotConvertedChar);
            return convertedTxt;
        }
    }
}
