// Stand-in for the Unity engine's modules that the scripts use: UI, EventSystems, SceneManagement and Audio.
// Scenes are not written: loading one ends the objects that are not kept, records its index and says so.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable()
        {
            current = this;
        }

        /// <summary>
        /// Only records the object; Unity's EventSystem also sends deselect and select events.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        internal static int active;

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = active };
        }

        /// <summary>
        /// The index changes at once here; Unity finishes a LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject root in EngineLoop.roots.Where(r => !r.keepOnLoad))
                Object.Destroy(root);
            active = sceneBuildIndex;
            Debug.Log("Scene " + sceneBuildIndex + " loaded");
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var operation = new AsyncOperation();
            EngineLoop.Later(() =>
            {
                LoadScene(sceneBuildIndex);
                operation.isDone = true;
            });
            return operation;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted with true; Unity's mixer returns false for a parameter it does not
        /// expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}
