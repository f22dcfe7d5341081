// Stand-in for Unity's UI and scene loading: Text for the score labels, and SceneManager, which
// builds a scene again from the builder that the start registers under its name.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>
        /// Ends every live object, then builds the named scene again.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var obj in Engine.objects.ToArray())
                MonoBehaviour.Destroy(obj);
            scenes[sceneName]();
        }
    }
}
