// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): the scenes the host registered
// by name and build index; loading one destroys what is not kept, builds it and fires sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        static Scene _active = new Scene { name = "", buildIndex = -1 };
        internal static int Pending = -1;

        public static Scene GetActiveScene() => _active;
        public static int sceneCountInBuildSettings => Host.SceneCount;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Host.SceneCount)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            Pending = sceneBuildIndex;
            // When PlayerLoop.InFrame is false, this stub builds the scene before LoadScene
            // returns, whereas Unity's LoadScene finishes loading in the following frame.
            if (!PlayerLoop.InFrame) LoadPending();
        }

        public static void LoadScene(string sceneName)
        {
            int index = Host.SceneIndex(sceneName);
            if (index < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            LoadScene(index);
        }

        internal static void LoadPending()
        {
            if (Pending < 0) return;
            int index = Pending;
            Pending = -1;
            PlayerLoop.DestroyAll(true);
            _active = new Scene { name = Host.SceneName(index), buildIndex = index };
            using (PlayerLoop.Building()) Host.BuildScene(index);
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            Pending = -1;
            _active = new Scene { name = "", buildIndex = -1 };
        }
    }
}
