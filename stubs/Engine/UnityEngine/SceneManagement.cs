// Stand-in for UnityEngine.SceneManagement (the engine is not available here): scenes are builders
// registered by the host program; LoadScene replaces the scene at the end of the frame.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly Host.SceneData data;

        internal Scene(Host.SceneData data)
        {
            this.data = data;
        }

        public string name => data?.Name;

        public int buildIndex => data?.BuildIndex ?? -1;

        public bool IsValid() => data != null;

        public bool isLoaded => data != null && (data == Host.ActiveSceneData || data == Host.DontDestroyScene);

        public GameObject[] GetRootGameObjects()
        {
            // This stub does not check that the scene is valid or loaded, while Unity throws an
            // ArgumentException for a scene that is not loaded.
            Host.SceneData d = data;
            return Host.AllGameObjects.Where(g => g.transform.parent == null && g.sceneHandle == d).ToArray();
        }
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Host.Scenes.Count;

        public static Scene GetActiveScene() => new Scene(Host.ActiveSceneData);

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Host.Scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it is not in the build settings.");
                return;
            }
            Host.RequestLoad(Host.Scenes[sceneBuildIndex]);
        }

        public static void LoadScene(string sceneName)
        {
            Host.SceneData scene = Host.Scenes.FirstOrDefault(s => s.Name == sceneName);
            if (scene == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Host.RequestLoad(scene);
        }
    }
}
