/*
 * Adds simulation cache field declarations to particle descriptors in every .pkfx file under a
 * base folder. OnProcess builds the shared regexes once and calls UpdateFile for each file.
 * UpdateFile selects each $LOCAL$ CParticleDescriptor that uses a simulation cache, has a cache
 * path and has no SimCacheFields yet. For each one it calls _FillSimCacheFields, which reads the
 * binary cache through _ReadSimCacheHeader and _ReadSimCacheFieldHeader to get field names and
 * channel layouts. For every field, a CParticleFieldDeclaration block is appended to the end of
 * the file text, and a SimCacheFields list referencing those blocks is inserted at the end of the
 * descriptor body.
 */
namespace HHTools
{
    public class ConversionAction_37420 : ConversionAction
    {
        public ConversionAction_37420() : base(1, 12, 0, 37420, true) { }

        public override string Description()
        {
            return "    Simulation caches : Add simulation cache fields to particle descriptors";
        }

        /// <summary>
        /// This is compared with the first four characters read from a cache file. Any other value
        /// means the file has no usable fields.
        /// </summary>
        const string HeaderMagic = "PKSC";
        /// <summary>
        /// This generator is shared by every file this instance processes. It produces the
        /// eight-hex-digit suffixes of new declaration names.
        /// </summary>
        System.Random _Rand = new System.Random();
        /// <summary>
        /// Holds only the header values this action uses. The other five UInt32 header fields are
        /// read and thrown away.
        /// </summary>
        public struct SFileHeader
        {
            public char[]   m_Magic;
            public System.UInt32 m_Version;
            public System.UInt32 m_FieldCount;
        }
        /// <summary>
        /// One per cached field. m_ChannelType holds an EChanelType value, where 0 is a 32-bit int
        /// and 1 and 2 are 32-bit and 16-bit floats.
        /// </summary>
        public struct SFieldHeader
        {
            public enum EChanelType
            {
                // i32
                ChannelType_I32 = 0,

                // f32
                ChannelType_F32,

                // f16
                ChannelType_F16,

                //--------------------------------------------------
                __MaxFieldTypes
            }

            public System.UInt32 m_ChannelCount;
            public byte     m_ChannelType;
        }


        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            if (basePath == null || basePath.Length == 0)
            {
                return false;
            }

            try
            {
                bool bSuccess = true;
                if (_RxDescriptor == null)
                {
                    // Without Singleline, "." stays on one line, so $LOCAL$ must be on the same
                    // line as CParticleDescriptor. The "content" group then lazily takes
                    // everything up to the first "}" followed by whitespace. (\s|.) is what lets
                    // that body span lines.
                    _RxDescriptor = new System.Text.RegularExpressions.Regex(@"CParticleDescriptor.*\$LOCAL\$.*\s*\{(?<content>(\s|.)*?)\}\s",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled);
                }

                if (_RxUseSimCache == null)
                    _RxUseSimCache = new System.Text.RegularExpressions.Regex(@"UseSimulationCache\s*=\s*(?<value>(\s|.)*?);\s*",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);

                if (_RxSimCachePath == null)
                    _RxSimCachePath = new System.Text.RegularExpressions.Regex(@"SimulationCachePath\s*=\s*""(?<value>(\s|.)*?)"";\s*",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);

                if (_RxSimCacheLerpPos == null)
                    _RxSimCacheLerpPos = new System.Text.RegularExpressions.Regex(@"SimulationCacheLerpPos\s*=\s*(?<value>(\s|.)*?);\s*",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);
                
                if (_RxSimCacheLerpAll == null)
                    _RxSimCacheLerpAll = new System.Text.RegularExpressions.Regex(@"SimulationCacheLerpAll\s*=\s*(?<value>(\s|.)*?);",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);

                if (_RxSimCacheFields == null)
                    _RxSimCacheFields = new System.Text.RegularExpressions.Regex(@"\s*SimCacheFields\s*=\s*\{(\s|.)*?\}",
                                                                    System.Text.RegularExpressions.RegexOptions.Multiline |
                                                                    System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                    System.Text.RegularExpressions.RegexOptions.Singleline);

                foreach (string fullPath in System.IO.Directory.EnumerateFiles(basePath, "*.pkfx", System.IO.SearchOption.AllDirectories))
                {
                    string filePath = fullPath.Replace("\\", "/");
                    // This uses the class's own UpdateFile rather than the base versioned update.
                    // Every file is therefore read and written again by this action.
                    bSuccess &= UpdateFile(filePath, logger);
                }
                return bSuccess;
            }
            catch (System.Exception ex)
            {
                NotifyException(ex, logger);
            }
            return false;
        }

