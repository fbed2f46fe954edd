/*
 * Adds a default list of simulation-cache attribute filters to each PopcornProject.pkproj file
 * found under the base path. The SimCacheAttrFiltersList element is inserted right before the
 * PlatformSettingsList element. A project that already contains the list is left alone, so running
 * the action again changes nothing.
 */
namespace HHTools
{
    public class ConversionAction_36740 : ConversionAction
    {
        public ConversionAction_36740 () : base(1, 12, 0, 36740, true) { }

        public override string Description()
        {
            return "    Simulation caches : Add default Houdini attribute filters";
        }

        public override bool OnProcess(string basePath, string projectUserPath, Utils.IOutputLogger logger)
        {
            // Unlike the .pkfx actions, an empty or null base path is a silent success here.
            if (basePath != null && basePath.Length > 0)
            {
                try
                {
                    System.Collections.Generic.List<string> projectPaths = Utils.Tools.FindFile(basePath, "PopcornProject.pkproj");
                    if (projectPaths.Count == 0)
                    {
                        logger.AddMessageLog(Utils.ELogSeverity.Error, Revision.ToString(), "could not find PopcornProject.xml file in project : " + basePath);
                        // A missing project file is logged as an error but still reports success.
                        return true;
                    }

                    foreach (string projectPath in projectPaths)
                    {
                        RunCommandLineBeforeUpgrading(projectPath);
                        string text = System.IO.File.ReadAllText(projectPath);
                        // The check uses only the opening tag prefix, so an existing list with any
                        // content blocks the insertion.
                        if (!text.Contains("<SimCacheAttrFiltersList"))
                        {
                            string simAttrs = "<SimCacheAttrFiltersList>";
                            simAttrs += "\n    <string>has_pprevious</string>";
                            simAttrs += "\n    <string>pprevious</string>";
                            simAttrs += "\n    <string>age</string>";
                            simAttrs += "\n    <string>sourceprim</string>";
                            simAttrs += "\n    <string>sourceuv</string>";
                            simAttrs += "\n  </SimCacheAttrFiltersList>";
                            // The replacement text ends with the tag prefix it replaces, so the
                            // original PlatformSettingsList element is kept right after the new
                            // list. string.Replace inserts the list before every occurrence.
                            simAttrs += "\n  <PlatformSettingsList";
                            string newText = text.Replace("<PlatformSettingsList", simAttrs);
                            // Without a PlatformSettingsList tag the text is unchanged and the
                            // file is not written.
                            if (newText != text)
                                WriteFile(projectPath, newText, logger);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    NotifyException(ex, logger);
                    // The first exception stops processing of any remaining project files.
                    return false;
                }
            }
            return true;
        }
    }
}
