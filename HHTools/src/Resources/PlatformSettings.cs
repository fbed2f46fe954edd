namespace HHTools.Resources
{
    /// <summary>
    /// One bake target of the project: its name, where its baked files go (relative to the project
    /// file's folder) and whether the bake dialog has it checked.
    /// </summary>
    public class PlatformSettings
    {
        public string PlatformName { get; set; }
        public string BuildOutputPath { get; set; }
        public bool IsSelected { get; set; }

        public PlatformSettings() { }

        public PlatformSettings(string platformName)
        {
            PlatformName = platformName;
        }
    }

    /// <summary>
    /// A named integer of the project settings (physics surface types, collision filters).
    /// </summary>
    public class SettingsNamedValue
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public SettingsNamedValue() { }

        public SettingsNamedValue(string name)
        {
            Name = name;
        }
    }
}