        bool UpdateFile(string filePath, Utils.IOutputLogger logger)
        {
            try
            {
                RunCommandLineBeforeUpgrading(filePath);
                string fileTxt = System.IO.File.ReadAllText(filePath);
                // dst starts as the full original text. The new declarations are appended to its
                // end, and the SimCacheFields lists are inserted inside it.
                string dst = fileTxt;
                // dstId counts the characters already inserted before later descriptors. It is
                // added to match offsets taken from fileTxt to find the same spot in dst.
                int dstId = 0;

                // find particle descriptors
                System.Text.RegularExpressions.MatchCollection matchesDescriptors = _RxDescriptor.Matches(fileTxt);
                foreach (System.Text.RegularExpressions.Match m in matchesDescriptors)
                {
                    string srcDescriptor = m.Groups["content"].Value;
                    // A descriptor that already has a SimCacheFields list is skipped, which keeps
                    // a second run from adding duplicates.
                    if (_RxSimCacheFields.Match(srcDescriptor).Success)
                        continue;

                    System.Text.RegularExpressions.Match mUsingSimCache = _RxUseSimCache.Match(srcDescriptor);
                    // Only the exact text "False" disables a descriptor. A missing
                    // UseSimulationCache line also skips it.
                    if (!mUsingSimCache.Success || mUsingSimCache.Groups["value"].Value == "False")
                        continue;

                    System.Text.RegularExpressions.Match mSimCachePath = _RxSimCachePath.Match(srcDescriptor);
                    // A descriptor without a quoted SimulationCachePath has nothing to read and is
                    // skipped.
                    if (!_RxSimCachePath.Match(srcDescriptor).Success)
                        continue;
                    System.Text.RegularExpressions.Match mSimCacheLerpPos = _RxSimCacheLerpPos.Match(srcDescriptor);
                    System.Text.RegularExpressions.Match mSimCacheLerpAll = _RxSimCacheLerpAll.Match(srcDescriptor);
                    string simCachePath = mSimCachePath.Groups["value"].Value;
                    bool lerpAll = mSimCacheLerpAll.Success && (mSimCacheLerpAll.Groups["value"].Value.ToLower() == "true");
                    // When lerpAll is true, lerpPos is true too. Either flag needs the value
                    // "true" in any letter case.
                    bool lerpPos = lerpAll || (mSimCacheLerpPos.Success && mSimCacheLerpPos.Groups["value"].Value.ToLower() == "true");

                    // read simulation cache
                    System.Collections.Generic.List<SFieldHeader> fieldHeaders = new System.Collections.Generic.List<SFieldHeader>();
                    System.Collections.Generic.List<string> fieldNames = new System.Collections.Generic.List<string>();
                    // A read failure abandons the whole file before it is written, so changes
                    // already made to dst for earlier descriptors are lost.
                    if (!_FillSimCacheFields(simCachePath, ref fieldHeaders, ref fieldNames))
                        return false;

                    // This covers a cache file that does not exist, has the wrong magic or
                    // declares no fields. All of these return true with empty lists.
                    if (fieldHeaders.Count == 0)
                        continue;

                    // insert simulation cache field declarations
                    int simCacheFieldsId = m.Groups["content"].Index + m.Groups["content"].Length + dstId;

                    System.Collections.Generic.List<string> fieldIds = new System.Collections.Generic.List<string>();
                    for (int iFieldHeader = 0; iFieldHeader < fieldHeaders.Count; iFieldHeader++)
                    {
                        SFieldHeader header = fieldHeaders[iFieldHeader];

                        System.UInt32 chanelCount = header.m_ChannelCount;
                        // Any channel type other than I32, including values outside the enum, is
                        // declared as a float.
                        bool isF32orF16 = header.m_ChannelType != (byte)SFieldHeader.EChanelType.ChannelType_I32;
                        // For example, a 3-channel float field becomes "float3", and a 1-channel
                        // int field becomes "int" with no suffix.
                        string fieldType = (isF32orF16 ? "float" : "int") + ((chanelCount > 1) ? chanelCount.ToString() : "");
                        // With only lerpPos set, interpolation is enabled for the field named
                        // exactly "Position" and no other.
                        string enableLerp = (lerpAll || (lerpPos && fieldNames[iFieldHeader] == "Position")) ? "true" : "false";

                        string declFieldId = _Rand.Next().ToString("X8");
                        // The id is drawn again until it appears nowhere in the current text, so
                        // it cannot clash with an existing name or an id drawn earlier.
                        while (dst.Contains(declFieldId))
                            declFieldId = _Rand.Next().ToString("X8");

                        // Declarations are appended after everything else in the file, so they
                        // never shift the descriptor offsets used for the inserts.
                        dst += "\nCParticleFieldDeclaration\t$LOCAL$/CParticleFieldDeclaration_" + declFieldId + "\n{\n";
                        dst += "\tFieldName = \"" + fieldNames[iFieldHeader] + "\";\n";
                        dst += "\tFieldType = " + fieldType + ";\n";
                        dst += "\tEnableSimCacheLerp = " + enableLerp + ";\n";
                        dst += "}";
                        fieldIds.Add(declFieldId);
                    }

                    // Every entry, including the last, is followed by a comma, and the list ends
                    // with "};" on its own line.
                    string fieldDecls = "\tSimCacheFields = \n\t{";
                    foreach (string fieldId in fieldIds)
                        fieldDecls += "\n\t\t\"$LOCAL$/CParticleFieldDeclaration_" + fieldId + "\",";
                    fieldDecls += "\n\t};\n";

                    dst = dst.Insert(simCacheFieldsId, fieldDecls);
                    // Later descriptors come after this insert point, so their offsets move by the
                    // inserted length.
                    dstId += fieldDecls.Length;
                }

                // The file is written even when no descriptor changed, which rewrites it with the
                // same content.
                System.IO.File.WriteAllText(filePath, dst);
            }
            catch (System.Exception ex)
            {
                NotifyException(ex, logger);
                return false;
            }

            return true;
        }

