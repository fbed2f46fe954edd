namespace HHTools.Properties {

    /// <summary>
    /// The addresses of the servers the editor talks to (update feed, usage statistics and
    /// registration). They point at this machine; a deployment overrides them in the config file.
    /// </summary>
    internal sealed partial class Settings {

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/update/appcast.xml")]
        public string UpdateFeedUrl {
            get { return ((string)(this["UpdateFeedUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/stats/")]
        public string WebServicesUrl {
            get { return ((string)(this["WebServicesUrl"])); }
        }
    }
}
