// Stand-in for Unity's UnityEngine.SceneManagement and UnityEngine.Events. Scenes load at once; what a
// scene holds is built by the code that the game stand-in registers under its name (SetSceneContents).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true here, because each operation finishes before it is returned; in Unity isDone
        /// stays false until the operation completes.
        /// </summary>
        public bool isDone => true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        public string name => SceneManager.names.TryGetValue(handle, out string name) ? name : null;

        public bool isLoaded => SceneManager.loaded.Contains(handle) || (handle != 0 && this == SceneManager.dontDestroyOnLoadScene);

        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            int self = handle;
            return LiveObjects.gameObjects.Where(go => go.transform.parent == null && go.sceneOf.handle == self).ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;

        public override bool Equals(object other) => other is Scene scene && Equals(scene);

        public override int GetHashCode() => handle;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;

        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static readonly List<int> loaded = new List<int>();
        private static readonly Dictionary<string, Action> _contents = new Dictionary<string, Action>();
        private static Scene _active;
        private static Scene _dontDestroyOnLoad;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene dontDestroyOnLoadScene => _dontDestroyOnLoad.IsValid() ? _dontDestroyOnLoad : _dontDestroyOnLoad = NewScene("DontDestroyOnLoad");

        public static Scene GetActiveScene() => _active;

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene { handle = loaded[index] };

        public static Scene GetSceneByName(string name) => new Scene { handle = loaded.LastOrDefault(h => names[h] == name) };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene previous = _active;
            _active = scene;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        /// <summary>Unloads at once; the operation returned is already done.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Even the last loaded scene is unloaded here, whereas Unity refuses to unload the
            // last loaded scene.
            UnloadScene(scene);
            return new AsyncOperation();
        }

        /// <summary>The stand-in's own: what the scene of this name holds, built when it loads.</summary>
        public static void SetSceneContents(string sceneName, Action build) => _contents[sceneName] = build;

        /// <summary>Loads at once; the operation returned is already done.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Load(sceneName, mode);
            return new AsyncOperation();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);

        /// <summary>
        /// Any name loads, and a name with no registered contents gives an empty scene; Unity
        /// refuses to load a scene that is not in the build.
        /// </summary>
        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (int handle in loaded.ToArray())
                {
                    UnloadScene(new Scene { handle = handle });
                }
            }
            Scene scene = NewScene(sceneName);
            loaded.Add(scene.handle);
            Scene previous = _active;
            _active = scene;
            if (_contents.TryGetValue(sceneName, out Action build))
            {
                build();
            }
            if (mode == LoadSceneMode.Single)
            {
                activeSceneChanged?.Invoke(previous, scene);
            }
            else
            {
                _active = previous;
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void UnloadScene(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Object.Destroy(root);
            }
            loaded.Remove(scene.handle);
        }

        private static Scene NewScene(string name)
        {
            Scene scene = new Scene { handle = names.Count + 1 };
            names[scene.handle] = name;
            return scene;
        }
    }
}
