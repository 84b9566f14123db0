// Stand-in for the Unity engine (UnityEngine.SceneManagement): loading a scene raises sceneLoaded.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static SceneManager() => EngineLoop.Resetting += () => sceneLoaded = null;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Single mode unloads every object not kept with DontDestroyOnLoad; both raise sceneLoaded.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.All.Where(g => g.transform.parent == null && !g._dontDestroyOnLoad && !g._template).ToArray())
                {
                    go.DestroyNow();
                }
            }
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }
    }
}
