using HHActions;
using HHTools.Utils;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace HHTools {
    /// <summary>
    /// Upgrade step that hands each project file to the native upgrader and stamps the current
    /// version on what comes back.
    /// </summary>
    public class ConversionAction_NativeProxy : ConversionAction {
        string m_Description;

        public ConversionAction_NativeProxy(System.Version version, string description) : base(version, true)
        {
            m_Description = description;
        }
        
        public override string Description() {
            return m_Description; 
        }

        /// <summary>
        /// Upgrades every .pkfx file under basePath, in all subfolders. It returns false for a null
        /// or empty path, and also if any file fails. The other files are still processed after one
        /// fails.
        /// </summary>
        public override bool OnProcess(string basePath, string projectUserPath, IOutputLogger logger) {
            if(basePath != null && basePath.Length > 0) {
                try {
                    bool res = true;
                    foreach(string filePath in Directory.EnumerateFiles(basePath, "*.pkfx", SearchOption.AllDirectories)) {

                        // Backslashes are turned into forward slashes before the path reaches the
                        // upgrader.
                        string formattedPath = filePath.Replace("\\", "/");
                        // The &= keeps a single failure in the result without stopping the loop.
                        res &= UpdateFile_HBORaw(formattedPath, logger, Revision);
                    }
                    return res;
                }
                catch(Exception e) {
                    NotifyException(e, logger);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops a leading "Version = ...;" header and any line breaks right after it. This lets
        /// two texts be compared on their body alone. Text with no such header, or with ';' at
        /// index 0, comes back unchanged.
        /// </summary>
        String _RemoveVersion(string fileTxt)
        {
            if (fileTxt.StartsWith("Version = "))
            {
                int myIndex = fileTxt.IndexOf(";");    // nous sommes dans un xml transformé, le separateur est donc generiquement ";"
                if (myIndex > 0)
                {
                    myIndex++;
                    while (myIndex < fileTxt.Length && (fileTxt[myIndex] == '\n' || fileTxt[myIndex] == '\r'))
                        myIndex++;
                    return fileTxt.Substring(myIndex);
                }
            }
            return fileTxt;
        }

        /// <summary>
        /// Upgrades one file. A file with no leading "Version" header is treated as V1 and always
        /// upgraded. The file is rewritten only when the body really changed.
        /// </summary>
        protected bool UpdateFile_HBORaw(string filePath, IOutputLogger logger, Version revision) {
            try {
                RunCommandLineBeforeUpgrading(filePath);
                String fileTxt = System.IO.File.ReadAllText(filePath);
                String newFileTxt = fileTxt;
                String fileVersion = "";
                bool isV1 = true;
                int myOffset = 0;
                // check version
                if (fileTxt.StartsWith("Version"))
                {
                    // The version text is everything before the first ';'. For example, "Version =
                    // 1.2.3;" gives "1.2.3", which is compared part by part with revision.
                    myOffset = newFileTxt.IndexOf(";");   // Version est forcement le premier élément du XML, et donc EXISTE
                    if (myOffset > 0)
                    {
                        fileVersion = newFileTxt.Substring(0, myOffset);
                        fileVersion = Regex.Replace(fileVersion, @"\s+", "");    // retrait espaces et \r\n div
                        int sep = fileVersion.IndexOf("=");
                        fileVersion = fileVersion.Substring(sep + 1, fileVersion.Length - sep - 1);  // recup valeur a droite du =
                        isV1 = false;
                    }
                }
                // A version that is not dotted numbers makes Version.Parse throw. The catch below
                // then reports the file as failed.
                if (isV1 || Version.Parse(fileVersion) < revision) {
                    newFileTxt = UpgradeFileTxt_HBO(filePath, newFileTxt, logger);

                    // save only if modified
                    String noTabFileTxtNew = _RemoveVersion(newFileTxt).Replace("\r", "");  // Xml aime bien avoir du \r\n, on l'enlève pour la compa
                    String noTabFileTxtOld = _RemoveVersion(fileTxt).Replace("\r", "");     // On enleve juste les \r, pour la comparaison
                    if (noTabFileTxtNew != noTabFileTxtOld) {
                        // The new header always uses "\n" and the current version string.
                        newFileTxt = "Version = " + VersionString() + ";\n" + noTabFileTxtNew;
                        WriteFile(filePath, newFileTxt, logger);
                    }
                }
            }
            catch(Exception e) {
                NotifyException(e, logger);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty input is returned as it is. An empty result from the native upgrader counts as
        /// failure and is thrown.
        /// </summary>
        protected override string UpgradeFileTxt_HBO(string filePath, string fileTxt, IOutputLogger logger) {
            if(string.IsNullOrEmpty(fileTxt)) { return fileTxt; }

            string result = EditorBackend.RunNativeUpgrade(filePath, fileTxt, Revision);
            if(String.IsNullOrEmpty(result))
                throw new Exception("Native upgrade failed. File=\"" + filePath + "\"");
            return result;
        }
    }
}
