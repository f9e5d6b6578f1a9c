// Stand-in for UnityEngine.SceneManagement.SceneManager. There are no scene files: the program's
// start builds the one scene in code. Loading a scene by its build index logs the request and
// changes nothing; the operation handed back is done.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Debug.Log("SceneManager.LoadSceneAsync(" + sceneBuildIndex + "): there are no scene files; nothing is loaded.");
            return new AsyncOperation();
        }
    }
}
