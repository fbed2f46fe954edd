using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using HHTools.Helper;
using HHTools.Utils;

namespace HHTools.WebStats
{
    /// <summary>
    /// One form post to a page of the statistics server (its address is a setting). The body
    /// starts with the user's ID and the developer flag; the subclasses append their fields.
    /// A failed request is logged and answers null.
    /// </summary>
    public class EditorHttpRequest
    {
        protected RegistrationInfos m_UserInfos;
        protected string m_PostData;
        private bool m_IsDeveloperVersion;
        private string m_Url;

        public EditorHttpRequest(RegistrationInfos userInfos, bool isDeveloperVersion, string page)
        {
            m_UserInfos = userInfos;
            m_IsDeveloperVersion = isDeveloperVersion;
            m_Url = Properties.Settings.Default.WebServicesUrl.TrimEnd('/') + "/" + page;
        }

        protected void InitPostData()
        {
            string id = m_UserInfos == null ? null : m_UserInfos.ID;
            m_PostData = "id=" + Uri.EscapeDataString(id ?? "") + "&dev=" + (m_IsDeveloperVersion ? "1" : "0");
        }

        /// <summary>
        /// Posts the body and returns the answer; null when there is nothing to send or the post fails.
        /// </summary>
        public string SendAndReceive()
        {
            if (m_PostData == null)
                return null;
            try
            {
                using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                using (StringContent content = new StringContent(m_PostData, Encoding.UTF8, "application/x-www-form-urlencoded"))
                {
                    HttpResponseMessage response = client.PostAsync(m_Url, content).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                FileLogger.Instance.AddMessageLog(ELogSeverity.Warning, "WebStats", m_Url + " : " + e.Message);
                return null;
            }
        }

        public void SendAndReceiveAsync()
        {
            Task.Run(() => SendAndReceive());
        }
    }

    /// <summary>
    /// Asks the server for the user's ID (register.php): the answer is the ID, "ID" for an unknown
    /// ID or "KO".
    /// </summary>
    public class EditorHttpRegistrationRequest : EditorHttpRequest
    {
        public EditorHttpRegistrationRequest(RegistrationInfos userInfos, bool isDeveloperVersion)
            : base(userInfos, isDeveloperVersion, "register.php")
        { }

        public void FillPostData()
        {
            InitPostData();
            m_PostData += "&user=" + Uri.EscapeDataString(m_UserInfos.LastName ?? "");
            m_PostData += "&version=" + Editor.Version;
        }
    }
}
