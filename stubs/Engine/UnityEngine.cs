// Stand-in for the Unity engine (namespace UnityEngine): the members that the game's scripts call, doing the
// engine's work in plain .NET. Host.cs runs the frames. Nothing is drawn, played or simulated.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }
    public enum DeviceOrientation { Unknown, Portrait, LandscapeLeft, LandscapeRight }
    public enum ScreenOrientation { Portrait, LandscapeLeft, LandscapeRight }
    public enum SendMessageOptions { DontRequireReceiver }

    public class Object
    {
        public string name = string.Empty;
        internal bool destroyed_;

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed_;
        }

        /// <summary>
        /// Takes effect at once, unlike Unity, which destroys at the end of the frame; a component
        /// destroyed on its own is only marked and stays on its object.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed_ = true;
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.parent = null;
                GameObject.all_.Remove(gameObject);
                foreach (Transform child in gameObject.transform.children_.ToArray())
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all_ = new List<GameObject>();
        internal List<Component> components_ = new List<Component>();
        private bool active_ = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all_.Add(this);
        }

        public bool activeSelf { get { return active_; } }
        internal bool activeInHierarchy { get { return active_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        /// <summary>
        /// Matches the name only; Unity's GameObject.Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            return all_.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            active_ = value;
        }

        public void SetActiveRecursively(bool value)
        {
            active_ = value;
            foreach (Transform child in transform.children_)
            {
                child.gameObject.SetActiveRecursively(value);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string typeName)
        {
            return AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null));
        }

        private Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components_.Add(component);
            if (component is MonoBehaviour)
            {
                Host.pending_.Add((MonoBehaviour)component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components_.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            collect(found, includeInactive);
            return found.ToArray();
        }

        private void collect<T>(List<T> found, bool includeInactive)
        {
            if (active_ || includeInactive)
            {
                found.AddRange(components_.OfType<T>());
                foreach (Transform child in transform.children_)
                {
                    child.gameObject.collect(found, includeInactive);
                }
            }
        }

        /// <summary>Calls the named method, public or private, on each component of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored, and every component type is searched, whereas Unity
            // sends only to MonoBehaviours.
            foreach (Component component in components_.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, Host.anyMethod);
                if (method != null)
                {
                    Host.invoke(component, method, method.GetParameters().Length == 0 ? new object[0] : new[] { value });
                }
            }
        }

        /// <summary>SendMessage to this object and its active children, printed as one line.</summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            // Prints each broadcast, which Unity does not.
            Console.WriteLine("BroadcastMessage " + methodName + " " + JsonConvert.SerializeObject(value));
            broadcast(methodName, value);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        private void broadcast(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in transform.children_.ToArray())
            {
                if (child.gameObject.active_)
                {
                    child.gameObject.broadcast(methodName, value);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children_ = new List<Transform>();
        private Transform parent_;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parent_; }
            set
            {
                if (parent_ != null)
                {
                    parent_.children_.Remove(this);
                }
                parent_ = value;
                if (value != null)
                {
                    value.children_.Add(this);
                }
            }
        }

        public int childCount { get { return children_.Count; } }

        public Transform GetChild(int index)
        {
            return children_[index];
        }

        public Transform FindChild(string name)
        {
            return children_.FirstOrDefault(c => c.gameObject.name == name);
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;

        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing, unlike Unity, which returns a Coroutine.
            Host.startCoroutine(this, routine);
        }

        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, Host.anyMethod).Invoke(this, null));
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class TextAsset : Object { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator /(Vector3 v, float d)
        {
            return new Vector3(v.x / d, v.y / d, v.z / d);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds_;

        public WaitForSeconds(float seconds)
        {
            seconds_ = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate = 60;

        public static void LoadLevel(int index)
        {
            Host.levelToLoad_ = index;
        }

        public static void OpenURL(string url)
        {
            // Only prints the URL, whereas Unity opens it.
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            // Only sets a flag that stops Host.runFor and Program's loop, whereas Unity ends a
            // built player.
            Host.quitting = true;
        }
    }

    /// <summary>Values that the start and the tests set, as a device would.</summary>
    public static class Input
    {
        public static int touchCount;
        public static DeviceOrientation deviceOrientation;
        /// <summary>The key that is down for the next frame.</summary>
        public static KeyCode keyDown;

        public static bool GetKeyDown(KeyCode key)
        {
            return key == keyDown;
        }
    }

    public static class Screen
    {
        public static ScreenOrientation orientation;
    }

    /// <summary>In memory; when the setting PLAYERPREFS_FILE names a file, read from it and written on each change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values_;

        private static string file { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"); } }

        private static Dictionary<string, string> values
        {
            get
            {
                if (values_ == null)
                {
                    values_ = !string.IsNullOrEmpty(file) && File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return values_;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            // Writes the file on every change, whereas Unity writes on Save or on quit.
            save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return int.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return float.Parse(GetString(key, defaultValue.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void DeleteAll()
        {
            values.Clear();
            save();
        }

        private static void save()
        {
            if (!string.IsNullOrEmpty(file))
            {
                File.WriteAllText(file, JsonConvert.SerializeObject(values_));
            }
        }
    }

    /// <summary>
    /// A real HTTP request. When the setting WWW_REDIRECT names an origin, every request goes there with its path
    /// and query kept.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client_ = new HttpClient();
        private readonly Task request_;
        private byte[] bytes_ = new byte[0];
        private string error_;

        public WWW(string url) : this(url, (HttpContent)null) { }

        public WWW(string url, byte[] postData) : this(url, new ByteArrayContent(postData)) { }

        public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.fields_)) { }

        private WWW(string url, HttpContent content)
        {
            request_ = send(url, content);
        }

        private async Task send(string url, HttpContent content)
        {
            string redirect = Environment.GetEnvironmentVariable("WWW_REDIRECT");
            if (!string.IsNullOrEmpty(redirect))
            {
                url = redirect.TrimEnd('/') + new Uri(url).PathAndQuery;
            }
            try
            {
                HttpResponseMessage response = content == null ? await client_.GetAsync(url) : await client_.PostAsync(url, content);
                bytes_ = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                {
                    error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error_ = e.Message;
            }
        }

        public bool isDone { get { return request_.IsCompleted; } }
        public string error { get { return error_; } }
        public string text { get { return Encoding.UTF8.GetString(bytes_); } }

        /// <summary>A PNG's size from its header; anything else gives the 8x8 texture of a failed image.</summary>
        public Texture texture
        {
            get
            {
                bool png = bytes_.Length >= 24 && Encoding.ASCII.GetString(bytes_, 1, 3) == "PNG";
                return new Texture
                {
                    width = png ? BinaryPrimitives.ReadInt32BigEndian(bytes_.AsSpan(16)) : 8,
                    height = png ? BinaryPrimitives.ReadInt32BigEndian(bytes_.AsSpan(20)) : 8
                };
            }
        }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields_ = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields_.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}
