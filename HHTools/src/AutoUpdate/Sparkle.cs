/*
 * Downloads an RSS app cast over HTTP, turns each item that has an enclosure into an
 * AutoUpdaterAppCastItem and picks the one with the highest version. GetLatestVersion fetches,
 * parses and orders the items. IsNewer then compares a chosen item with the running version. Any
 * failure while reading the feed is logged through FileLogger and turns into a null result rather
 * than an exception.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using HHTools.Utils;

namespace HHTools.AutoUpdate
{
    /// <summary>
    /// One release of the update feed (an item of an RSS app cast).
    /// </summary>
    public class AutoUpdaterAppCastItem
    {
        public string AppName;
        public string Version;
        public string DownloadLink;
        public string DSASignature;
    }

    public class UpdateDetectedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Reads the update feed: an RSS app cast whose items carry an enclosure with the download
    /// url, sparkle:version and sparkle:dsaSignature.
    /// </summary>
    public class Sparkle
    {
        /// <summary>
        /// The version and signature attributes of an enclosure are looked up in this namespace;
        /// the url attribute is read without one.
        /// </summary>
        private static readonly XNamespace kSparkleNs = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private string m_AppCastUrl;

        public Sparkle(string appCastUrl)
        {
            m_AppCastUrl = appCastUrl;
        }

        public void ReportDiagnosticMessage(string message)
        {
            FileLogger.Instance.AddMessageLog(ELogSeverity.Info, "AutoUpdate", message);
        }

        /// <summary>
        /// The item of highest version, or null when the feed cannot be read (the reason is logged).
        /// </summary>
        public AutoUpdaterAppCastItem GetLatestVersion()
        {
            try
            {
                string xml;
                // The fetch blocks the calling thread for up to 10 seconds; a timeout, an HTTP
                // error or malformed XML all land in the catch.
                using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                    xml = client.GetStringAsync(m_AppCastUrl).GetAwaiter().GetResult();
                // Versions compare as numbers, so "1.10" ranks above "1.9"; a feed with no usable
                // items gives null.
                return ParseAppCast(xml).OrderByDescending(i => ParseVersion(i.Version)).FirstOrDefault();
            }
            catch (Exception e)
            {
                ReportDiagnosticMessage("Cannot read the update feed " + m_AppCastUrl + " : " + e.Message);
                return null;
            }
        }

        private AutoUpdaterAppCastItem[] ParseAppCast(string xml)
        {
            XElement channel = XDocument.Parse(xml).Root.Element("channel");
            // When the channel has a title, it names every item; an item's own title is used only
            // when the channel has none.
            string appName = (string)channel.Element("title");
            return channel.Elements("item").Where(i => i.Element("enclosure") != null).Select(i =>
            {
                XElement enclosure = i.Element("enclosure");
                // A missing attribute leaves its field null rather than failing the parse.
                return new AutoUpdaterAppCastItem
                {
                    AppName = appName ?? (string)i.Element("title"),
                    Version = (string)enclosure.Attribute(kSparkleNs + "version"),
                    DownloadLink = (string)enclosure.Attribute("url"),
                    DSASignature = (string)enclosure.Attribute(kSparkleNs + "dsaSignature"),
                };
            }).ToArray();
        }

        public bool IsNewer(AutoUpdaterAppCastItem item, System.Version current)
        {
            return ParseVersion(item.Version) > current;
        }

        private static System.Version ParseVersion(string text)
        {
            System.Version v;
            // A missing or unparsable version becomes 0.0, so it sorts last and IsNewer never
            // reports it as newer.
            return System.Version.TryParse(text, out v) ? v : new System.Version(0, 0);
        }
    }
}
