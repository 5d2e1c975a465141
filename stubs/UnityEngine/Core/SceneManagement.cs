// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes by build index, loaded by EngineHost.SceneSetup.
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal int m_index;
        public int buildIndex => m_index;
        public bool isLoaded => true;
    }

    /// <summary>
    /// Loading a scene destroys every scene object not kept by DontDestroyOnLoad, then calls
    /// EngineHost.SceneSetup(index) to build the new one. LoadSceneAsync takes a few frames.
    /// </summary>
    public static partial class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { m_index = Engine.s_activeScene };

        /// <summary>Loads at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad(sceneBuildIndex, null);

        /// <summary>Progress climbs to 0.9 over three frames; the load then happens at the end of a frame
        /// (once allowSceneActivation is true) and isDone turns true.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.RequestSceneLoad(sceneBuildIndex, op);
            return op;
        }
    }
}
