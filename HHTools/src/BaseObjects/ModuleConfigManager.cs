/*
 * Keeps a process-wide map from module name to its configuration object. Registration returns at
 * once and asks the manager to fetch or create the named object. The map entry appears only when
 * the awaiter's ObjectNotifier fires, and the module name travels in the awaiter's Tag.
 */
using System.Collections.Generic;


namespace HHTools.BaseObjects
{
    public class ModuleConfigManager
    {
        static Dictionary<string, HHBaseObject> m_ModulesConfig = new Dictionary<string, HHBaseObject>();
        public static Dictionary<string, HHBaseObject> ModulesConfig
        {
            get
            {
                return m_ModulesConfig;
            }
        }

        /// <summary>
        /// This method should be called in the main thread
        /// Asynchronously
        /// </summary> 
        public static bool RegisterModuleConfig(string moduleName, string objName)
        {
            if (ModulesConfig.ContainsKey(moduleName))
                return false;

            AsyncBaseObjectResult awaiter = new AsyncBaseObjectResult();
            awaiter.Tag = moduleName;
            awaiter.ObjectNotifier += OnNotifyObj;
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(objName, awaiter);
            return true;
        }
        static void OnNotifyObj(AsyncBaseObjectResult res)
        {
            string moduleName = (res.Tag as string);
            // Two registrations made before the first notification both pass the check in
            // RegisterModuleConfig, so the first object to be notified wins and later ones are
            // dropped.
            if (!ModulesConfig.ContainsKey(moduleName))
                ModulesConfig.Add(moduleName, res.Object);
        }
    }
}
