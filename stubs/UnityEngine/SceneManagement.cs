// Stand-in for the Unity engine: scenes. A scene is built by the builder that the host side
// registered under its name; LoadScene takes effect at the end of the frame.

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal static readonly Scene Kept = new Scene("DontDestroyOnLoad", -1, -1);
        private readonly int handle;

        internal Scene(string name, int buildIndex, int handle)
        {
            this.name = name;
            this.buildIndex = buildIndex;
            this.handle = handle;
        }

        public string name { get; }
        public int buildIndex { get; }
        public string path => name == null ? "" : buildIndex < 0 ? "" : SceneUtility.GetScenePathByBuildIndex(buildIndex);
        public bool isLoaded => handle != 0 && (handle == -1 || handle == Runtime.activeScene.handle);
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Runtime.scenes.Count;
        public static Scene GetActiveScene() => Runtime.activeScene;

        public static Scene GetSceneByName(string name) =>
            Runtime.activeScene.name == name ? Runtime.activeScene : default;

        public static void LoadScene(string sceneName)
        {
            // Only scene names match here, while Unity also accepts a scene path.
            int index = Runtime.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            else Runtime.RequestLoad(index);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Runtime.scenes.Count) Debug.LogError($"Cannot load scene: Invalid scene index ({sceneBuildIndex})");
            else Runtime.RequestLoad(sceneBuildIndex);
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is built from the registered name under a fixed folder, while Unity returns the
        /// path the scene was added to the build with.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Runtime.scenes.Count ? $"Assets/Scenes/{Runtime.scenes[buildIndex].name}.unity" : "";
    }
}
