/*
 * Holds the last project name and a list of ignored project names, which starts with "Editor" and
 * "Engine".
 */
using System.Collections.Generic;

using System.Xml.Serialization;


using System.Windows;
using HHTools.Utils;


namespace HHTools
{
	public class ProjectsInfos : DependencyObject
	{
		public string					LastProjectName		{ get; set; }

		public List<string>				IgnoredProjects		{ get; set; }

		public ProjectsInfos()
		{
			IgnoredProjects = new List<string>();
			IgnoredProjects.Add ("Editor");
			IgnoredProjects.Add ("Engine");
		}

	}
}
