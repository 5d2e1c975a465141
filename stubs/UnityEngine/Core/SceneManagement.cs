// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes by build index, loaded by EngineHost.SceneSetup.
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal int m_index;
        public int buildIndex => m_index;
    }

    /// <summary>
    /// Loading a scene destroys every scene object not kept by DontDestroyOnLoad, then calls
    /// EngineHost.SceneSetup(index) to build the new one. LoadSceneAsync takes a few frames.
    /// </summary>
    public static partial class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { m_index = Engine.s_activeScene };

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
