/*
 * Upgrades the script expression blocks of every .pkfx file under a base folder to new builtin
 * function names. UpgradeFileTxt_HBO first expands each sincos or fast_sincos call into a float2
 * of separate sin and cos calls. It then renames the whitelisted fast_xxx calls to fast.xxx, using
 * IsFastFn to find them. Finally it turns safe_fast_normalize into fast.safe_normalize. The
 * expansion runs first so that the fast_sin and fast_cos it produces are renamed by the second
 * pass. OnProcess passes each file to the base class UpdateFile_HBOVersioned.
 */
namespace HHTools
{
    public class ConversionAction_37715 : ConversionAction
    {
        public ConversionAction_37715 () : base(1, 12, 0, 37715, true) { }

        public override string Description()
        {
            return  "    Scripts : Changed some builtin functions :\n" +
                    "    - Renamed all 'fast_***' math functions to 'fast.***'. Ex: 'fast_pow(x)' is now 'fast.pow(x)'\n" +
                    "    - Removed 'sincos' and 'fast_sincos' functions. Use 'sin', 'cos' and 'fast.sin', 'fast.cos' instead.";
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            // A null or empty base path fails before any file is scanned.
            if (basePath == null || basePath.Length == 0)
                return false;

            try
            {
                bool bSuccess = true;
                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
                    bSuccess &= UpdateFile_HBOVersioned(filePath, logger);
                }
                return bSuccess;
            }
            catch (System.Exception ex)
            {
                NotifyException(ex, logger);
            }
            return false;
        }

        // --------------------------------------------------
        // Class interface

        bool IsFastFn(string str, int id, out int fnStartId, out int fnEndId)
        {
            string fnStart = "fast_";
            // When no "fast_" remains, both outputs are set to the string length. The caller then
            // copies the rest and its loop ends.
            fnStartId = str.IndexOf(fnStart, id);
            if (fnStartId < 0)
            {
                fnStartId = str.Length;
                fnEndId = str.Length;
                return false;
            }
            id = fnStartId;
            fnEndId = fnStartId + fnStart.Length;

            // check if it's not a longer function
            if (id > 0 && id < str.Length)
            {
                // A "fast_" preceded by an identifier character, as in "safe_fast_normalize", is
                // not a call start. fnEndId then stays just past "fast_", so the caller resumes
                // scanning after it.
                if (char.IsLetterOrDigit(str[id - 1]) || str[id - 1] == '_')
                    return false;
            }

            id += fnStart.Length;
            // The name runs over letters and digits only, so "fast_atan2(" yields "fast_atan2",
            // while an underscore ends it.
            for (; id < str.Length && char.IsLetterOrDigit(str[id]); id++) ;
            fnEndId = id;

            int fnLen = id - fnStartId;
            string fnName = str.Substring(fnStartId, fnLen);
            System.Collections.Generic.List<string> fastFns = new System.Collections.Generic.List<string>
            {
                "fast_sqrt",
                "fast_rsqrt",
                "fast_cbrt",
                "fast_length",
                "fast_normalize",
                "fast_sin",
                "fast_cos",
                "fast_tan",
                "fast_asin",
                "fast_acos",
                "fast_atan",
                "fast_atan2",
                "fast_exp",
                "fast_exp2",
                "fast_log",
                "fast_log2",
                "fast_pow",
                "fast_rcp",
                "fast_blackbody",
                "fast_srgb2linear",
                "fast_linear2srgb",
                "fast_noise"
            };
            // Only listed names count. For example, "fast_foo" returns false with fnEndId after
            // "foo", and the caller copies it unchanged.
            return fastFns.Contains(fnName);
        }

