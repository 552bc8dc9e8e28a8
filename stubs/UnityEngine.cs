// Stand-in for the Unity engine: the parts of UnityEngine that the game calls, with a plain player
// loop (Engine) that a host drives frame by frame. It renders nothing; it prints what would be heard or opened.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal virtual bool dead => destroyed;

        static bool alive(Object o) => !ReferenceEquals(o, null) && !o.dead;
        public static bool operator ==(Object a, Object b) => alive(a) ? ReferenceEquals(a, b) : !alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original)
        {
            // Runs the prefab's builder again to make a fresh object, unlike Unity, which copies
            // the original's current state and names the copy with a "(Clone)" suffix; changes
            // made to the original after loading do not carry over here.
            return Engine.build(original.builder);
        }

        public static void Destroy(Object o)
        {
            // Destroying a component here removes its whole GameObject at the end of the frame
            // (see Engine.frame), unlike Unity, which removes only that component.
            Engine.doomed.Add(o);
        }

        public static void Destroy(Object o, float t)
        {
            Engine.timed.Add((Time.time + t, o));
        }

        public static void DontDestroyOnLoad(Object o)
        {
            (o as GameObject ?? ((Component)o).gameObject).keep = true;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Func<GameObject> builder;
        internal bool keep;
        bool active = true;
        public Transform transform;

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, GameObject parent)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (parent != null)
            {
                transform.parent = parent.transform;
            }
            Engine.all.Add(this);
        }

        internal GameObject(Func<GameObject> builder)
        {
            this.builder = builder;
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Activation here only sends Awake to behaviours that have not had it; Unity also
            // sends OnEnable and OnDisable, which this stub never sends.
            active = value;
            Engine.wake();
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            Engine.wake();
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal override bool dead => gameObject.destroyed;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions, Type.EmptyTypes)?.Invoke(this, null);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Routine r = new Engine.Routine { owner = this, e = routine };
            if (r.next())
            {
                Engine.routines.Add(r);
            }
        }

        public static void print(object message)
        {
            Engine.log(message.ToString());
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        Transform up;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            // World position is the sum of local positions up the parent chain, unlike Unity,
            // where each parent's rotation and scale also apply; localScale never enters here.
            get { return up == null ? localPosition : up.position + localPosition; }
            set { localPosition = up == null ? value : value - up.position; }
        }

        public Transform parent
        {
            get { return up; }
            set
            {
                Vector3 p = position;
                up?.children.Remove(this);
                up = value;
                up?.children.Add(this);
                position = p;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Engine.log("music " + clip.name + " plays");
        }

        public void PlayScheduled(double time)
        {
            // The time argument is ignored and the clip starts at once, unlike Unity, which starts
            // it at the given time on the audio clock.
            Play();
        }

        public void Pause()
        {
            if (isPlaying)
            {
                Engine.log("music " + clip.name + " paused");
            }
            isPlaying = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Engine.log("sound " + clip.name);
        }
    }

    public class Camera
    {
        public static Camera main = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Returns the screen point unchanged, unlike Unity, which maps it through the camera's
            // projection; Engine.click and Engine.drag therefore put world positions into
            // Input.mousePosition.
            return position;
        }
    }

    /// <summary>
    /// GameObjects are the prefabs registered with Engine.addPrefab, TextAssets the files under
    /// Resources/ beside the program, anything else a blank placeholder named by its path.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                return Engine.prefabs.TryGetValue(path, out Func<GameObject> b) ? new GameObject(b) as T : null;
            }
            if (typeof(T) == typeof(TextAsset))
            {
                string file = new[] { ".xml", ".txt" }.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
                return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) } as T;
            }
            // Unlike Unity, which returns null when no asset exists at the path, these types never
            // give null here.
            T o = (T)Activator.CreateInstance(typeof(T));
            o.name = path;
            return o;
        }
    }

    /// <summary>
    /// Kept as a JSON file in the working directory.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FILE = "PlayerPrefs.json";
        static Dictionary<string, string> prefs;
        static Dictionary<string, string> all => prefs ??= File.Exists(FILE) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FILE)) : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) => all.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => all[key] = value.ToString();
        public static string GetString(string key) => all.TryGetValue(key, out string v) ? v : string.Empty;
        public static void SetString(string key, string value) => all[key] = value;
        public static bool HasKey(string key) => all.ContainsKey(key);
        public static void Save() => File.WriteAllText(FILE, JsonSerializer.Serialize(all));
        public static void DeleteAll() => all.Clear();
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
        public static void InitState(int seed) => random = new System.Random(seed);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Backspace, Escape
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static string inputString { get; internal set; } = string.Empty;

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Application
    {
        public static void LoadLevel(string name)
        {
            Engine.nextScene = name;
        }

        public static void OpenURL(string url)
        {
            Engine.log("open " + url);
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            // Unity ends the player here; this stub only sets the flag and logs, so frames still
            // run if the host keeps calling Engine.frame.
            Engine.quitting = true;
            Engine.log("quit");
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string key, string value) => fields.Add(new KeyValuePair<string, string>(key, value));
        public void AddField(string key, int value) => AddField(key, value.ToString());
    }

    /// <summary>
    /// A real HTTP POST; a coroutine that yields it waits for the answer.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly System.Threading.Tasks.Task<HttpResponseMessage> answer;
        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }

        public WWW(string url, WWWForm form)
        {
            answer = http.PostAsync(url, new FormUrlEncodedContent(form.fields));
        }

        internal void wait()
        {
            try
            {
                // Blocks the calling frame until the answer or the five-second timeout, unlike
                // Unity, whose WWW finishes in the background while frames go on; an exception
                // leaves text empty and error set.
                HttpResponseMessage r = answer.Result;
                text = r.Content.ReadAsStringAsync().Result;
                error = r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }
    }

    /// <summary>
    /// Records the intent's extras; startActivity prints what would be shared.
    /// </summary>
    public class AndroidJavaObject
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public AndroidJavaObject(string className)
        {
        }

        public T Call<T>(string method, params object[] args)
        {
            if (method == "putExtra")
            {
                extras[(string)args[0]] = args[1];
            }
            // Any method other than putExtra is ignored and the object itself comes back as the
            // result, unlike Unity, which calls the named Java method; the class name given to the
            // constructor is ignored too.
            return (T)(object)this;
        }

        public void Call(string method, params object[] args)
        {
            if (method == "startActivity")
            {
                Engine.log("share: " + string.Join(" | ", ((AndroidJavaObject)args[0]).extras.Values));
            }
        }

        /// <summary>
        /// No Java field is read: a string field gives its own name and any other type a new object
        /// named after it, and CallStatic returns its first argument instead of calling Java.
        /// </summary>
        public T GetStatic<T>(string field) => typeof(T) == typeof(string) ? (T)(object)field : (T)(object)new AndroidJavaObject(field);

        public T CallStatic<T>(string method, params object[] args) => (T)args[0];
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>
    /// The player loop, for a host and tests: scene and prefab builders stand in for the editor's
    /// scenes and prefabs; mouse, keys and typed text stand in for the device.
    /// </summary>
    public static class Engine
    {
        public const float STEP = 1f / 60f;
        internal static List<GameObject> all = new List<GameObject>();
        internal static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        internal static List<Object> doomed = new List<Object>();
        internal static List<(float at, Object o)> timed = new List<(float, Object)>();
        internal static List<Routine> routines = new List<Routine>();
        static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static string nextInput = string.Empty;
        static int building;
        internal static string nextScene;
        public static List<string> printed = new List<string>();
        public static bool quitting;

        internal class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator e;
            internal float until;

            internal bool next()
            {
                if (!e.MoveNext())
                {
                    return false;
                }
                // Only WaitForSeconds sets a delay; any other yielded value, WaitForEndOfFrame
                // included, resumes on the next frame's routine pass, whereas Unity resumes
                // WaitForEndOfFrame at the end of the same frame.
                if (e.Current is WaitForSeconds w)
                {
                    until = Time.time + w.seconds;
                }
                (e.Current as WWW)?.wait();
                return true;
            }
        }

        public static void addScene(string name, System.Action build) => scenes[name] = build;
        public static void addPrefab(string path, Func<GameObject> build) => prefabs[path] = build;

        public static void log(string line)
        {
            printed.Add(line);
            Console.WriteLine(line);
        }

        internal static GameObject build(Func<GameObject> builder)
        {
            building++;
            GameObject g = builder();
            building--;
            wake();
            return g;
        }

        static List<MonoBehaviour> behaviours() => all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>
        /// Awake for every component that is active in the hierarchy and has not had it, unless a
        /// builder is still setting fields.
        /// </summary>
        internal static void wake()
        {
            if (building > 0)
            {
                return;
            }
            foreach (MonoBehaviour b in behaviours().Where(b => !b.awoken))
            {
                b.awoken = true;
                b.send("Awake");
            }
        }

        public static void frame()
        {
            Time.deltaTime = STEP;
            Time.time += STEP;
            Input.keys = nextKeys;
            nextKeys = new HashSet<KeyCode>();
            Input.inputString = nextInput;
            nextInput = string.Empty;
            foreach (MonoBehaviour b in behaviours().Where(b => b.enabled && !b.started))
            {
                b.started = true;
                b.send("Start");
            }
            foreach (MonoBehaviour b in behaviours())
            {
                if (b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.send("Update");
                }
            }
            foreach (Routine r in routines.ToList())
            {
                if (!r.owner.gameObject.activeInHierarchy || Time.time >= r.until && !r.next())
                {
                    routines.Remove(r);
                }
            }
            foreach ((float at, Object o) t in timed.Where(t => t.at <= Time.time).ToList())
            {
                timed.Remove(t);
                doomed.Add(t.o);
            }
            foreach (Object o in doomed.ToList())
            {
                kill(o as GameObject ?? ((Component)o).gameObject);
            }
            doomed.Clear();
            if (nextScene != null)
            {
                string scene = nextScene;
                nextScene = null;
                all.Where(g => g.transform.parent == null && !g.keep).ToList().ForEach(kill);
                building++;
                scenes[scene]();
                building--;
                wake();
            }
        }

        static void kill(GameObject g)
        {
            g.destroyed = true;
            all.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
            g.transform.children.Select(c => c.gameObject).ToList().ForEach(kill);
        }

        public static void run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / STEP); i++)
            {
                frame();
            }
        }

        static void sendAll(GameObject g, string message)
        {
            g.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.send(message));
        }

        public static void click(GameObject g)
        {
            Input.mousePosition = g.transform.position;
            sendAll(g, "OnMouseDown");
            sendAll(g, "OnMouseUp");
            sendAll(g, "OnMouseUpAsButton");
        }

        public static void drag(GameObject g, Vector3 to)
        {
            Input.mousePosition = g.transform.position;
            sendAll(g, "OnMouseDown");
            Input.mousePosition = to;
            sendAll(g, "OnMouseDrag");
            sendAll(g, "OnMouseUp");
        }

        public static void pressKey(KeyCode key)
        {
            nextKeys.Add(key);
            nextInput += key == KeyCode.Backspace ? "\b" : string.Empty;
        }
        public static void type(string text) => nextInput += text;
        public static List<GameObject> objects() => all.ToList();

        public static void reset()
        {
            all.ToList().ForEach(kill);
            routines.Clear();
            doomed.Clear();
            timed.Clear();
            nextScene = null;
            quitting = false;
            printed.Clear();
        }
    }
}
