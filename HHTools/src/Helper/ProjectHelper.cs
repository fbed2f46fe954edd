/*
 * Keeps the editor's list of local project settings and creates settings for new or newly
 * referenced projects. LoadProjectList reads every .xml file in ProjectListFolder into
 * ProjectLocalSettings objects and caches them in CachedProjectList. CreateNewProject reads that
 * cache to keep project names unique, so LoadProjectList must have run first. It then makes sure
 * the project folder holds a LastRevision.txt file and passes the new settings through the
 * AdvancedProjectSettings singleton, with or without its dialog.
 */
using HHDock;
using HHTools.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace HHTools.Helper
{
    public class ProjectHelper
    {
		/// <summary>
		/// Rebuilt from Editor.UserInfos.ProjectDataFolder on each read, so it follows any change
		/// to that folder.
		/// </summary>
		public static string										ProjectListFolder { get { return (Editor.UserInfos.ProjectDataFolder + "/Editor/Local/Projects/"); } }

		/// <summary>
		/// Uses the folder's last path segment as the project name and the folder as both pack path
		/// and project directory, with no settings dialog. Returns null if an exception is caught,
		/// and also when CreateNewProject itself declines.
		/// </summary>
		public	static ProjectLocalSettings							AddNewProjectReference(string folderPath, string projectFileName)
		{
			try
			{
				string projectName = Path.GetFileName(folderPath);
				return (CreateNewProject(projectName, folderPath, folderPath, projectFileName, false));
			}
			catch
			{
				MessageBox.Show("Can't open PopcornFX project", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return (null);
		}
		public static List<ProjectLocalSettings>					CachedProjectList { get; private set; }
		/// <summary>
		/// Only files directly in the folder are read, and only those whose extension is exactly
		/// ".xml", since the comparison is case-sensitive. Files that load as null are skipped. Any
		/// exception shows an error and shuts the editor backend down, then returns null.
		/// </summary>
		public static List<ProjectLocalSettings>					LoadProjectList()
        {
            try
            {
                List<string> filesAndDirs = Directory.EnumerateFiles(ProjectListFolder).ToList<string>();
                List<ProjectLocalSettings> localSettingsList = new List<ProjectLocalSettings>();
                foreach (string file in filesAndDirs)
                {
                    if (Path.GetExtension(file) == ".xml")
                    {
                        ProjectLocalSettings settings = ProjectLocalSettings.LoadFromXml(file);
                        if (settings != null)
                            localSettingsList.Add(settings);
                    }
                }
				foreach (var lSettings in localSettingsList)
				{
					lSettings.CleanRecentFilesIFN();
				}
				// Replaces the cache that CreateNewProject checks for duplicate names.
				CachedProjectList = localSettingsList;
                return (localSettingsList);
            }
            catch
            {
                MessageBox.Show("Could not EnumerateFiles in this Folder " + ProjectListFolder, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                EditorBackend.Shutdown();
            }
            return (null);
        }

		public static ProjectLocalSettings CreateNewProject(string newProjectName, string packPath, bool showAdvancedSettings)
		{
			// Uses packPath as the project directory too, with the default project file name.
			return (CreateNewProject(newProjectName, packPath, packPath, null, showAdvancedSettings));
		}

		public static ProjectLocalSettings CreateNewProject(string newProjectName, string packPath, string absProjectDir, string projectFileName, bool showAdvancedSettings)
		{
			List<ProjectLocalSettings> projectSettingsList = CachedProjectList;

			string revisionPath = absProjectDir + "/" + "LastRevision.txt";
			// A null projectFileName falls back to the default project file name.
			string fullPath = absProjectDir + "/" + (projectFileName ?? "PopcornProject.pkproj");

			if (string.IsNullOrEmpty(newProjectName) == false)
			{
				int Index = 1;
				// Suffixes pile up on the already-changed name: if "Fx" and "Fx_1" both exist, the
				// name becomes "Fx_1", then "Fx_1_2", not "Fx_2".
				while (projectSettingsList.Where(p => (p != null && p.ProjectName == newProjectName)).ToList().Count > 0)
				{
					newProjectName += "_" + (Index++);
				}
				// An existing LastRevision.txt skips the write; otherwise a failed write ends in
				// the error below and a null result.
				if (System.IO.File.Exists(revisionPath) || Editor.WriteRevision(absProjectDir, Editor.Revision))
				{
					var lLocalSettings = new ProjectLocalSettings(newProjectName);
					lLocalSettings.ProjectPath = fullPath;
					lLocalSettings.LoadGlobalSettingsIFP();
					// The dialog singleton works on this settings object, so the same instance is
					// returned once validated.
					AdvancedProjectSettings.Instance.Bind(lLocalSettings);
					if (showAdvancedSettings)
					{
						AdvancedProjectSettings.Instance.ShowDialog();
						// If the dialog is not validated, control falls through to the null
						// return.
						if (AdvancedProjectSettings.Instance.Validate)
							return (lLocalSettings);
					}
					else
					{
						AdvancedProjectSettings.Instance.OnValidate();
						return (lLocalSettings);
					}
				}
				else
				{
					MessageBox.Show("Could not write LastRevision.txt in folder :\n" + packPath, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			else
			{
				MessageBox.Show("New ProjectName must not be empty !", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return (null);
		}
    }
}
