/*
 * Scans a folder of per-frame JSON exports, checks them and starts a background import into a
 * single simulation cache file. Browse drives the flow: it lists and sorts the .json files by
 * frame number, pre-parses every frame with ProcessFrames to collect point counts, timestamps and
 * point attributes, and warns about attributes that change between frames. It then shows
 * NewImportedSimulation so the user can pick the target name, folder, frame range, decimation and
 * fields. Finally it builds the chosen file subset and hands it to ImportSim, which queues
 * EditorBackend.ImportSimCache on the editor's PK thread.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Threading.Tasks;
using Ookii.Dialogs.Wpf;
using HHTools.Controls;
using HHTools.Resources;
using HHTools.Utils;

namespace HHTools
{
	/// <summary>
	/// Interaction logic for ImportHoudiniSim.xaml
	/// </summary>
	public partial class ImportHoudiniSim : Window, INotifyPropertyChanged
	{
		// notify property changed
		public event PropertyChangedEventHandler PropertyChanged;
		// Simple bool to validate export
		public bool Validate							= false;
		/// <summary>
		/// Folder passed to the constructor; the import target is taken from the content browser
		/// selection instead.
		/// </summary>
		private String DestFolder;

		// Project Name
		public static readonly DependencyProperty CurrentProjectSettingsProperty =
				DependencyProperty.Register(
						"CurrentProjectSettings",
						typeof(ProjectLocalSettings),
						typeof(ImportHoudiniSim),
					   new PropertyMetadata(null, OnTextPropertyChanged)
				);
		//
		public static readonly DependencyProperty ProjectsProperty =
				DependencyProperty.Register(
						"Projects",
						typeof(List<ProjectLocalSettings>),
						typeof(ImportHoudiniSim),
					   new PropertyMetadata()
				);
		public static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			ImportHoudiniSim CP = d as ImportHoudiniSim;
			// Tells bindings to re-read IsProjectSettingsEnabled whenever CurrentProjectSettings
			// changes.
			if (CP.PropertyChanged != null)
				CP.PropertyChanged(CP, new PropertyChangedEventArgs("IsProjectSettingsEnabled"));
		}
		public HHTools.Helper.RegistrationInfos UserInfos
		{
			get { return Editor.UserInfos; }
		}

		public ImportHoudiniSim(String PathFolder)
		{
			InitializeComponent();
			DestFolder = PathFolder;
		}

		/// <summary>
		/// Reads each file as text and finds values by searching for key substrings, not with a
		/// JSON parser. It fills attributes with one entry per distinct point attribute and frames
		/// with one entry per file. It returns the number of frames that have points, or 0 with
		/// error set on the first bad file.
		/// </summary>
		private int		ProcessFrames(List<string> directoryContent, ref List<SimCacheField> attributes, ref List<SimCacheFrame> frames, ref string error)
		{
			// Attribute names in this project-wide list are added with Hidden visibility.
			List<string>	ignoredAttrFilters = Editor.m_ProjectSettings.GlobalSettings.SimCacheAttrFiltersList;

			int				frameParsedCount = 0;
			int				particleCountMax = 0;
			float			prevFrameTimestamp = 0.0f;
			int				particleCount;

			int				attrStartIndex;
			int				attrEndIndex;
			int				attrSummaryEndIndex;
			int				attrSize;

			int				attrNameStartIndex;
			int				attrSizeStartIndex;
			int				attrStorageStartIndex;
			int				attrStorageEndIndex;
			string			attrSizeStr;
			string			attrStorageStr;

			bool			isIntAttr;
			bool			isLowPrecisionAttr;
			Visibility		visibility;

			foreach (string filepath in directoryContent)
			{
				// A null or empty path returns 0 without setting error, so Browse reports an empty
				// simulation.
				if (String.IsNullOrEmpty(filepath))
					return 0;
				// filename is like name.$F.json, so GetFileNameWithoutExtension
				// will return name.$F.
				string basename = Path.GetFileNameWithoutExtension(filepath);

				string fileContent = System.IO.File.ReadAllText(filepath);
				if (String.IsNullOrWhiteSpace(fileContent))
				{
					error = "Error in file '" + filepath + "': Empty file";
					return 0;
				}

				// Retrieve point count

				{
					// Caution: Fragile parser! Modify with care!
					var	indexOfPointAttributes = fileContent.IndexOf("pointcount");
					if (indexOfPointAttributes < 0)
					{
						error = "Error in file '" + filepath + "': Couldn't determine point count";
						return 0;
					}
					// Skips the 10 letters of pointcount plus the closing quote and comma, so
					// "pointcount",1500, yields the substring 1500.
					indexOfPointAttributes += 12;
					var	indexOfComma = indexOfPointAttributes <= fileContent.Length ? fileContent.IndexOf(",", indexOfPointAttributes) : -1;
					if (indexOfComma < 0 || !int.TryParse(fileContent.Substring(indexOfPointAttributes, indexOfComma - indexOfPointAttributes), out particleCount))
					{
						error = "Error in file '" + filepath + "': Couldn't determine point count";
						return 0;
					}
					if (particleCount < 0)
					{
						error = "Error in file '" + filepath + "': Frame contains < 0 points, unknown behavior";
						return 0;
					}
				}

				SimCacheFrame	currFrame = new SimCacheFrame();
				currFrame.ParticleCount = particleCount;

				// Frames with zero points are still added to frames but are not counted, checked
				// or scanned for attributes.
				if (currFrame.ParticleCount > 0)
				{
					frameParsedCount++;
					// Point counts must never drop from one non-empty frame to the next, because
					// particles are expected to persist.
					if (currFrame.ParticleCount < particleCountMax)
					{
						error = "Error in file '" + filepath + "': Frame contains less points than the previous one.\nPlease make sure no points are deleted over the simulation.";
						return 0;
					}

					particleCountMax = particleCount;

					// Retrieve time stamp

					{
						// Caution: Fragile parser! Modify with care!
						var	indexOfTime = fileContent.IndexOf("time\":");
						if (indexOfTime < 0)
						{
							error = "Error in file '" + filepath + "': Couldn't determine frame timestamp";
							return 0;
						}

						// Skips time": (6 characters), so "time":0.0416,... parses 0.0416 with the
						// invariant culture.
						indexOfTime += 6;
						var	indexOfComma = fileContent.IndexOf(",", indexOfTime);
						var	str = fileContent.Substring(indexOfTime, indexOfComma - indexOfTime);
						currFrame.Timestamp = float.Parse(str, CultureInfo.InvariantCulture);
						// Timestamps must not decrease; the first frame is compared against 0.
						if (currFrame.Timestamp < prevFrameTimestamp)
						{
							error = "Error in file '" + filepath + "': Invalid frame ordering, please make sure to export the frames with FILENAME.$F.json";
							return 0;
						}
						prevFrameTimestamp = currFrame.Timestamp;
					}

					// Moves past attribute_summary":" (20 characters), then to the text after the
					// point attributes: label, skipping 19 characters from its start.
					attrStartIndex = fileContent.IndexOf("attribute_summary\":\"") + 20;
					attrStartIndex = fileContent.IndexOf("point attributes:", attrStartIndex) + 19;

					attrEndIndex = fileContent.IndexOf("\t\t\t]\n\t\t]", attrStartIndex);
					// Attribute scanning stops at the closing tab-and-bracket sequence, or at the
					// end of the file if that sequence is absent.
					attrSummaryEndIndex = attrEndIndex > 0 ? attrEndIndex : fileContent.Length;

					attrNameStartIndex = fileContent.IndexOf("name\",\"", attrStartIndex);

					while (attrNameStartIndex >= 0 && attrNameStartIndex < attrSummaryEndIndex)
					{
						// Skips name"," (7 characters) to the first character of the attribute
						// name, which runs up to the next quote.
						attrNameStartIndex += 7;
						string attrName = fileContent.Substring(attrNameStartIndex, fileContent.IndexOf("\"", attrNameStartIndex) - attrNameStartIndex );

						attrSizeStartIndex = fileContent.IndexOf("size", attrNameStartIndex);
						if (attrSizeStartIndex < 0)
							break;
						// Skips size", so the channel count runs up to the next comma.
						attrSizeStartIndex += 6;

						var	indexOfComma = fileContent.IndexOf(",", attrSizeStartIndex);
						attrSizeStr = fileContent.Substring(attrSizeStartIndex, indexOfComma - attrSizeStartIndex);
						attrSize = int.Parse(attrSizeStr);

						attrStorageStartIndex = fileContent.IndexOf("storage", indexOfComma);
						if (attrStorageStartIndex < 0)
							break;
						// Skips storage"," (10 characters); any storage type containing int marks
						// the attribute as integer.
						attrStorageStartIndex += 10;
						attrStorageEndIndex = fileContent.IndexOf("\"", attrStorageStartIndex);
						attrStorageStr = fileContent.Substring(attrStorageStartIndex, attrStorageEndIndex - attrStorageStartIndex);
						isIntAttr = attrStorageStr.Contains("int");
						// Every attribute except id is flagged low precision.
						isLowPrecisionAttr = attrName != "id";

						visibility = ignoredAttrFilters.Contains(attrName) ? Visibility.Hidden : Visibility.Visible;

						SimCacheField existingField = attributes.Find(p => p.Name == attrName);
						if (existingField != null)
						{
							// An attribute seen in an earlier frame becomes invalid if its channel
							// count, integer storage or precision differs. Once invalid, it stays
							// invalid, and its RefCount still increases.
							if (existingField.IsValid && (existingField.ChannelCount != attrSize || existingField.IsInt != isIntAttr || existingField.IsLowPrecision != isLowPrecisionAttr))
							{
								existingField.IsValid = false;
							}
							existingField.RefCount++;
						}
						else
							attributes.Add(new SimCacheField(attrName, attrSize, isIntAttr, isLowPrecisionAttr, visibility));

						// Continues the search after this attribute's storage value so that the
						// same name entry is not matched again.
						attrNameStartIndex = fileContent.IndexOf("name\",\"", attrStorageEndIndex);
					}
				}
				frames.Add(currFrame);
			}
			return frameParsedCount;
		}

		public void	Browse()
		{
			VistaFolderBrowserDialog	dlg = new VistaFolderBrowserDialog();
			if (dlg.ShowDialog() == false)
				return;

			string	sourceDirectory = UTPath.NormalizePath(dlg.SelectedPath);
			string	defaultFilename = "";
			string	errorString = "";

			List<string>	filesToImport = null;
			if (Directory.Exists(sourceDirectory))
			{
				// Sorted with CompareStrings so frames are processed in numeric order, which the
				// timestamp check in ProcessFrames relies on.
				filesToImport = Directory.GetFiles(sourceDirectory).Where(c => c.EndsWith(".json")).ToList();
				filesToImport.Sort(CompareStrings);
				if (filesToImport.Count > 0)
				{
					// The first sorted file's name provides the default target name shown in the
					// import dialog.
					defaultFilename = Path.GetFileNameWithoutExtension(filesToImport[0]);

					if (string.IsNullOrEmpty(defaultFilename))
						errorString = "Empty directory name";
				}
				else
					errorString = "No .json files to import";
			}
			else
				errorString = "Directory '" + sourceDirectory + "' doesn't exist";

			if (!String.IsNullOrEmpty(errorString))
			{
				MessageBox.Show("Error browsing specified folder:\n\n" + errorString, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			var		dummyError = "";
			List<SimCacheField>	simAttributes = new List<SimCacheField>();
			List<SimCacheFrame>	simFrames = new List<SimCacheFrame>();

			// The returned value is the number of non-empty frames, not a point count; it is
			// compared with each field's RefCount below.
			int		particleCountMax = ProcessFrames(filesToImport, ref simAttributes, ref simFrames, ref dummyError);
			if (particleCountMax == 0)
			{
				if (!string.IsNullOrEmpty(dummyError))
					MessageBox.Show("Error while preprocessing frames:\n\n" + dummyError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				else
					MessageBox.Show("Error: Empty simulation", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Check inconsistent attribute channel count or attribute type between frames.
			// Store the inconsistent attribute filters in a string list
			var inconsistentAttributesWarnings = "";
			foreach (SimCacheField field in simAttributes)
			{
				// An attribute is marked invalid when its RefCount differs from the number of
				// non-empty frames, for example when it is missing from some frames.
				if (field.RefCount != particleCountMax)
					field.IsValid = false;

				if (!field.IsValid)
				{
					inconsistentAttributesWarnings += "Warning: Inconsistent attribute \"" + field.Name + "\" found, will be ignored during import time\n";
				}
			}
			if (!String.IsNullOrEmpty(inconsistentAttributesWarnings))
			{
				MessageBox.Show(inconsistentAttributesWarnings, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			NewImportedSimulation	dialog = new NewImportedSimulation("Import Simulation", "json", simAttributes, simFrames, filesToImport.Count());
			dialog.TargetFilename = Path.GetFileNameWithoutExtension(defaultFilename);
			dialog.InfoText = "In : " + sourceDirectory.Replace('\\', '/');

			// Determine path of RootProjectFolder + ContentBrowserSelectedFolder
			string	projectDirectory = Editor.m_ProjectSettings.RootProjectFolder;
			{
				// Builds the target folder relative to the project root, from the selected content
				// browser folder or the first implicitly selected one. For example, root C:/Proj
				// with C:/Proj/FX selected gives /FX, which is joined back to the root below.
				string	contentBrowserFile = projectDirectory; // fallback on root project directory
				if (ContentBrowserViewModel.ViewModel.SelectedFolder != null && !String.IsNullOrEmpty(ContentBrowserViewModel.ViewModel.SelectedFolder.AbsolutePath))
					contentBrowserFile = ContentBrowserViewModel.ViewModel.SelectedFolder.AbsolutePath;
				else if(ContentBrowserViewModel.ViewModel.ImplicitSelectedFolders.Count > 0)
					contentBrowserFile = ContentBrowserViewModel.ViewModel.ImplicitSelectedFolders[0].AbsolutePath;

				if (contentBrowserFile.StartsWith(projectDirectory))
					contentBrowserFile = contentBrowserFile.Substring(projectDirectory.Length, contentBrowserFile.Length - projectDirectory.Length);

				dialog.TargetDirectory = contentBrowserFile;
			}

			dialog.SourceDirectory = sourceDirectory; // Source

			dialog.ShowDialog();
			if (dialog.IsCanceled)
				return;

			defaultFilename = dialog.TargetFilename;
			// Remove extension, if any
			string	simExt = ".pksc";
			// Strips a typed .pksc so that the extension is not doubled when it is appended.
			if (defaultFilename.EndsWith(simExt))
				defaultFilename = defaultFilename.Substring(0, defaultFilename.Length - simExt.Length);

			var		absoluteProjectDirectory = EditorBackend.PurifyPath(projectDirectory + dialog.TargetDirectory);
			// Path of the simulation file to write.
			var		absoluteFilepath = absoluteProjectDirectory + "/" + defaultFilename + simExt;

			// Confirm write if file exists
			if (System.IO.File.Exists(absoluteFilepath) && MessageBox.Show("Are you sure you want to overwrite :\n" + absoluteFilepath, "Info", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
				return;

			// EndFrame is inclusive, so +1 makes it exclusive, clamped to the file count. With
			// start 2, dialog end 9 and 20 files, framesCount is 10 - 2 = 8.
			int		startFrame = Math.Max(0, dialog.StartFrame);
			int		endFrame = Math.Max(0, Math.Min(dialog.EndFrame + 1, filesToImport.Count));
			int		framesCount = endFrame - startFrame;

			List<string>	filteredFiles = new List<string>();
			int		decimationLevel = Math.Max(0, dialog.DecimationLevel);
			// Starts negative so the first startFrame files are skipped before counting begins at
			// 0.
			int		srcIndex = -startFrame;

			foreach (string filename in filesToImport)
			{
				if (srcIndex >= framesCount)
					break;
				if (srcIndex < 0)
				{
					srcIndex++;
					continue;
				}
				// Keeps every (1 + decimationLevel)-th frame and always the last one. With 8
				// frames and level 2, indices 0, 3, 6 and 7 are kept, which are files 2, 5, 8 and
				// 9 in the example above.
				if (srcIndex % (1 + decimationLevel) == 0 || srcIndex == framesCount - 1)
					filteredFiles.Add(filename);
				srcIndex++;
			}

			ImportSim(filteredFiles, absoluteFilepath, dialog.FilteredItems());
		}

		/// <summary>
		/// Orders files by the number after the last dot of the extensionless name, so smoke.2
		/// sorts before smoke.12. If either name lacks a dot or the suffix doesn't parse, it falls
		/// back to a case-insensitive culture comparison of the full paths.
		/// </summary>
		public static int CompareStrings(String s1, string s2)
		{
			string file1 = Path.GetFileNameWithoutExtension(s1);
			string file2 = Path.GetFileNameWithoutExtension(s2);

			var	index1 = file1.LastIndexOf('.');
			var	index2 = file2.LastIndexOf('.');

			if (index1 != -1 && index2 != -1)
			{
				try
				{
					string	f1 = file1.Substring(index1 + 1);
					string	f2 = file2.Substring(index2 + 1);
					return int.Parse(f1) - int.Parse(f2);
				}
				catch { }
			}

			return String.Compare(s1, s2, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Flattens the kept fields into parallel name and precision lists on a worker task, then
		/// queues the cache import on the editor's PK thread without waiting for it.
		/// </summary>
		private void ImportSim(List<string> files, string filename, List<SimCacheField> fieldsToKeep)
		{
			Task.Run(async () =>
			{
				List<string>	fieldNamesToKeep = new List<string>();
				List<bool>		fieldLowPrecision = new List<bool>();
				foreach (SimCacheField field in fieldsToKeep)
				{
					fieldNamesToKeep.Add(field.Name);
					fieldLowPrecision.Add(field.IsLowPrecision);
				}

				DispatcherHelper.PKThread.BeginInvoke(
					EditorBackend.ImportSimCache,
					files,
					filename,
					_Windows,
					files.Count,
					fieldNamesToKeep,
					fieldLowPrecision
					);
			});
		}
	}
}