        private System.Text.RegularExpressions.Regex _RxScript;
        protected override string   UpgradeFileTxt_HBO(string filePath, string fileTxt, Utils.IOutputLogger logger)
        {
            // This check on the whole file avoids the expansion loop entirely when no script can
            // contain sincos.
            bool bHasSinCos = fileTxt.Contains("sincos");
            if (_RxScript == null)
            {
                // A block starts on a line beginning with CCompilerSyntaxNodeExpression. It lazily
                // runs to the next "$LOCAL$" token after its header name, or to the end of the
                // text.
                _RxScript = new System.Text.RegularExpressions.Regex(@"^CCompilerSyntaxNodeExpression\s?\S+\s*{.*?(\$LOCAL\$|\Z)",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);
            }

            // find scripts
            string dst = "";
            int dstId = 0;
            System.Text.RegularExpressions.MatchCollection matches = _RxScript.Matches(fileTxt);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                // copy previous content
                dst += fileTxt.Substring(dstId, m.Index - dstId);
                dstId = m.Index;

                // fix script content
                string script = m.Value;

                bool scriptHasSinCos = bHasSinCos;
                // Each pass rescans the script until a pass makes no expansion. This covers nested
                // calls. For example, "sincos(sincos(a).x)" first becomes
                // "float2(sin(sincos(a).x), cos(sincos(a).x))", and the next pass expands both
                // inner copies.
                while (scriptHasSinCos)
                {
                    scriptHasSinCos = false;

                    string newScript = "";
                    int loopStrId = 0;
                    int id = loopStrId;
                    while (id >= 0 && id < script.Length)
                    {
                        // find next sincos call
                        string fnStartSinCos = "fast_sincos";
                        string fnStartSinCos2 = "sincos";
                        int fsc1 = script.IndexOf(fnStartSinCos, id);
                        int fsc2 = script.IndexOf(fnStartSinCos2, id);
                        if (fsc1 < 0 && fsc2 < 0)
                        {
                            id = script.Length;
                            break;
                        }
                        // The uint casts turn a missing index of -1 into the largest value, so a
                        // missing plain "sincos" counts as later. fast_sincos contains sincos five
                        // characters in, so when both are found, fast_sincos is chosen only if it
                        // starts first.
                        bool foundFast = (fsc1 >= 0 && (uint)fsc1 < (uint)fsc2);

                        // found function
                        fsc1 = fsc1 < 0 ? script.Length : fsc1;
                        fsc2 = fsc2 < 0 ? script.Length : fsc2;
                        // id becomes the earliest occurrence, or the script length when only one
                        // kind was found and the other was set to the length.
                        id = System.Math.Min(fsc1, fsc2);
                        int fnLen = foundFast ? fnStartSinCos.Length : fnStartSinCos2.Length;

                        // found a fn that is longer, take the next one
                        if (id < script.Length)
                        {
                            // A "sincos" that follows or is followed by an identifier character,
                            // such as "mysincos" or "sincosAngle", is copied through unchanged.
                            // This also skips the "sincos" inside a "fast_sincos" that has already
                            // been handled.
                            int fnEnd = id + fnLen;
                            if ((id > 0 && (char.IsLetterOrDigit(script[id - 1]) || script[id - 1] == '_')) ||
                                (fnEnd < script.Length && (char.IsLetterOrDigit(script[fnEnd]) || script[fnEnd] == '_')))
                            {
                                id += fnLen;
                                newScript += script.Substring(loopStrId, id - loopStrId);
                                loopStrId = id;
                                continue;
                            }
                        }

                        // copy up to function name
                        newScript += script.Substring(loopStrId, id - loopStrId);
                        id += fnLen;
                        loopStrId = id;

                        scriptHasSinCos = true;
                        string sin = foundFast ? "fast_sin" : "sin";
                        string cos = foundFast ? "fast_cos" : "cos";

                        // skip separators
                        for (; id < script.Length && char.IsSeparator(script[id]); id++) ;

                        if (id < script.Length && script[id] == '(')
                        {
                            int parenthesis = id;
                            id++;
                            // The depth counter starts at 1 for the opening parenthesis. The loop
                            // leaves id one past the matching ")", or at the end when the
                            // parentheses never balance.
                            for (int parIdx = 1; id < script.Length && parIdx > 0; id++)
                            {
                                if (script[id] == '(')
                                    parIdx++;
                                else if (script[id] == ')')
                                    parIdx--;
                            }
                            int endParenthesis = id;

                            if (endParenthesis < script.Length)
                            {
                                string t = script.Substring(parenthesis, endParenthesis - parenthesis);
                                // t keeps both parentheses, so the argument text is written twice.
                                // For example, "fast_sincos(a*2)" becomes "float2(fast_sin(a*2),
                                // fast_cos(a*2))".
                                newScript += "float2(" + sin + t + ", " + cos + t + ")";
                                loopStrId = id;
                            }
                        }

                        // copy up to current position
                        newScript += script.Substring(loopStrId, id - loopStrId);
                        loopStrId = id;
                    }

                    // copy remaining part
                    newScript += script.Substring(loopStrId, id - loopStrId);
                    script = newScript;
                }

                string dstScript = "";
                int scriptId = 0;
                int baseId = 0;
                // This second pass copies text up to each call IsFastFn accepts and replaces only
                // the "fast_" prefix. baseId marks the first character not yet copied.
                while (scriptId >= 0 && scriptId < script.Length)
                {
                    int fnStart;
                    int fnEnd;
                    if (!IsFastFn(script, scriptId, out fnStart, out fnEnd))
                    {
                        // A rejected candidate is copied as it is up to fnEnd, and scanning
                        // continues from there.
                        scriptId = fnEnd;
                        dstScript += script.Substring(baseId, scriptId - baseId);
                        baseId = scriptId;
                        continue;
                    }
                    dstScript += script.Substring(baseId, fnStart - baseId);

                    string fastFnStr = "fast_";
                    int fastFnId = fnStart + fastFnStr.Length;
                    int fastFnIdEnd = fnEnd;
                    string fnName = script.Substring(fastFnId, fastFnIdEnd - fastFnId);

                    scriptId = fnEnd;
                    baseId = scriptId;
                    // "fast_pow" becomes "fast.pow". The name after the prefix, including any
                    // digits, is kept.
                    dstScript += "fast."+ fnName;
                }
                dstScript += script.Substring(baseId, scriptId - baseId);
                script = dstScript;

                // IsFastFn rejects this name because "fast_" follows an underscore, so it is
                // renamed here as a whole.
                script = script.Replace("safe_fast_normalize", "fast.safe_normalize");

                dst += script;
                // The advance uses the original block length, because dstId indexes fileTxt rather
                // than dst.
                dstId += m.Value.Length;

                // copy ending character to tell if ending scripted is reached or not
                dst += m.Groups["endchar"].Value;
            }

            // copy remaining part
            dst += fileTxt.Substring(dstId, fileTxt.Length - dstId);
            return dst;
        }
    }
}
