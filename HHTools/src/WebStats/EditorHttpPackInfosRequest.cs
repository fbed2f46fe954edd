/*
 * Builds the POST data for packinfos.php: the pack name hash, then one count per resource type
 * under a fixed key. If the key list and the count array differ in length, nothing is filled, not
 * even InitPostData.
 */
using System.Collections.Generic;
using HHTools.Helper;

namespace HHTools.WebStats
{
    public class EditorHttpPackInfosRequest : EditorHttpRequest
    {
        /// <summary>
        /// Keys are in ResourceCount order, that of EResourceType. Array entry i is posted under key i.
        /// </summary>
        private List<string> m_PackInfosKeys = new List<string>() { "effect_count", "mesh_count", "material_count", "texture_count", "atlas_count", "font_count",
                                                                           "vectorfield_count", "sound_count", "simcache_count", "animation_count", "video_count", "alembic_count", "other_count"};

        public EditorHttpPackInfosRequest(Helper.RegistrationInfos userInfos, bool isDeveloperVersion)
            : base(userInfos, isDeveloperVersion, "packinfos.php")
        {}
        public void FillPostData(EditorWebStats.PackInfos infos)
        {
            // With 13 keys, a count array of any other length makes the method return with no post
            // data.
            if (m_PackInfosKeys.Count != infos.ResourceCount.Length)
                return;

            InitPostData();

            m_PostData += "&name_hash=" + infos.Key;

            // Counts are posted in array order: entry 0 goes out as effect_count, entry 12 as
            // other_count.
            int i = 0;
            foreach (uint r in infos.ResourceCount)
            {
                m_PostData += "&" + m_PackInfosKeys[i] + "=" + r;
                i++;
            }
        }

    }
}
