/*
 * Gathers selected hardware and operating-system properties through WMI queries and posts them to
 * index.php. FillPostData first calls InitPostData, then runs one query per WMI class. Each query
 * appends a titled block of "Name = value" lines to m_InfosData. Afterwards it adds the version,
 * the user's last name and that text to m_PostData, and empties the buffer. Sending is done by the
 * base class.
 */
using System;
using System.Collections.Generic;
using HHTools.Helper;

using System.Management;

namespace HHTools.WebStats
{
    public class EditorHttpHardwareInfosRequest : EditorHttpRequest
    {
        /// <summary>
        /// Holds the text blocks built during one FillPostData call; it is emptied when that call
        /// ends.
        /// </summary>
        private string m_InfosData;

        // Per page filters
        private List<string> m_NetworkAdapterConfigurationFilters = new List<string>() { "MACAddress" };
        /// <summary>
        /// Each list names the WMI properties kept for one class. Matching uses List.Contains,
        /// which is exact and case-sensitive, and any unlisted property is dropped.
        /// </summary>
        private List<string> m_OperatingSystemFilters = new List<string>() { "BuildNumber", "Caption", "CodeSet", "CountryCode", "CSDVersion", "CurrentTimeZone", "DataExecutionPrevention_32BitApplications",
                                                                             "DataExecutionPrevention_Available","DataExecutionPrevention_Drivers","DataExecutionPrevention_SupportPolicy", "Locale",
                                                                             "Name","OSArchitecture","OSLanguage","ServicePackMajorVersion","ServicePackMinorVersion","TotalVirtualMemorySize","TotalVisibleMemorySize",
                                                                             "Version", "BitsPerPel"};
        private List<string> m_DisplayConfigurationFilters = new List<string>() { "DeviceName","DisplayFlags","DisplayFrequency","DriverVersion","DriverVersion","LogPixels","PelsHeight","PelsWidth",
                                                                                  "AddressWidth","Architecture","Availability" };
        private List<string> m_ProcessorFilters = new List<string>() { "Caption", "CurrentClockSpeed", "DataWidth", "DeviceID", "ExtClock", "Family", "L2CacheSize", "L3CacheSize", "L3CacheSpeed", "Manufacturer",
                                                                       "MaxClockSpeed","Name"};
        private List<string> m_ComputerSystemFilters = new List<string>() { "NumberOfCores", "NumberOfLogicalProcessors", "PowerManagementSupported", "Role", "SocketDesignation", "CurrentTimeZone", "Manufacturer",
                                                                            "Model","NumberOfLogicalProcessors","NumberOfProcessors","SystemType","TotalPhysicalMemory"};
        public EditorHttpHardwareInfosRequest(RegistrationInfos userInfos, bool isDeveloperVersion)
            : base(userInfos, isDeveloperVersion, "index.php")
        { }

        /// <summary>
        /// title serves both as the block header and as the WMI class queried with "SELECT * FROM",
        /// so it must be a valid class name. Every instance returned, for example each network
        /// adapter, adds its matching properties under that single header. A processor thus gives
        /// "Win32_Processor:\nName = ...\nMaxClockSpeed = ...\n".
        /// </summary>
        private void AddHardwareInfos(string title, List<string> filterProperties)
        {
            string infos = title + ":\n";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + title);

            foreach (ManagementObject share in searcher.Get())
            {
                foreach (PropertyData PC in share.Properties)
                {
                    // Properties with a null value are skipped, so they leave no line at all.
                    if (PC != null && !string.IsNullOrEmpty(PC.Name) && PC.Value != null)
                    {
                        if (filterProperties.Contains(PC.Name))
                        {
                            // Values are written with ToString, so an array-valued property
                            // appears as its type name rather than its elements.
                            string value = PC.Value.ToString();
                            infos += PC.Name + " = " + value + "\n";
                        }
                    }
                }
            }

            m_InfosData += infos;
        }

        public void FillPostData()
        {
            // InitPostData runs before anything is appended to m_PostData, which the base class
            // holds.
            InitPostData();

            AddHardwareInfos("Win32_NetworkAdapterConfiguration", m_NetworkAdapterConfigurationFilters);
            AddHardwareInfos("Win32_OperatingSystem", m_OperatingSystemFilters);
            AddHardwareInfos("Win32_DisplayConfiguration", m_DisplayConfigurationFilters);
            AddHardwareInfos("Win32_Processor", m_ProcessorFilters);
            AddHardwareInfos("Win32_ComputerSystem", m_ComputerSystemFilters);


            // "Unknown" is used only when there are no user infos at all; a null LastName inside
            // them is appended as an empty value.
            string lastName = "Unknown";
            if(m_UserInfos != null)
            {
                lastName = m_UserInfos.LastName;
            }
            m_PostData += "&version=" + Editor.Version;
            m_PostData += "&user=" + lastName;
            m_PostData += "&data=" + m_InfosData;

            // Clearing the buffer stops a second FillPostData call on the same object from
            // repeating the blocks of the first.
            m_InfosData = "";
        }
    }
}