        SFileHeader _ReadSimCacheHeader(System.IO.BinaryReader reader)
        {
            SFileHeader res = new SFileHeader();
            // The header is 32 bytes in total: four characters, then seven UInt32 values. Only the
            // version and the field count are kept, and the rest are read just to move past them
            // to the field table.
            res.m_Magic = reader.ReadChars(4);
            res.m_Version = reader.ReadUInt32();
            res.m_FieldCount = reader.ReadUInt32();
            reader.ReadUInt32(); // DataBegin
            reader.ReadUInt32(); // DataSize
            reader.ReadUInt32(); // DataCount
            reader.ReadUInt32(); // Capacity
            reader.ReadUInt32(); // Count
            return res;
        }

        SFieldHeader    _ReadSimCacheFieldHeader(System.IO.BinaryReader reader)
        {
            SFieldHeader    res = new SFieldHeader();
            // Each field header is eight bytes: a UInt32 channel count, a one-byte type and three
            // padding bytes.
            res.m_ChannelCount = reader.ReadUInt32();
            res.m_ChannelType = reader.ReadByte();
            reader.ReadBytes(3); // padding
            return res;
        }

        bool    _FillSimCacheFields(string path, ref System.Collections.Generic.List<SFieldHeader> outFieldHeaders, ref System.Collections.Generic.List<string> outFieldNames)
        {
            if (!System.IO.File.Exists(path))
            {
                // A path that does not exist as given is tried relative to the project root. If
                // that also does not exist, the result is success with no fields, and the caller
                // skips the descriptor.
                path = Editor.m_ProjectSettings.RootProjectFolder + "/" + path;
                if (!System.IO.File.Exists(path))
                    return true;
            }

            // FileShare.ReadWrite lets the cache be opened while another process has it open for
            // writing.
            System.IO.FileStream fileStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream);

            bool    bSuccess = true;
            try
            {
                SFileHeader header = _ReadSimCacheHeader(reader);
                string magic = new string(header.m_Magic);
                // A wrong magic or a zero field count leaves both lists empty and still returns
                // true.
                if (magic == HeaderMagic && header.m_FieldCount > 0)
                {
                    // Each field is stored as a null-terminated name immediately followed by its
                    // eight-byte header.
                    for (ulong i = 0; i < header.m_FieldCount; i++)
                    {
                        // field name
                        string fieldName = "";
                        char c;
                        // If the stream ends before a NUL character, ReadChar throws. The catch
                        // below then turns that into a false result.
                        while ((c = reader.ReadChar()) != 0)
                            fieldName += c;

                        // field header
                        SFieldHeader fieldHeader = _ReadSimCacheFieldHeader(reader);
                        // m_ChannelCount is unsigned, so this only rejects a count of zero. The
                        // lists may already hold earlier fields, but the caller abandons the file
                        // on false.
                        if (fieldHeader.m_ChannelCount <= 0)
                        {
                            reader.Dispose();
                            fileStream.Close();
                            return false;
                        }
                        outFieldHeaders.Add(fieldHeader);
                        outFieldNames.Add(fieldName);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any read error, such as a truncated file, makes the result false, and the reader
                // and stream are still closed below.
                bSuccess = false;
            }

            reader.Dispose();
            fileStream.Close();

            return bSuccess;
        }

        // --------------------------------------------------
        // Class interface

        private System.Text.RegularExpressions.Regex _RxDescriptor;
        private System.Text.RegularExpressions.Regex _RxUseSimCache;
        private System.Text.RegularExpressions.Regex _RxSimCachePath;
        private System.Text.RegularExpressions.Regex _RxSimCacheLerpPos;
        private System.Text.RegularExpressions.Regex _RxSimCacheLerpAll;
        private System.Text.RegularExpressions.Regex _RxSimCacheFields;
    }
}
