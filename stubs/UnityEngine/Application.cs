// Stand-in for UnityEngine (Unity 4.6 API): Application and its enums (platform, language, log type).
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    // Unity 4.6 numbering; only the values the code names, plus LinuxPlayer (the stand-in host).
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        XBOX360 = 10,
        Android = 11,
        LinuxPlayer = 13,
        WP8Player = 21
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logHandler;

        /// <summary>
        /// LinuxPlayer: a desktop player that is neither a device (Android/IPhonePlayer branches call native plug-ins),
        /// an editor or web player (those branches use local file URLs), nor a DirectX platform (PureCamera.IsDXRender).
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isPlaying { get { return true; } }

        public static bool isEditor { get { return false; } }

        public static string persistentDataPath
        {
            get { return Folder(Host.DataFolder); }
        }

        public static string dataPath
        {
            get { return Folder(Path.Combine(Host.DataFolder, "Data")); }
        }

        /// <summary>The web player's page parameters: none outside a browser.</summary>
        public static string srcValue { get; set; } = "";

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static string loadedLevelName { get; set; } = "";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void RegisterLogCallback(LogCallback handler)
        {
            logHandler = handler;
        }

        public static void Quit()
        {
            Host.Quit();
        }

        /// <summary>There are no scenes: the current one is unloaded (except what is kept by DontDestroyOnLoad) and the
        /// new one is empty.</summary>
        public static void LoadLevel(string name)
        {
            Debug.Log("Application.LoadLevel(\"" + name + "\"): no scenes in the stand-in host");
            Engine.UnloadScene(true);
            loadedLevelName = name;
        }

        public static void OpenURL(string url)
        {
        }

        public static void ExternalEval(string script)
        {
        }

        public static void CaptureScreenshot(string filename)
        {
        }

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }
    }
}
