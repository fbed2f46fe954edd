/*
 * Merges each .pkma material file into the .pkml file of the same name, then deletes the .pkma and
 * any folders named *.pkma.png. For each pair, RenameDuplicates first gives material nodes names
 * that are not already used in the .pkml text. ReplaceExistingLinks then turns .pkml references
 * into the material file into local references, renaming the target node if needed. The shared
 * regexes are created in OnProcess before any merge.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace HHTools
{
public class ConversionAction_20332 : ConversionAction
{
	public ConversionAction_20332() : base(1, 5, 5, 20332, false) { }

	public override string Description() { return "    Merges pkma and pkml resources"; }
	public override bool OnProcess(string basePath, string projectUserPath, HHTools.Utils.IOutputLogger logger)
	{
		if (basePath == null || basePath.Length <= 0)
			return false;

		try
		{
			bool error = true;
			m_PkmaRefsRegex = new Regex(@""".*pkma/.*""", RegexOptions.Multiline | RegexOptions.Compiled);
			m_NodeRegex = new Regex(@"\s\$LOCAL\$/(?<nodeName>(.|\s)*?)\s", RegexOptions.Multiline | RegexOptions.Compiled);
			m_MaterialLinkRegex = new Regex(@"MaterialProxy\s*=\s*""(?<path>(.|\s)*?)\.pkma/", RegexOptions.Multiline | RegexOptions.Compiled);

			var files = System.IO.Directory.EnumerateFiles(basePath, "*.pkma", System.IO.SearchOption.AllDirectories);
			foreach (var filePath in files)
			{
				// ChangeExtension with an empty extension keeps the dot, so "a/Rock.pkma" becomes
				// "a/Rock." and the merge step appends "pkml" or "pkma" to it.
				error &= MergeMaterialProxies(System.IO.Path.ChangeExtension(filePath, ""), logger);
			}

			// These folders are deleted after all merges, including when some merge failed.
			var pkmaPngFolders = System.IO.Directory.EnumerateDirectories(basePath, "*.pkma.png", System.IO.SearchOption.AllDirectories);
			foreach (var folderPath in pkmaPngFolders)
			{
				HHTools.Utils.FileOperations.DeleteFileOrFolder(folderPath, false);
			}

			return error;
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
		}
		return false;
	}

	private bool MergeMaterialProxies(string filePath, HHTools.Utils.IOutputLogger logger)
	{
		string pkml = filePath + "pkml";
		string pkma = filePath + "pkma";

		// A material file with no partner is deleted without merging and counts as success.
		if (!System.IO.File.Exists(pkml))
		{
			logger.AddMessageLog(HHTools.Utils.ELogSeverity.Info, Revision.ToString(), "Couldn't find '" + pkml + "' to merge with");
			DeleteFile(pkma, logger);
			return true;
		}

		try
		{
			RunCommandLineBeforeUpgrading(pkml);
			RunCommandLineBeforeUpgrading(pkma);

			string mergedFileTxt = System.IO.File.ReadAllText(pkml);
			string materialsFileTxt = System.IO.File.ReadAllText(pkma);

			// Operates on the 2 texts
			if (RenameDuplicates(ref mergedFileTxt, ref materialsFileTxt, pkma, logger)				// Rename duplicate node names, if needed
					&& ReplaceExistingLinks(ref mergedFileTxt, ref materialsFileTxt, pkma, logger)	// Replace existing links inside the file to merge
			)
			{
				// Assemble the final file
				mergedFileTxt += "\n";
				// This is reached only when both steps succeeded; duplicates are renamed first so
				// that links resolve against final names. If either step fails, nothing is written
				// and both files stay as they were.
				mergedFileTxt += materialsFileTxt;
				WriteFile(pkml, mergedFileTxt, logger);
				DeleteFile(pkma, logger);
			
				logger.AddMessageLog(HHTools.Utils.ELogSeverity.Info, Revision.ToString(), "Successfully merged " + pkma + " into " + pkml + ".");
			}
		}
		catch (System.Exception e)
		{
			NotifyException(e, logger);
			return false;
		}

		return true;
	}

	private bool ReplaceExistingLinks(ref string mergedFileTxt, ref string materialsFileTxt, string materialsFilePath, HHTools.Utils.IOutputLogger logger)
	{
		var link = m_PkmaRefsRegex.Match(mergedFileTxt);
		while (link.Success)
		{
			// For example, the link "Mats/Rock.pkma/Stone" in quotes gives "$LOCAL$/Stone", which
			// must exist in the material text.
			int lastIndexOfSlash = link.Value.LastIndexOf('/') + 1;

			string oldNodeName = "";
			string newNodeName = "";
			if(lastIndexOfSlash < link.Value.Length)
			{
				oldNodeName = "$LOCAL$/" + link.Value.Substring(lastIndexOfSlash).TrimEnd(new[] { '"' });
			}

			if (string.IsNullOrEmpty(oldNodeName) || !materialsFileTxt.Contains(oldNodeName))
			{
				logger.AddMessageLog(HHTools.Utils.ELogSeverity.Error, Revision.ToString(), "Invalid link in file : '" + materialsFilePath + "' -> " + link.Value);
				return false;
			}

			// The name is checked against the merged text so that the local reference cannot
			// collide. If it must change, the node is renamed in the material text as well.
			newNodeName = DetermineAvailableNodeName(mergedFileTxt, oldNodeName);
			if (newNodeName != oldNodeName)
			{
				materialsFileTxt = materialsFileTxt.Replace(oldNodeName, newNodeName);
			}

			mergedFileTxt = mergedFileTxt.Remove(link.Index, link.Length);
			mergedFileTxt = mergedFileTxt.Insert(link.Index, "\"" + newNodeName + "\"");

			// Matching restarts from the start; the replaced link no longer holds "pkma/", so each
			// link is handled once.
			link = m_PkmaRefsRegex.Match(mergedFileTxt);
		}

		return true;
	}

	private bool RenameDuplicates(ref string mergedFileTxt, ref string materialsFileTxt, string materialsFilePath, HHTools.Utils.IOutputLogger logger)
	{
		// A node name is the text between "$LOCAL$/" and the next whitespace, and whitespace is
		// required before "$LOCAL$/".
		var nodeName = m_NodeRegex.Match(materialsFileTxt);
		while (nodeName.Success)
		{
			bool hasChanged = false;
			string oldName = "$LOCAL$/" + nodeName.Groups["nodeName"].Value;
			string newName = DetermineAvailableNodeName(mergedFileTxt, oldName);

			if (oldName != newName)
			{
				logger.AddMessageLog(HHTools.Utils.ELogSeverity.Info, Revision.ToString(), "Renaming node in " + materialsFilePath + " : " + oldName + " -> " + newName);
				// Replace changes every occurrence, so references to the node inside the material
				// file follow the rename. The scan then restarts because positions have shifted.
				materialsFileTxt = materialsFileTxt.Replace(oldName, newName);
				hasChanged = true;
			}

			if (hasChanged)
				nodeName = m_NodeRegex.Match(materialsFileTxt);
			else
				nodeName = nodeName.NextMatch();
		}

		return true;
	}

	/// <summary>
	/// Appends "_0", "_1" and so on until the name no longer appears anywhere in the text. For
	/// example, with "$LOCAL$/Mat" and "$LOCAL$/Mat_0" both present, the result is "$LOCAL$/Mat_1".
	/// The check is a substring test, so a longer name that contains the candidate also counts as
	/// taken.
	/// </summary>
	private string DetermineAvailableNodeName(string mergedFileTxt, string name)
	{
		string nameTemp = name;
		int index = 0;

		while (mergedFileTxt.Contains(nameTemp))
		{
			nameTemp = name + "_" + index++;
		}

		return nameTemp;
	}

	private delegate bool _ValidateFileForReplacement(string path);
	Regex m_PkmaRefsRegex, m_NodeRegex, m_MaterialLinkRegex;
}

}
