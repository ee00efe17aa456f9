// Stand-in for UnityEngine.SceneManagement over scenes that the host registers: no Unity engine can run here.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public string name => SceneManager.NameOf(handle);
        public int buildIndex => SceneManager.BuildIndexOf(handle);
        public bool IsValid() => handle != 0;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly List<(string name, Action build)> s_Registered = new List<(string, Action)>();
        static (string name, int index) s_Active;
        static int s_NextHandle = 1;
        static int s_Pending = -1;
        internal static int activeHandle = 1;
        static SceneManager() => ResetState();

        /// <summary>One scene is loaded at a time (no additive loading here).</summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_Registered.Count;
        public static Scene GetActiveScene() => new Scene { handle = activeHandle };
        /// <summary>
        /// An unknown name becomes build index -1, so the error names index -1 rather than the
        /// scene; Unity's message names the scene.
        /// </summary>
        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Registered.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            s_Pending = sceneBuildIndex;
        }

        internal static Scene SceneFor(int handle) => new Scene { handle = handle };
        /// <summary>
        /// Only the active scene and the DontDestroyOnLoad scene have a name here; a Scene kept
        /// from a scene loaded earlier gives null and build index -1.
        /// </summary>
        internal static string NameOf(int handle) => handle == DontDestroyHandle ? "DontDestroyOnLoad" : handle == activeHandle ? s_Active.name : null;
        internal static int BuildIndexOf(int handle) => handle == activeHandle ? s_Active.index : -1;
        internal static int IndexOf(string name) => s_Registered.FindIndex(r => r.name == name);
        internal static int Register(string name, Action build) { s_Registered.Add((name, build)); return s_Registered.Count - 1; }

        internal static void LoadPending()
        {
            if (s_Pending < 0) return;
            int index = s_Pending;
            s_Pending = -1;
            LoadNow(index);
        }

        internal static void LoadNow(int index)
        {
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t.parent == null && !t.gameObject.dontDestroyOnLoad) StandIn.DestroyNow(t.gameObject);
            activeHandle = s_NextHandle++;
            s_Active = (s_Registered[index].name, index);
            s_Registered[index].build?.Invoke();
        }

        internal static void ResetState()
        {
            s_Registered.Clear(); s_Pending = -1;
            activeHandle = s_NextHandle++;
            s_Active = ("Untitled", -1);
        }
    }
}
