using Microsoft.Win32;

namespace HHTools.Helper
{
    /// <summary>
    /// Who uses the editor and where their data lives, kept in the current user's registry key
    /// that the launcher reads too (value ProjectDataFolder).
    /// </summary>
    public class RegistrationInfos
    {
        private const string kRegistryKey = "Software\\Lorvonix Studios\\PopcornFX Editor\\UserInfos";

        public string LastName { get; set; }
        /// <summary>
        /// The ID the registration server gave; null until it answered.
        /// </summary>
        public string ID { get; set; }
        public string ProjectDataFolder { get; set; }
        /// <summary>
        /// The editor version that saved these infos last.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The saved infos, or null when the user has not registered (no name or no data folder).
        /// </summary>
        public static RegistrationInfos LoadInfos()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(kRegistryKey))
            {
                if (key == null)
                    return null;
                RegistrationInfos infos = new RegistrationInfos();
                infos.LastName = key.GetValue("LastName") as string;
                infos.ID = key.GetValue("ID") as string;
                infos.ProjectDataFolder = key.GetValue("ProjectDataFolder") as string;
                infos.Version = key.GetValue("Version") as string;
                if (string.IsNullOrEmpty(infos.LastName) || string.IsNullOrEmpty(infos.ProjectDataFolder))
                    return null;
                return infos;
            }
        }

        public void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(kRegistryKey))
            {
                key.SetValue("LastName", LastName ?? "");
                key.SetValue("ID", ID ?? "");
                key.SetValue("ProjectDataFolder", ProjectDataFolder ?? "");
                key.SetValue("Version", Version ?? "");
            }
        }
    }
}
