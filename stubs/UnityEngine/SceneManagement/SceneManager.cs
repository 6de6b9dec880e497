// Stand-in for the Unity engine (UnityEngine.SceneManagement), written from the game's callers. There are no
// scene files: loading a scene removes the objects of the current one (all but DontDestroyOnLoad) and makes the
// named scene the active one; the host program builds the objects of the scene it starts in.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;

        public string name => sceneName;
    }

    public static class SceneManager
    {
        static string active = "";

        public static Scene GetActiveScene() => new Scene { sceneName = active };

        internal static void Reset() => active = "";

        public static void LoadScene(string sceneName)
        {
            Engine.UnloadScene();
            active = sceneName;
            Time.LevelLoaded();
            Debug.Log("SceneManager: loaded scene '" + sceneName + "'");
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => new SceneLoad(sceneName);

        sealed class SceneLoad : AsyncOperation
        {
            readonly string sceneName;
            bool allow = true;

            public SceneLoad(string sceneName)
            {
                this.sceneName = sceneName;
                progressValue = 0.9f;
                Engine.Tick += Advance;
            }

            public override bool allowSceneActivation { get => allow; set => allow = value; }

            void Advance(float dt)
            {
                if (!allow) return;
                Engine.Tick -= Advance;
                LoadScene(sceneName);
                Complete();
            }
        }
    }
}
