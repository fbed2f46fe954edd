using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace HHTools.Utils
{
    /// <summary>
    /// Path helpers working on '/'-separated paths.
    /// </summary>
    public static class UTPath
    {
        /// <summary>
        /// Joins two parts with exactly one '/' between them.
        /// </summary>
        public static string Join(string a, string b)
        {
            if (string.IsNullOrEmpty(a))
                return b ?? "";
            if (string.IsNullOrEmpty(b))
                return a;
            return a.TrimEnd('/', '\\') + "/" + b.TrimStart('/', '\\');
        }

        public static string NormalizePath(string path)
        {
            return NormalizePath(path, false);
        }

        /// <summary>
        /// Turns '\' into '/', drops empty and "." parts, resolves "..", and ends the path with a
        /// '/' only when keepTrailingSlash is set.
        /// </summary>
        public static string NormalizePath(string path, bool keepTrailingSlash)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string p = path.Replace('\\', '/');
            bool rooted = p.StartsWith("/");
            bool unc = p.StartsWith("//");
            List<string> parts = new List<string>();
            foreach (string part in p.Split('/'))
            {
                if (part.Length == 0 || part == ".")
                    continue;
                if (part == ".." && parts.Count > 0 && parts[parts.Count - 1] != ".." && !parts[parts.Count - 1].EndsWith(":"))
                    parts.RemoveAt(parts.Count - 1);
                else
                    parts.Add(part);
            }
            string result = (unc ? "//" : rooted ? "/" : "") + string.Join("/", parts);
            if (keepTrailingSlash && !result.EndsWith("/"))
                result += "/";
            return result;
        }

        public static string TrimSlashes(string path)
        {
            return path == null ? null : path.Trim('/', '\\');
        }

        /// <summary>
        /// The part of path below root, as "a/b"; path itself when it is not below root.
        /// </summary>
        public static string Relativize(string root, string path)
        {
            string r = NormalizePath(root, true);
            string p = NormalizePath(path, false);
            if (p.StartsWith(r, StringComparison.OrdinalIgnoreCase))
                return p.Substring(r.Length);
            if (p.Equals(r.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                return "";
            return p;
        }

        /// <summary>
        /// The path that leads from the folder 'from' to 'to', with "../" where needed.
        /// </summary>
        public static string MakeRelativePath(string from, string to)
        {
            string[] f = NormalizePath(from, false).Split('/');
            string[] t = NormalizePath(to, false).Split('/');
            int common = 0;
            while (common < f.Length && common < t.Length && string.Equals(f[common], t[common], StringComparison.OrdinalIgnoreCase))
                common++;
            if (common == 0)
                return NormalizePath(to, false);
            IEnumerable<string> up = Enumerable.Repeat("..", f.Length - common);
            return string.Join("/", up.Concat(t.Skip(common)));
        }

        public static bool IsAbsolute(string path)
        {
            return Path.IsPathRooted(path);
        }

        public static string GetFolderName(string path)
        {
            string p = NormalizePath(path, false);
            if (string.IsNullOrEmpty(p))
                return p;
            int i = p.LastIndexOf('/');
            return i < 0 ? p : p.Substring(i + 1);
        }

        public static List<string> GetRecursiveFilesInDirectory(string root)
        {
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => NormalizePath(f, false)).ToList();
        }
    }

    public static class FileOperations
    {
        /// <summary>
        /// Deletes a file or a folder with its content; unless permanently is set, it goes to the
        /// recycle bin.
        /// </summary>
        public static void DeleteFileOrFolder(string path, bool permanently)
        {
            Microsoft.VisualBasic.FileIO.RecycleOption recycle = permanently ? Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently : Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin;
            if (Directory.Exists(path))
            {
                if (permanently)
                    Directory.Delete(path, true);
                else
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, recycle);
            }
            else if (System.IO.File.Exists(path))
            {
                if (permanently)
                    System.IO.File.Delete(path);
                else
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, recycle);
            }
        }
    }

    public static class FileUtils
    {
        /// <summary>
        /// Returns the name (without folder and extension) of the first free file or folder that
        /// follows the given one: trailing digits are counted up from theirs, or from 0 after '_'.
        /// </summary>
        public static string FindNextValidFileNameIncrement(string path, bool isFolder)
        {
            string p = path.TrimEnd('/', '\\');
            string dir = Path.GetDirectoryName(p) ?? "";
            string ext = isFolder ? "" : Path.GetExtension(p);
            string stem = isFolder ? Path.GetFileName(p) : Path.GetFileNameWithoutExtension(p);
            string baseName = stem.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            int n = 0;
            if (baseName.Length < stem.Length)
                n = int.Parse(stem.Substring(baseName.Length));
            else if (!baseName.EndsWith("_"))
                baseName += "_";
            while (true)
            {
                string candidate = baseName + n;
                string full = Path.Combine(dir, candidate + ext);
                if (!Directory.Exists(full) && !System.IO.File.Exists(full))
                    return candidate;
                n++;
            }
        }
    }

    public static class Command
    {
        /// <summary>
        /// Runs a command line through cmd.exe and waits for it; true when it exits with 0.
        /// </summary>
        public static bool RunCommandLine(string commandLine)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/C " + commandLine);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
