/*
 * Builds session.php POST data from StatsInfos: pack name hash, usage time, crash flag and opened
 * effect count.
 */
using System;

namespace HHTools.WebStats
{
    public class EditorHttpSessionRequest : EditorHttpRequest
    {
        public EditorHttpSessionRequest(Helper.RegistrationInfos userInfos, bool isDeveloperVersion)
            : base(userInfos, isDeveloperVersion, "session.php")
        { }
        public void FillPostData(EditorWebStats.StatsInfos infos)
        {
            InitPostData();

            // A null or empty time is sent as "0".
            string utilizationTime = String.IsNullOrEmpty(infos.UtilizationTime) ? "0" : infos.UtilizationTime;

            // PackName must not be null, since GetHashCode is called on it.
            m_PostData += "&pack_name_hash=" + infos.PackName.GetHashCode();
            m_PostData += "&time=" + utilizationTime;
            m_PostData += "&crash=" + (infos.Crash ? "1" : "0");
            m_PostData += "&opened_fx=" + infos.OpenedFX;

        }
    }
}
