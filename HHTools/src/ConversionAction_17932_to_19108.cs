/*
 * Six project-upgrade steps, each a ConversionAction subclass whose OnProcess takes the project
 * base path and a logger and returns whether every part succeeded. They split particle-effect mesh
 * lists into descriptor objects, move a bake config file, relocate editor thumbnails into
 * per-asset paths, rename asset extensions while rewriting references to them, rename the settings
 * file, and strip path fields from mesh configs. File changes go through the inherited WriteFile,
 * MoveFile, CopyFileTo and DeleteFile helpers. Caught exceptions go to NotifyException and become
 * a false result, and results are combined with the non-short-circuit &=, so a walk keeps going
 * after a failure.
 */
using System;
using System.IO;
using System.Windows.Controls;
using HHTools.Utils;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace HHTools
{
    /// <summary>
    /// Rewrites each .hfx file under Particles. Every quoted mesh path with an extension inside a
    /// CParticleRenderer_Mesh block's Meshes list is replaced by the name of a new descriptor
    /// object. The descriptors are appended at the end of the file and carry the path plus material
    /// values read from a matching .hma file in the cache folder.
    /// </summary>
    public class ConversionAction_17932 : ConversionAction
    {
        /// <summary>
        /// One instance serves the whole action, so successive Next calls give differing suffixes
        /// for the descriptor names generated during a run.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// Only material fields with these names reach a descriptor, and every other field read
        /// from the .hma file is dropped. Emission fields of additive materials are renamed before
        /// this check so they pass.
        /// </summary>
        string[] allowedFields = new string[] { "AmbientColor", "Diffuse", "Specular", "DiffuseColor", "Normal" };

        public ConversionAction_17932() : base(1, 5, 3, 17932, false){}
        
        public override string Description()
        {
            return "    Turns Mesh into Meshes -- which is an array of Mesh_Descriptor.";
        }

        /// <summary>
        /// Files other than .hfx return true untouched. The output is rebuilt by copying the
        /// original text in segments between edit points and inserting replacements, so the copy
        /// cursor may only move forward. Descriptors collect in addTxt and go after the copied
        /// remainder.
        /// </summary>
        private bool UpdateFile(string file, string cacheFolder, IOutputLogger logger)
        {
            if (Path.GetExtension(file) == ".hfx")
            {
                try
                {
                    RunCommandLineBeforeUpgrading(file);

                    string txt = System.IO.File.ReadAllText(file);
                    StringBuilder newTxt = new StringBuilder();
                    StringBuilder addTxt = new StringBuilder();

                    // Starts at a line beginning with CParticleRenderer_Mesh and ends lazily at
                    // the first closing brace whose next character is not a semicolon, so inner
                    // "};" lines do not end the block.
                    Regex rxMesh = new Regex(@"(?m)^CParticleRenderer_Mesh(\n|\r\n|.)*?\{*}[^;]", RegexOptions.Multiline | RegexOptions.Compiled);
                    MatchCollection mc = rxMesh.Matches(txt);
                    // Index into txt up to which the original text has already been copied into
                    // newTxt.
                    int newBeginIdx = 0;
                    foreach (Match m in mc)
                    {
                        // The meshes group holds what lies between the list's braces, without the
                        // surrounding whitespace. Its Index is relative to m.Value, which is why
                        // m.Index is added later.
                        Regex rxMeshes = new Regex(@"Meshes\s*=\s*(\n|\r\n|.)*?\{(\n|\r\n|\s)*(?<meshes>(\n|\r\n|.)*?)(\n|\r\n|\s)*\}", RegexOptions.Multiline | RegexOptions.Compiled);
                        MatchCollection mcMeshes = rxMeshes.Matches(m.Value);

                        // Captures the MaterialParametersFields assignment through its "};" plus
                        // the following line break. The alternation tries \r\n before a single
                        // character, so a CRLF ending is taken whole. Only the first match per
                        // block is used.
                        Regex rxSpecFields = new Regex(@"MaterialParametersFields.=(\n|\r\n|.)*?{*};(\n|\r\n|.)", RegexOptions.Multiline | RegexOptions.Compiled);
                        MatchCollection mcSpecFields = rxSpecFields.Matches(m.Value);

                        foreach (Match m0 in mcMeshes)
                        {
                            // Each double-quoted string inside the list braces is a candidate mesh
                            // path.
                            Regex rxMeshesStrings = new Regex(@"(?m)\x22(?<mesh>.*?)\x22", RegexOptions.Multiline | RegexOptions.Compiled);
                            MatchCollection mcMeshesStrings = rxMeshesStrings.Matches(m0.Groups["meshes"].Value);
                                
                            foreach (Match m1 in mcMeshesStrings)
                            {   
                                // Only strings ending in a dot followed by letters or digits count
                                // as mesh files. Other strings stay in the text as they are.
                                Regex rxMeshFile = new Regex(@".*\.[0-9A-Za-z]+$", RegexOptions.Compiled);
                                MatchCollection mcMeshFile = rxMeshFile.Matches(m1.Groups["mesh"].Value);
                                if (mcMeshFile.Count > 0)
                                {
                                    // Group indices nest, so the absolute position is the sum of
                                    // three offsets. For example, a block at 100, a list body at
                                    // 40 within it and a path at 3 within that gives 143. Text up
                                    // to 143 is copied, which includes the opening quote but not
                                    // the path.
                                    newTxt.Append(txt.Substring(newBeginIdx, m1.Groups["mesh"].Index + m0.Groups["meshes"].Index + m.Index - newBeginIdx));
                                    
                                    // "X8" gives eight uppercase hex digits, zero-padded; for
                                    // example, 255 becomes "000000FF".
                                    string s = rand.Next().ToString("X8");
                                    newTxt.Append("$LOCAL$/CParticleRenderer_Mesh_Descriptor_" + s);
                                    addTxt.Append("CParticleRenderer_Mesh_Descriptor	$LOCAL$/CParticleRenderer_Mesh_Descriptor_" + s + "\n");
                                    addTxt.Append("{\n");
                                    addTxt.Append("	Mesh = \"" + m1.Groups["mesh"].Value + "\";\n");
                                    
                                    // Only .hmm meshes look for a material file; other mesh files
                                    // get a descriptor holding just the path.
                                    Regex rxFXMeshFile = new Regex(@".*\.hmm$", RegexOptions.Compiled);
                                    MatchCollection mcFXMeshFile = rxFXMeshFile.Matches(m1.Groups["mesh"].Value);
                                    if (mcFXMeshFile.Count > 0)
                                    {
                                        // Swaps the last three characters for "hma" and prefixes
                                        // the cache folder, which ends with a slash. For example,
                                        // "Meshes/rock.hmm" with "base/Cache/" becomes
                                        // "base/Cache/Meshes/rock.hma".
                                        string mtlParFilename = cacheFolder + m1.Groups["mesh"].Value.Substring(0, m1.Groups["mesh"].Value.Length - 3) + "hma";
                                        if (System.IO.File.Exists(mtlParFilename))
                                        {
                                            string mtlParTxt = System.IO.File.ReadAllText(mtlParFilename);
                                            Regex rxFieldName = new Regex(@"(?m)FieldName\s*=\s*\x22(?<fieldName>.*?)\x22;$", RegexOptions.Multiline | RegexOptions.Compiled);
                                            MatchCollection fieldNames = rxFieldName.Matches(mtlParTxt);

                                            // The i-th value is paired with the i-th field name,
                                            // so both lists must come from the same fields in the
                                            // same order.
                                            Regex rxFieldVal = new Regex(@"(?m)Val.*\s*=\s*(?<fieldVal>.*?);$", RegexOptions.Multiline | RegexOptions.Compiled);
                                            MatchCollection fieldVals = rxFieldVal.Matches(mtlParTxt);

                                            // On a count mismatch no material fields are written,
                                            // and the descriptor still gets its path and the
                                            // block's parameter fields.
                                            if (fieldNames.Count == fieldVals.Count)
                                            {
                                                // Any BaseMaterial line mentioning Additive switches
                                                // the descriptor to Additive_NoAlpha and triggers
                                                // the emission renaming below.
                                                Regex rxBaseMaterial = new Regex(@"(?m)BaseMaterial\s*=\s.*Additive.*;", RegexOptions.Multiline | RegexOptions.Compiled);
                                                MatchCollection bmMatches = rxBaseMaterial.Matches(mtlParTxt);
                                                
                                                if (bmMatches.Count > 0)
                                                {
                                                    addTxt.Append("	Material = Additive_NoAlpha;\n");
                                                }

                                                for (int i = 0; i < fieldNames.Count; i++)
                                                {
                                                    string fieldName = fieldNames[i].Groups["fieldName"].Value;
                                                    if (bmMatches.Count > 0)
                                                    {
                                                        if (fieldName == "Emission")
                                                            fieldName = "Diffuse";
                                                        else if (fieldName == "EmissionColor")
                                                            fieldName = "DiffuseColor";
                                                    }

                                                    if (allowedFields.Contains(fieldName))
                                                        addTxt.Append("	" + fieldName + " = " + fieldVals[i].Groups["fieldVal"].Value + ";\n");
                                                }                                                
                                            }
                                        }
                                    }

                                    // The same parameter-fields text is copied into every
                                    // descriptor made from this block. Its captured line break
                                    // puts the closing brace on its own line.
                                    if (mcSpecFields.Count != 0)
                                        addTxt.Append("	" + mcSpecFields[0].Value);

                                    // Moves the cursor just past the path, so the closing quote
                                    // and what follows are copied with the next segment.
                                    newBeginIdx = m1.Groups["mesh"].Index + m0.Groups["meshes"].Index + m.Index + m1.Groups["mesh"].Length;
                                    addTxt.Append("}\n");
                                }
                            }
                        }

                        // After all paths in the block, the parameter-fields section is cut out by
                        // copying up to its start and skipping to its end. This relies on the
                        // section lying after the last rewritten path. Otherwise Substring gets a
                        // negative length and throws, and the file is reported as failed without
                        // being written.
                        if (mcSpecFields.Count != 0)
                        {
                            newTxt.Append(txt.Substring(newBeginIdx, mcSpecFields[0].Index + m.Index - newBeginIdx));
                            newBeginIdx = mcSpecFields[0].Index + mcSpecFields[0].Length + m.Index;
                        }

                    }

                    // The rest of the file follows, then every descriptor. With no matches the
                    // text is written back unchanged.
                    newTxt.Append(txt.Substring(newBeginIdx));
                    newTxt.Append(addTxt);
                    WriteFile(file, newTxt.ToString(), logger);
                }
                catch (Exception ex)
                {
                    // WriteFile is the last step of the try, so an exception before it leaves the
                    // file as it was.
                    NotifyException(ex, logger);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Files of a folder are handled before its subfolders, recursively. Because &amp;=
        /// evaluates both sides, every file is attempted even after one fails.
        /// </summary>
        bool ProcessDirectory(string folder, string cacheFolder, IOutputLogger logger)
        {
            bool ret = true;
            try
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.EnumerateFiles(folder))
                        ret &= UpdateFile(file, cacheFolder, logger);

                    foreach (string dir in Directory.EnumerateDirectories(folder))
                        ret &= ProcessDirectory(dir, cacheFolder, logger);
                }
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                ret = false;
            }
            return ret;
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // The cache path keeps its trailing slash because UpdateFile concatenates mesh paths
            // onto it directly.
            return ProcessDirectory(basePath + "/Particles", basePath + "/Cache/", logger);
        }

        
    }






    /// <summary>
    /// Asset bake config refactoring.
    /// </summary>
    public class ConversionAction_18321 : ConversionAction
    {
        public ConversionAction_18321()
            : base(1, 5, 3, 18321, true)
        { }

        public override string Description()
        {
            return "    Moved 'AssetBakerDefaultConfig.hcf' to 'AssetBaker.hcf'";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            try
            {
                string fn1 = basePath + "/Config/AssetBakerDefaultConfig.hcf";
                string fn2 = basePath + "/Config/AssetBaker.hcf";
                // A missing old file is not an error; the step reports success without doing
                // anything.
                if (System.IO.File.Exists(fn1))
                    MoveFile(fn1, fn2, logger);
                return true;
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                return false;
            }
        }
    }








    /// <summary>
    /// Thumbnails in Editor/Thumbnails are named with a type prefix plus the asset name. Each one
    /// matching a source asset is copied to a path mirroring that asset's relative path, and
    /// afterwards every old flat thumbnail file is deleted.
    /// </summary>
    public class ConversionAction_18639 : ConversionAction
    {
        public ConversionAction_18639() : base(1, 5, 4, 18639, false)
        { }

        public override string Description()
        {
            return "    Changed Editor/Thumbnails paths";
        }

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            string cacheThumbFolder = basePath + "/Editor/Thumbnails";
            if (!Directory.Exists(cacheThumbFolder))
                return true;

            try
            {
                var success = true;
                // The list is taken once, before any copy. It holds only files directly in the
                // folder, so copies written below it are not deleted at the end.
                var thumbFiles = Directory.EnumerateFiles(cacheThumbFolder).ToList();
                // Each Key is a thumbnail name prefix and each Value is the source extension it
                // maps to.
                var extsAndPrfxs = new List<KeyValuePair<string, string>>();
            
                extsAndPrfxs.Add(new KeyValuePair<string, string>("Mesh_", ".fbx"));
                extsAndPrfxs.Add(new KeyValuePair<string, string>("ParticleEffect_", ".hfx"));
                extsAndPrfxs.Add(new KeyValuePair<string, string>("MaterialProxy_", ".hma"));
                extsAndPrfxs.Add(new KeyValuePair<string, string>("Model_", ".hml"));
                extsAndPrfxs.Add(new KeyValuePair<string, string>("Level_", ".hlv"));
                extsAndPrfxs.Add(new KeyValuePair<string, string>("Animation_", ".han"));

                foreach (var pair in extsAndPrfxs)
                {
                    //Find all source files
                    var srcFiles = Directory.GetFiles(basePath, "*" + pair.Value, SearchOption.AllDirectories).ToList();
                    // No source assets of this extension means no thumbnail of this prefix can be
                    // matched, so it is skipped.
                    if (srcFiles.Count == 0)
                        continue;

                    try
                    {
                        var assetToThumbs = new Dictionary<string, string>();
                        foreach (var thumbFile in thumbFiles)
                        {
                            var thumbAssetFilename = Path.GetFileNameWithoutExtension(thumbFile);

                            // For example, "Mesh_Rock.png" strips to "Rock", gains ".fbx" and
                            // becomes the key "rock.fbx". Lowercasing makes the match
                            // case-insensitive. Two thumbnails reducing to the same key make Add
                            // throw, which skips this whole extension and marks the step failed.
                            if (thumbAssetFilename.StartsWith(pair.Key))
                            {
                                int prfxLn = pair.Key.Length;
                                thumbAssetFilename = thumbAssetFilename.Substring(prfxLn, thumbAssetFilename.Length - prfxLn);
                                thumbAssetFilename += pair.Value;
                                thumbAssetFilename = thumbAssetFilename.ToLower();
                            
                                assetToThumbs.Add(thumbAssetFilename, thumbFile);
                            }
                        }
                        if (assetToThumbs.Count == 0)
                            continue;


                        //For all source files, rename corresponding thumb file and move it to new location
                        foreach (var srcFile in srcFiles)
                        {
                            // Assets whose relative path contains "__git_ignore__" get no
                            // thumbnail.
                            string srcRltvPath = UTPath.Relativize(Editor.m_ProjectSettings.RootProjectFolder, srcFile);
                            if (srcRltvPath.Contains("__git_ignore__"))
                                continue;
                        
                            // Stripping the Cache\ prefix gives an asset under the cache the same
                            // thumbnail path as one at the matching place outside it.
                            string prfx = @"Cache\";
                            if (srcRltvPath.StartsWith(prfx))
                            {
                                int prfx1 = prfx.Length;
                                srcRltvPath = srcRltvPath.Substring(prfx1, srcRltvPath.Length - prfx1);
                            }

                            // Check if thumbnail exists for the source file
                            string thumbTrg = Editor.m_ProjectSettings.ProjectFolder + "/Editor/Thumbnails/" + srcRltvPath + ".png";

                            // Matching uses only the lowercased file name, so same-named assets in
                            // different folders each receive a copy of the same thumbnail.
                            var srcFileNm = Path.GetFileName(srcRltvPath).ToLower();
                            if (!assetToThumbs.ContainsKey(srcFileNm))
                                continue;
                            var oldThumb = assetToThumbs[srcFileNm];
                        
                            var trgFldr = Path.GetDirectoryName(thumbTrg);
                            CreateDirectoryIFN(trgFldr, logger);
                        
                            // Copy off thumb to new location
                            try { CopyFileTo(oldThumb, thumbTrg, logger); }
                            catch (Exception ex)
                            {
                                NotifyException(ex, logger);
                                success = false;
                            }
                        }
                    } // Inner Try *********
                    catch (Exception ex)
                    {
                        NotifyException(ex, logger);
                        success = false;
                    }
                }

                //remove the old folder with thumbnails
                foreach (var thumbFile in thumbFiles)
                {
                    // Deletion covers every old flat thumbnail, including ones that matched no
                    // asset and were not copied anywhere.
                    try { DeleteFile(thumbFile, logger); }
                    catch (Exception ex)
                    {
                        NotifyException(ex, logger);
                        success = false;
                    }
                }

                return success;
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                return false;
            }
        }
    }







    /// <summary>
    /// Renames old asset extensions to the new ones across the project. Reference rewriting inside
    /// files runs first, while the files still carry their old extensions, and the renames follow.
    /// A .txt file is renamed only if its content looks like a texture atlas.
    /// </summary>
    public class ConversionAction_18716 : ConversionAction
    {
        /// <summary>
        /// Built at the start of OnProcess; _ValidateFileAtlas depends on it being set.
        /// </summary>
        private Regex _RxValidateFileAtlas;

        public ConversionAction_18716() : base(1, 5, 4, 18716, true)
        { }

        public override string Description()
        {
            return "    Changed file extensions:\n    .txt\t -> .pkat\t\t(texture-atlas)\n    .hma\t -> .pkma\t(material)\n    .han\t -> .pkan\t(animation)\n    .hsa\t -> .pksa\t\t(skeletal animation)\n    .hml\t -> .pkml\t(model)\n    .hmm\t -> .pkmm\t(multi-mesh)\n    .hfx\t -> .pkfx\t\t(effect)\n    .het\t -> .pket\t\t(entity-tree)\n    .hlv\t -> .pklv\t\t(level)\n    .hcf\t -> .pkcf\t\t(configuration)";
        }

        private delegate bool _ValidateFileForReplacement(string path);

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            _BuildRxValidateFileAtlas();

            bool ret = true;

            // Atlas references in effect files change first. For example, AtlasDefinition =
            // "fx/fire.txt"; becomes AtlasDefinition = "fx/fire.pkat";.
            ret &= ProcessDirectory(basePath + "/Particles", new string[] { ".hfx" },
                new KeyValuePair<Regex, string>[] 
            {
                new KeyValuePair<Regex, string>(new Regex("AtlasDefinition = \"(?<path>.*?)\\.txt\";", RegexOptions.Compiled),
                    "AtlasDefinition = \"${path}.pkat\";"),
            }, logger);

            // The patterns are unanchored, so an old extension is replaced wherever it appears in
            // the text. For example, "a.hma.png" becomes "a.pkma.png". Effect files under
            // Particles pass through here a second time, after the atlas pass.
            ret &= ProcessDirectory(basePath, new string[] { ".hbo", ".hma", ".han", ".hsa", ".hml", ".hfx", ".het", ".hlv", ".hcf" },
                new KeyValuePair<Regex, string>[]
            {
                new KeyValuePair<Regex, string>(new Regex("\\.hma", RegexOptions.Compiled), ".pkma"),
                new KeyValuePair<Regex, string>(new Regex("\\.han", RegexOptions.Compiled), ".pkan"),
                new KeyValuePair<Regex, string>(new Regex("\\.hsa", RegexOptions.Compiled), ".pksa"),
                new KeyValuePair<Regex, string>(new Regex("\\.hml", RegexOptions.Compiled), ".pkml"),
                new KeyValuePair<Regex, string>(new Regex("\\.hmm", RegexOptions.Compiled), ".pkmm"),
                new KeyValuePair<Regex, string>(new Regex("\\.hfx", RegexOptions.Compiled), ".pkfx"),
                new KeyValuePair<Regex, string>(new Regex("\\.het", RegexOptions.Compiled), ".pket"),
                new KeyValuePair<Regex, string>(new Regex("\\.hlv", RegexOptions.Compiled), ".pklv"),
                new KeyValuePair<Regex, string>(new Regex("\\.hcf", RegexOptions.Compiled), ".pkcf"),
                new KeyValuePair<Regex, string>(new Regex("OutputHmmPath = ", RegexOptions.Compiled), "OutputPkmmPath = "),
            }, logger);

            // Each call scans the whole base path recursively, once per extension.
            ret &= ReplaceExtensionsInFolder(basePath, "hma", "pkma", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "han", "pkan", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hsa", "pksa", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hml", "pkml", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hmm", "pkmm", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hfx", "pkfx", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "het", "pket", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hlv", "pklv", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hcf", "pkcf", _ValidateAlways, logger);

            // Thumbnails named after an asset plus .png are renamed to keep matching the renamed
            // assets.
            ret &= ReplaceExtensionsInFolder(basePath, "hma.png", "pkma.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "han.png", "pkan.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hsa.png", "pksa.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hml.png", "pkml.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hmm.png", "pkmm.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hfx.png", "pkfx.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "het.png", "pket.png", _ValidateAlways, logger);
            ret &= ReplaceExtensionsInFolder(basePath, "hlv.png", "pklv.png", _ValidateAlways, logger);

            // The atlas validator reads each .txt file, so plain text files keep their extension.
            ret &= ReplaceExtensionsInFolder(basePath, "txt", "pkat", _ValidateFileAtlas, logger);

            return ret;
        }

        private bool _ValidateAlways(string path) { return true; }

        private void _BuildRxValidateFileAtlas()
        {
            // The whole text must consist of lines of four comma-separated numbers, each an
            // integer or having a fractional part, with an optional trailing comma. For example,
            // "0,0,0.5,0.5\n0.5,0,1,0.5" matches, and any word in the file makes it fail.
            _RxValidateFileAtlas = new Regex(@"^((?m)((\d*\.?((?<=\.)\d+)?,\s*){3}\d*\.?((?<=\.)\d+)?,?(\n|\r\n)+)*((\d*\.?((?<=\.)\d+)?,\s*){3}\d*\.?((?<=\.)\d+)?,?(\n|\r\n)*))$", RegexOptions.Compiled);
        }
        private bool _ValidateFileAtlas(string path)
        {
            string txt = System.IO.File.ReadAllText(path);
            return _RxValidateFileAtlas.IsMatch(txt);
        }

        /// <summary>
        /// oldExt has no leading dot. The new name drops oldExt.Length characters from the end and
        /// appends newExt, so "a/b.hma.png" with "hma.png" becomes "a/b.pkma.png".
        /// </summary>
        private bool ReplaceExtensionsInFolder(string folder, string oldExt, string newExt, _ValidateFileForReplacement validator, IOutputLogger logger)
        {
            if (!Directory.Exists(folder))
                return true;

            bool ret = true;
            try
            {
                int nOldExtLength = oldExt.Length;
                var files = Directory.GetFiles(folder, "*." + oldExt, SearchOption.AllDirectories).ToList();

                foreach (var f in files)
                {
                    // A validator exception occurs outside the inner try. It lands in the outer
                    // catch and ends the loop over the remaining files.
                    if (!validator(f))
                        continue;

                    try
                    {
                    string fNewExt = f.Remove(f.Length - nOldExtLength, nOldExtLength) + newExt;
                    // Any file already at the new name is deleted first, so the renamed file takes
                    // its place.
                    DeleteFile(fNewExt, logger);
                    MoveFile(f, fNewExt, logger);
                }
                    catch (Exception ex)
                    {
                        NotifyException(ex, logger);
                        ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Extensions are compared exactly, including the dot and the letter case, so ".HFX" files
        /// are not rewritten.
        /// </summary>
        private bool ProcessDirectory(string folder, string[] extensions, KeyValuePair<Regex, string>[] rxReplacers, IOutputLogger logger)
        {
            if (!Directory.Exists(folder))
                return true;

            bool ret = true;

            var allFiles = Directory.EnumerateFiles(folder).ToList();
            foreach (var f in allFiles)
            {
                var ext = Path.GetExtension(f);
                foreach (var e in extensions)
                {
                    if (e != ext)
                        continue;

                    // The break keeps a file from being rewritten twice if its extension appears
                    // more than once in the list.
                    ret &= ProcessFile(f, rxReplacers, logger);
                    break;
                }
            }

            var allDirs = Directory.EnumerateDirectories(folder).ToList();

            foreach (var d in allDirs)
            {
                ret &= ProcessDirectory(d, extensions, rxReplacers, logger);
            }

            return ret;
        }

        private bool ProcessFile(string file, KeyValuePair<Regex, string>[] rxReplacers, IOutputLogger logger)
        {
            try
            {
                string text = System.IO.File.ReadAllText(file);

                // Replacements apply in array order, each to the result of the previous one.
                foreach (var r in rxReplacers)
                    text = r.Key.Replace(text, r.Value);

                // The file is written back even when no pattern matched.
                WriteFile(file, text, logger);
                return true;
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                return false;
            }
        }
    }





    /// <summary>
    /// Renames the project settings file at the root of the base path, replacing any file already
    /// at the new name.
    /// </summary>
    public class ConversionAction_19104 : ConversionAction
    {
        public ConversionAction_19104() : base(1, 5, 4, 19104, false)
        { }

        public override string Description()
        {
            return "    Changed project filename :\n    ProjectSettings.xml \t -> PopcornSettings.xml";
        }

        private delegate bool _ValidateFileForReplacement(string path);

        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger)
        {
            // A project without the old file counts as already upgraded.
            string filename = basePath + "/ProjectSettings.xml";
            if (!System.IO.File.Exists(filename))
                return true;

            return RenameFileInFolder(basePath, "ProjectSettings.xml", "PopcornSettings.xml", logger);
        }



        private bool RenameFileInFolder(string folder, string oldFilename, string newFilename, IOutputLogger logger)
        {
            if (!Directory.Exists(folder))
                return true;

            bool ret = true;
            try
            {
                var srcFilename = UTPath.NormalizePath(folder + "/" + oldFilename, false);
                var trgFilename = UTPath.NormalizePath(folder + "/" + newFilename, false);

                if (System.IO.File.Exists(srcFilename))
                {
                    try
                    {
                        // Deleting the target first lets the move succeed when a file with the new
                        // name already exists.
                        DeleteFile(trgFilename, logger);
                        MoveFile(srcFilename, trgFilename, logger);
                    }
                    catch (Exception ex)
                    {
                        NotifyException(ex, logger);
                        ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                ret = false;
            }
            return ret;
        }
    }










    /// <summary>
    /// Strips editor mesh data blocks and the listed path fields from every .pkcf file under
    /// Meshes, searched recursively.
    /// </summary>
    public class ConversionAction_19108 : ConversionAction
    {
        public ConversionAction_19108() : base(1, 5, 4, 19108, false)
        { }

        /// <summary>
        /// Shared by Description, which lists the fields, and UpdateFile, which builds one removal
        /// pattern per name.
        /// </summary>
        private static string[] m_Fields = new string[] { "AnimationPath", "MaterialProxyPath", "ModelPath", "LevelPath", "EntityPath", "SourceMeshPath", "MeshPath" };

        public override string Description()
        {
            string s = "    Removed fields in .pkcf of meshes:";
            foreach (string f in m_Fields)
            {
                s += "\n    " + f;
            }
            return s;
        }

        public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
        {
            bool ret = true;

            string srcMeshesPath = basePath + "/Meshes";
            try
            {
                if (System.IO.Directory.Exists(srcMeshesPath))
                {
                    // An exception while enumerating ends the loop and marks the step failed,
                    // while UpdateFile catches its own errors per file.
                    foreach (string file in System.IO.Directory.EnumerateFiles(srcMeshesPath, "*.pkcf", System.IO.SearchOption.AllDirectories))
                        ret &= UpdateFile(file, logger);
                }
            }
            catch (System.Exception ex)
            {
                NotifyException(ex, logger);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Matching restarts from the start after each removal because later indices shift. The
        /// patterns used here always contain literal text, so each removal shortens the string and
        /// the loop ends.
        /// </summary>
        string RemoveString(Regex rx, string txt)
        {
            for (Match m = rx.Match(txt); m.Success; m = rx.Match(txt))
            {
                txt = txt.Remove(m.Index, m.Length);
            }
            return txt;
        }

        private bool UpdateFile(string file, IOutputLogger logger)
        {
            try
            {
                RunCommandLineBeforeUpgrading(file);

                string txt = System.IO.File.ReadAllText(file);
                // A block runs from its type name to the first closing brace not followed by a
                // semicolon, and that following character is removed along with it.
                txt = RemoveString(new Regex(@"CN(e|E)dEditorMesh_Data\s+.+?\s*\{(\s|.)*?}[^;]", RegexOptions.Multiline), txt);
                
                foreach (var f in m_Fields)
                {
                    // The preceding newline and indentation are part of the match, so the whole
                    // line disappears without leaving a blank one. The name is matched as a
                    // prefix, so "MeshPathList = x;" would be removed too.
                    Regex rx = new Regex(@"(?:\n\s*)" + f + ".*\\s*=\\s*(?:.*?);$", RegexOptions.Multiline);
                    txt = RemoveString(rx, txt);
                }
                WriteFile(file, txt, logger);
            }
            catch (Exception ex)
            {
                NotifyException(ex, logger);
                return false;
            }
            return true;
        }         
    }
}
