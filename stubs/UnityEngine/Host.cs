// Stand-in for UnityEngine (Unity 4.6 API): the host side of the engine — what the start program and tests call to
// run frames (not part of Unity's API).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        const double FrameSeconds = 1.0 / 30.0;
        const float MaximumDeltaTime = 1f / 3f;

        /// <summary>Where Resources.Load reads text assets from.</summary>
        public static string ResourcesFolder = Path.Combine(Directory.GetCurrentDirectory(), "Resources");

        /// <summary>Where Application's paths and PlayerPrefs live.</summary>
        public static string DataFolder = Path.Combine(Path.GetTempPath(), "unity-host-data");

        public static bool QuitRequested { get; private set; }

        /// <summary>What the prefabs hold besides the script of their own name, as the host knows it: prefab name (the
        /// path's last part) to the class names of the components its placeholder also carries (the game's
        /// MonoBehaviours, Unity's own such as MeshRenderer, or another stand-in's by full name such as
        /// CinemaDirector.Cutscene).</summary>
        public static readonly System.Collections.Generic.Dictionary<string, string[]> PrefabComponents =
            new System.Collections.Generic.Dictionary<string, string[]>();

        /// <summary>The rest of what a prefab holds, as the host knows it: prefab name to the code that gives its placeholder
        /// (after its script and listed components) the named children, nested components and serialized values its real
        /// prefab has.</summary>
        public static readonly System.Collections.Generic.Dictionary<string, Action<GameObject>> PrefabContent =
            new System.Collections.Generic.Dictionary<string, Action<GameObject>>();

        /// <summary>The rule for a family of prefabs that no entry names: prefab path to the name of the PrefabComponents
        /// and PrefabContent entry its placeholder takes (null: none).</summary>
        public static Func<string, string> PrefabFamily;

        /// <summary>Presses the IMGUI button with this text for the next frame's OnGUI pass: the first GUI.Button call
        /// with that text returns true; unclaimed, the press is dropped after the pass.</summary>
        public static void PressButton(string text)
        {
            GUI.s_Pressed = text;
        }

        /// <summary>Called by Application.Quit: Run ends after the current frame.</summary>
        public static void Quit()
        {
            QuitRequested = true;
        }

        /// <summary>Runs frames against the real clock (about 30 per second) until Quit or until maxFrames frames ran
        /// (0: no limit). After a Quit every live MonoBehaviour gets OnApplicationQuit.</summary>
        public static void Run(int maxFrames = 0)
        {
            Stopwatch live = Stopwatch.StartNew();
            Time.s_Live = live;
            int frames = 0;
            try
            {
                while (!QuitRequested && (maxFrames <= 0 || frames < maxFrames))
                {
                    double elapsed = live.Elapsed.TotalSeconds;
                    Time.s_Real += elapsed;
                    live.Restart();
                    float dt = frames == 0 ? (float)FrameSeconds : Math.Min((float)elapsed, MaximumDeltaTime);
                    Engine.RunFrame(dt);
                    frames++;
                    double rest = FrameSeconds - live.Elapsed.TotalSeconds;
                    if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            finally
            {
                Time.s_Real += live.Elapsed.TotalSeconds;
                Time.s_Live = null;
            }
            if (QuitRequested) Engine.SendToAll(m => m.OnApplicationQuit, null);
        }

        /// <summary>Runs one frame on a virtual clock advanced by deltaTime real seconds (scaled by Time.timeScale for
        /// Time.time and Time.deltaTime).</summary>
        public static void Step(float deltaTime)
        {
            Time.s_Real += deltaTime;
            Engine.RunFrame(deltaTime);
        }

        /// <summary>Sends OnApplicationPause(paused) to every live MonoBehaviour, as a device does when the app goes to
        /// the background and back.</summary>
        public static void Pause(bool paused)
        {
            Engine.SendToAll(m => m.OnApplicationPause, new object[] { paused });
        }

        /// <summary>Destroys every scene object at once and resets the clock, the frame count and the quit flag.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Time.Reset();
            QuitRequested = false;
        }

        /// <summary>A GameObject outside the scene (a prefab): it gets no messages and Find does not see it;
        /// Object.Instantiate makes live copies of it.</summary>
        public static GameObject NewAsset(string name)
        {
            return new GameObject(name, true);
        }
    }
}
