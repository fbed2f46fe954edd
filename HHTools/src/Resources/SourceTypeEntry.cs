/*
 * Pairs a resource type with a default source path; the parameterless constructor leaves the path
 * null and the type at its enum default.
 */
#pragma warning disable 1591
namespace HHTools.Resources
{
	using System.Windows;

	public class SourceTypeEntry : DependencyObject
	{
		public SourceTypeEntry()
		{
		}

		public SourceTypeEntry(EResourceType srcTypeID, string defaultPath)
		{
			ResourceTypeID = srcTypeID;
			PathSources = defaultPath;
		}

		public EResourceType ResourceTypeID { get; set; }
		public string PathSources { get; set; }
	}
}
