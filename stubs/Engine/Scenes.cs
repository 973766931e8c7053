// Stand-in for the Unity engine, written from the project's calls: scenes and SceneManager.
// Scenes are engine assets: the host registers what each one builds (SceneManager.RegisterScene).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int lastHandle;

        internal readonly int handle = ++lastHandle;
        internal string name;
        internal int buildIndex = -1;
        internal bool loaded;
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
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public int handle => data?.handle ?? 0;

        public string name => data?.name;

        public int buildIndex => data?.buildIndex ?? -1;

        public bool isLoaded => data != null && data.loaded;

        public bool IsValid() => data != null;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        /// <summary>
        /// A null scene just leaves the list empty. Unity throws an ArgumentException for an
        /// invalid or unloaded scene.
        /// </summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (data == null)
            {
                return;
            }
            foreach (GameObject go in EngineLoop.LiveObjects())
            {
                if (go.sceneData == data && go.transform.parent == null)
                {
                    rootGameObjects.Add(go);
                }
            }
        }

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
            public SceneData unload;
        }

        static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        static readonly List<Pending> pending = new List<Pending>();
        static SceneData activeScene;
        static SceneData dontDestroyScene;
        static SceneData building;

        static SceneManager()
        {
            ResetScenes();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loadedScenes.Count;

        // Stand-in only: what a scene holds. On load, build() runs and the GameObjects it creates belong to
        // that scene; their Awake/OnEnable run when build() has returned (fields set by build() are in place,
        // as a scene asset's serialized fields are), Start on the next frame. Build index = order of registration.
        public static void RegisterScene(string name, Action build)
        {
            for (int i = 0; i < registered.Count; i++)
            {
                if (registered[i].name == name)
                {
                    registered[i] = (name, build);
                    return;
                }
            }
            registered.Add((name, build));
        }

        internal static SceneData SceneForNewObjects => building ?? activeScene;

        public static Scene GetActiveScene() => new Scene(activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded || scene.data == dontDestroyScene)
            {
                return false;
            }
            SceneData old = activeScene;
            activeScene = scene.data;
            if (old != activeScene)
            {
                activeSceneChanged?.Invoke(new Scene(old), scene);
            }
            return true;
        }

        /// <summary>
        /// Only an exact name among loaded scenes matches. Unity also accepts the scene's path as
        /// listed in the build settings.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in loadedScenes)
            {
                if (s.name == name)
                {
                    return new Scene(s);
                }
            }
            return new Scene(null);
        }

        /// <summary>
        /// This method is private here, while Unity exposes GetSceneByBuildIndex publicly. As in
        /// Unity, it finds only scenes that are loaded.
        /// </summary>
        static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData s in loadedScenes)
            {
                if (s.buildIndex == buildIndex)
                {
                    return new Scene(s);
                }
            }
            return new Scene(null);
        }

        public static Scene GetSceneAt(int index) => new Scene(loadedScenes[index]);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, null);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameOf(sceneBuildIndex), mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, new AsyncOperation());

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) =>
            Queue(NameOf(sceneBuildIndex), mode, new AsyncOperation());

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !loadedScenes.Contains(scene.data))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (loadedScenes.Count == 1)
            {
                Debug.LogError("Unloading the last loaded scene " + scene.name + ", is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add(new Pending { unload = scene.data, operation = op });
            return op;
        }

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < registered.Count ? registered[buildIndex].name : "#" + buildIndex;

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (IndexOf(sceneName) < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            pending.Add(new Pending { name = sceneName, mode = mode, operation = op });
            return op;
        }

        static int IndexOf(string sceneName)
        {
            for (int i = 0; i < registered.Count; i++)
            {
                if (registered[i].name == sceneName)
                {
                    return i;
                }
            }
            return -1;
        }

        // Called at the start of a frame: runs the loads and unloads asked for since the last one, in order;
        // an async load held by allowSceneActivation == false holds back the ones behind it.
        internal static void ApplyPending()
        {
            while (pending.Count > 0)
            {
                Pending p = pending[0];
                if (p.unload != null)
                {
                    pending.RemoveAt(0);
                    Unload(p.unload);
                    p.operation?.Complete();
                    continue;
                }
                if (p.operation != null && !p.operation.allowSceneActivation)
                {
                    p.operation.progress = 0.9f;
                    return;
                }
                pending.RemoveAt(0);
                Load(p.name, p.mode);
                p.operation?.Complete();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            int index = IndexOf(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loadedScenes.ToArray())
                {
                    Unload(s);
                }
            }
            var scene = new SceneData { name = sceneName, buildIndex = index };
            loadedScenes.Add(scene);
            SceneData oldActive = activeScene;
            if (mode == LoadSceneMode.Single || activeScene == null)
            {
                activeScene = scene;
            }
            building = scene;
            try
            {
                registered[index].build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = null;
            }
            scene.loaded = true;
            foreach (GameObject go in EngineLoop.LiveObjects())
            {
                if (go.sceneData == scene && go.IsLive)
                {
                    EngineLoop.Activate(go);
                }
            }
            if (mode == LoadSceneMode.Single)
            {
                Time.LevelLoaded();
            }
            if (oldActive != activeScene)
            {
                activeSceneChanged?.Invoke(new Scene(oldActive), new Scene(activeScene));
            }
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject go in new Scene(scene).GetRootGameObjects())
            {
                EngineLoop.DestroyNow(go);
            }
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (activeScene == scene)
            {
                activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
            }
            sceneUnloaded?.Invoke(new Scene(scene));
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.sceneData != null)
            {
                EngineLoop.MoveTreeToScene(root, dontDestroyScene);
            }
        }

        internal static void ResetScenes()
        {
            loadedScenes.Clear();
            pending.Clear();
            building = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };
            activeScene = new SceneData { name = "Untitled", loaded = true };
            loadedScenes.Add(activeScene);
        }
    }
}
