// Stand-in for UnityEngine (Unity 4.6 API): SystemInfo (a stable device id kept in the data folder) and QualitySettings.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class SystemInfo
    {
        static string deviceId;

        /// <summary>
        /// Generated once and kept in the host's data folder, so the same user comes back on the next run; a test may set
        /// its own.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    string path = Path.Combine(Host.DataFolder, "device_id.txt");
                    if (File.Exists(path))
                        deviceId = File.ReadAllText(path).Trim();
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        deviceId = Guid.NewGuid().ToString("N");
                        Directory.CreateDirectory(Host.DataFolder);
                        File.WriteAllText(path, deviceId);
                    }
                }
                return deviceId;
            }
            set { deviceId = value; }
        }

        public static string deviceModel
        {
            get { return "Desktop"; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }
    }

    public sealed class QualitySettings
    {
        static int level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = index;
        }
    }
}
