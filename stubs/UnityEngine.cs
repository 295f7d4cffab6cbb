// Stand-in for the Unity engine (UnityEngine): only the members that the game's scripts call, with Unity's
// lifecycle (Awake, OnEnable, Start, OnDisable), coroutines, Destroy at the frame's end and Resources.
// EngineLoop is the stand-in's own: it runs the frames that Unity's player loop would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Only GameObjects are handled: a Component throws InvalidCastException here, while
        /// Unity's Destroy removes just that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            EngineLoop.destroyQueue.Add((GameObject)obj);
        }

        /// <summary>
        /// A Component throws InvalidCastException here, where Unity accepts one; for a child
        /// object the stub keeps its whole root, where Unity acts only on root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).transform.root.gameObject.keepOnLoad = true;
        }

        /// <summary>
        /// Any Object other than a GameObject throws InvalidCastException here; Unity also clones
        /// components and other assets.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = (GameObject)original;
            GameObject copy = Copy(source);
            copy.name = source.name + "(Clone)";
            copy.SetActive(source.activeSelf);
            return copy;
        }

        // The copy is built inactive; references between the copied components are not remapped.
        static GameObject Copy(GameObject source)
        {
            var copy = new GameObject(source.name);
            copy.self = false;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Skip(1))
            {
                // A shallow copy, so arrays and lists stay shared with the original, where Unity's
                // copy gets its own serialized arrays.
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour m)
                {
                    m.awoken = m.started = false;
                    m.coroutines = new List<Routine>();
                }
                copy.components.Add(clone);
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = Copy(child.gameObject);
                childCopy.transform.SetParent(copy.transform);
                childCopy.self = child.gameObject.self;
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true, asset, keepOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => self;

        public bool activeInHierarchy => self && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            self = value;
            if (activeInHierarchy != was)
                Propagate(!was);
        }

        internal void Propagate(bool on)
        {
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToArray())
            {
                if (on) m.Enter(); else m.Leave();
            }
            foreach (Transform child in transform)
            {
                if (child.gameObject.self)
                    child.gameObject.Propagate(on);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour m)
                m.Enter();
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled here calls neither OnEnable nor OnDisable, as Unity's does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Routine> coroutines = new List<Routine>();

        internal void Call(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal void Enter()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (enabled && gameObject.activeInHierarchy)
                Call("OnEnable");
        }

        internal void Leave()
        {
            if (enabled && awoken)
                Call("OnDisable");
            coroutines.Clear();
        }

        /// <summary>
        /// Returns nothing here, where Unity's StartCoroutine returns a Coroutine to yield on or
        /// stop.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { body = routine };
            coroutines.Add(r);
            Resume(r);
        }

        internal void Resume(Routine r)
        {
            if (!r.body.MoveNext())
            {
                coroutines.Remove(r);
                return;
            }
            r.frame = EngineLoop.frame;
            r.until = EngineLoop.time + (r.body.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
    }

    class Routine
    {
        public IEnumerator body;
        public int frame;
        public float until;

        public bool Ready => body.Current is AsyncOperation op ? op.isDone : EngineLoop.frame > frame && EngineLoop.time >= until - 0.0001f;
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get; private set; }

        public Transform root => parent == null ? this : parent.root;

        /// <summary>
        /// Keeps localPosition and runs no OnEnable or OnDisable; Unity's SetParent keeps the world
        /// position by default and enables or disables the object when its active state changes.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform FindChild(string childName)
        {
            return children.FirstOrDefault(c => c.name == childName);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Held only in memory, so nothing is kept between runs, unlike Unity's saved PlayerPrefs.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }

        public static bool HasKey(string key)
        {
            return ints.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            ints.Clear();
        }
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    // This machine's platform and network; a test may set others.
    public static class Application
    {
        public static RuntimePlatform platform = ThisPlatform();
        public static NetworkReachability internetReachability = ThisNetwork();

        internal static RuntimePlatform ThisPlatform()
        {
            return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
                : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        }

        internal static NetworkReachability ThisNetwork()
        {
            return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;

        public void PlayOneShot(AudioClip clip)
        {
            // Prints the clip's name instead of playing it; volume is ignored.
            Console.WriteLine("[sound] " + clip.name);
        }
    }

    // Reads Resources/ beside the program: a .png gives a Sprite, a .prefab a GameObject from the subset of
    // Unity's YAML that the prefabs use (GameObject m_Name, Transform m_GameObject and m_Father, MonoBehaviour
    // m_GameObject and m_EditorClassIdentifier).
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        /// <summary>
        /// Each call reads the file again and returns a new object; Unity returns the same loaded
        /// asset each time.
        /// </summary>
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".png"))
                return new Sprite { name = Path.GetFileName(path) };
            return File.Exists(file + ".prefab") ? ReadPrefab(file + ".prefab") : null;
        }

        static GameObject ReadPrefab(string file)
        {
            var objects = new Dictionary<string, GameObject>();
            var transforms = new Dictionary<string, (string go, string father)>();
            var behaviours = new List<(string go, string type)>();
            foreach (string doc in File.ReadAllText(file).Split("--- !u!").Skip(1))
            {
                string[] lines = doc.Split('\n');
                string id = lines[0].Substring(lines[0].IndexOf('&') + 1).Trim();
                var fields = new Dictionary<string, string>();
                foreach (string[] pair in lines.Skip(2).Select(l => l.Trim().Split(": ", 2)).Where(p => p.Length == 2))
                    fields[pair[0]] = pair[1];
                string Ref(string key) => fields[key].Split(' ')[1].TrimEnd('}');
                // Only names, parents and component types are read; positions and a component's
                // serialized fields keep their defaults, unlike a prefab loaded by Unity.
                switch (lines[1].Trim())
                {
                    case "GameObject:":
                        objects[id] = new GameObject(fields["m_Name"]) { asset = true };
                        break;
                    case "Transform:":
                        transforms[id] = (Ref("m_GameObject"), Ref("m_Father"));
                        break;
                    case "MonoBehaviour:":
                        behaviours.Add((Ref("m_GameObject"), fields["m_EditorClassIdentifier"]));
                        break;
                }
            }
            foreach (var t in transforms.Values.Where(t => t.father != "0"))
                objects[t.go].transform.SetParent(objects[transforms[t.father].go].transform);
            foreach (var b in behaviours)
            {
                string[] type = b.type.Split("::");
                objects[b.go].AddComponent(Assembly.Load(type[0]).GetType(type[1], true));
            }
            return objects[transforms.Values.First(t => t.father == "0").go];
        }
    }

    // The stand-in's own: runs the frames for a span of game time, and starts each test from a clean state.
    public static class EngineLoop
    {
        public const float FrameTime = 1 / 30f;
        const float Latency = 0.2f;

        internal static float time;
        internal static int frame;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly List<(float due, Action answer)> answers = new List<(float, Action)>();

        public static IEnumerable<GameObject> roots => objects.Where(o => o && !o.asset && o.transform.parent == null).ToList();

        // A service's answer, delivered on a later frame as a device's would be.
        internal static void Later(Action answer)
        {
            answers.Add((time + Latency, answer));
        }

        public static void Run(float seconds)
        {
            for (float end = time + seconds - FrameTime / 2; time < end;)
                Frame();
        }

        /// <summary>
        /// No Update, LateUpdate or FixedUpdate is called; Unity's player loop calls them every
        /// frame.
        /// </summary>
        static void Frame()
        {
            time += FrameTime;
            frame++;
            foreach (MonoBehaviour m in Behaviours())
            {
                if (m.awoken && !m.started && m.enabled && m.gameObject.activeInHierarchy)
                {
                    m.started = true;
                    m.Call("Start");
                }
            }
            foreach (MonoBehaviour m in Behaviours())
            {
                foreach (Routine r in m.coroutines.ToArray())
                {
                    if (m.coroutines.Contains(r) && r.Ready)
                        m.Resume(r);
                }
            }
            LeanTween.Update(FrameTime);
            var due = answers.Where(a => a.due <= time).ToList();
            answers.RemoveAll(due.Contains);
            foreach (var a in due)
                a.answer();
            foreach (GameObject o in destroyQueue.ToArray())
            {
                if (!o)
                    continue;
                if (o.activeInHierarchy)
                    o.Propagate(false);
                o.transform.SetParent(null);
                MarkDestroyed(o);
            }
            destroyQueue.Clear();
            objects.RemoveAll(o => o.destroyed);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static void MarkDestroyed(GameObject o)
        {
            o.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            foreach (Transform child in o.transform)
                MarkDestroyed(child.gameObject);
        }

        public static void Reset()
        {
            objects.ForEach(MarkDestroyed);
            objects.Clear();
            destroyQueue.Clear();
            answers.Clear();
            LeanTween.tweens.Clear();
            time = 0;
            frame = 0;
            PlayerPrefs.DeleteAll();
            Application.platform = Application.ThisPlatform();
            Application.internetReachability = Application.ThisNetwork();
            SceneManagement.SceneManager.active = 0;
            Facebook.Unity.FB.IsLoggedIn = false;
            Purchasing.UnityPurchasing.approvePayments = false;
            Purchasing.UnityPurchasing.owned.Clear();
        }
    }
}
