/*
 * Tests the update check against a one-shot local HTTP feed, the DSA signature check of a
 * downloaded file, and the stats requests posted to a local server. ServeOnce starts a listener,
 * answers a single request on a background task and returns the request path joined to the posted
 * body with "?", so the stats tests can assert on one string that reads like a query.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using HHTools.AutoUpdate;
using HHTools.Helper;
using HHTools.WebStats;
using Xunit;

namespace Editor.Tests
{
    public class UpdateAndStatsTests
    {
        /// <summary>
        /// Serves one answer at prefix and hands back what the client posted there.
        /// </summary>
        private static Task<string> ServeOnce(string prefix, string answer)
        {
            // The listener is started before the task runs, so a request sent right after
            // ServeOnce returns finds it already listening.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return Task.Run(() =>
            {
                // GetContext blocks for one request; the listener is stopped after answering it,
                // so each further request needs a new ServeOnce.
                HttpListenerContext context = listener.GetContext();
                string posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                listener.Stop();
                // For the session test this gives "/stats/session.php" + "?" + "id=42&...", which
                // the asserts below check.
                return context.Request.Url.AbsolutePath + "?" + posted;
            });
        }

        [Fact]
        public void Update_check_picks_the_newest_release_of_the_feed()
        {
            ServeOnce("http://localhost:18741/", "<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel><title>Editor</title>" +
                "<item><enclosure url=\"http://localhost/new.exe\" sparkle:version=\"1.13.0.1\" sparkle:dsaSignature=\"c2ln\" /></item>" +
                "<item><enclosure url=\"http://localhost/old.exe\" sparkle:version=\"1.12.0.9\" /></item></channel></rss>");
            Sparkle sparkle = new Sparkle("http://localhost:18741/appcast.xml");

            AutoUpdaterAppCastItem latest = sparkle.GetLatestVersion();

            Assert.Equal("http://localhost/new.exe", latest.DownloadLink);
            Assert.Equal("c2ln", latest.DSASignature);
            Assert.True(sparkle.IsNewer(latest, new Version(1, 12, 0, 37715)));
            // This test starts no listener on port 18742, and it expects null there rather than an
            // exception.
            Assert.Null(new Sparkle("http://localhost:18742/appcast.xml").GetLatestVersion());
        }

        [Fact]
        public void Download_passes_the_signature_check_only_unchanged()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            DSA dsa = DSA.Create(1024);
            // ToXmlString(false) writes only the public key, which is all the verifier is given.
            System.IO.File.WriteAllText(Path.Combine(dir, "key.pub"), dsa.ToXmlString(false));
            string file = Path.Combine(dir, "setup.exe");
            System.IO.File.WriteAllText(file, "installer");
            string signature = Convert.ToBase64String(dsa.SignData(System.IO.File.ReadAllBytes(file), HashAlgorithmName.SHA1));
            AutoUpdaterDSAVerificator verifier = new AutoUpdaterDSAVerificator(Path.Combine(dir, "key.pub"));

            Assert.True(verifier.VerifyDSASignature(signature, file));
            // A one-character change to the file must make the same signature fail.
            System.IO.File.WriteAllText(file, "installe!");
            Assert.False(verifier.VerifyDSASignature(signature, file));
        }

        [Fact]
        public void Session_record_and_pack_infos_are_posted_to_the_local_stats_server()
        {
            Task<string> server = ServeOnce("http://localhost/stats/", "OK");
            EditorHttpSessionRequest request = new EditorHttpSessionRequest(new RegistrationInfos { ID = "42" }, false);
            request.FillPostData(new EditorWebStats.StatsInfos { PackName = "Pack", OpenedFX = 3, UtilizationTime = "1:2:3" });

            Assert.Equal("OK", request.SendAndReceive());
            // The value after pack_name_hash isn't pinned, so only the start and end of the body
            // are checked.
            Assert.StartsWith("/stats/session.php?id=42&dev=0&pack_name_hash=", server.Result);
            Assert.EndsWith("&time=1:2:3&crash=1&opened_fx=3", server.Result);

            server = ServeOnce("http://localhost/stats/", "OK");
            EditorHttpPackInfosRequest packRequest = new EditorHttpPackInfosRequest(new RegistrationInfos { ID = "42" }, false);
            EditorWebStats.PackInfos infos = new EditorWebStats.PackInfos { Key = 7 };
            // Counts are indexed by the resource type cast to int; only Sound is set, so
            // effect_count stays 0.
            infos.ResourceCount[(int)HHTools.Resources.EResourceType.Sound] = 2;
            packRequest.FillPostData(infos);

            Assert.Equal("OK", packRequest.SendAndReceive());
            Assert.StartsWith("/stats/packinfos.php?id=42&dev=0&name_hash=7&effect_count=0", server.Result);
            Assert.Contains("&sound_count=2&", server.Result);
        }
    }
}
