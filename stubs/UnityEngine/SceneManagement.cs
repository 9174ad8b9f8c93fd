// Stand-in for UnityEngine.SceneManagement: the one scene that holds every root object.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// A fixed name, unlike Unity, where it is the loaded scene's name.
        /// </summary>
        public string name => "Main";
        public void GetRootGameObjects(System.Collections.Generic.List<GameObject> rootGameObjects) =>
            rootGameObjects.AddRange(GameObject.All.Where(g => g.transform.parent == null));
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
