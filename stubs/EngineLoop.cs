// Stands in for the Unity engine (not Unity itself): the frame loop, Instantiate's copy, Time, Input and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs what the engine runs each frame. The start and the tests call Frame; nothing in the game does.
    /// </summary>
    public static class EngineLoop
    {
        public const int SampleRate = 44100;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static bool Loading;
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static double _samplesOwed;

        /// <summary>Exceptions thrown by the game's messages, logged and passed over as the engine does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested;
        /// <summary>Receives each frame's mix of what OnAudioFilterRead wrote (interleaved stereo).</summary>
        public static Action<float[], int> AudioOut;

        public static IEnumerable<GameObject> LiveObjects => Objects.Where(o => !o.Destroyed).ToList();

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.ToString());
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Only Start and Update are sent here, and coroutines are stepped after them; unlike
            // Unity, FixedUpdate and LateUpdate are never sent.
            List<MonoBehaviour> behaviours = LiveObjects.SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in behaviours.Where(b => b.Enabled && !b.Started).ToList())
            {
                mb.Started = true;
                mb.Send("Start");
            }
            // A behaviour enabled during this frame's updates waits for the next frame.
            foreach (MonoBehaviour mb in behaviours.Where(b => b.Started && b.Enabled).ToList())
            {
                if (mb.Enabled && !mb.Destroyed) mb.Send("Update");
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                foreach (Coroutine co in mb.Coroutines.ToList())
                {
                    if (!mb.Coroutines.Contains(co)) continue;
                    bool more;
                    // Each coroutine is stepped once per frame, whatever it yielded, so a yielded
                    // wait object resumes on the next frame, unlike Unity, which holds the
                    // coroutine until such a wait ends.
                    try { more = co.Routine.MoveNext(); }
                    catch (Exception e) { Report(e); more = false; }
                    if (!more) mb.Coroutines.Remove(co);
                }
            }
            _mixAudio(deltaTime);
            Input.EndFrame();
            _destroyPending();
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Destroys every object, then builds a scene with Awake and OnEnable held back until it stands.</summary>
        internal static void Load(Action build)
        {
            foreach (GameObject o in LiveObjects) _destroyNow(o);
            Objects.Clear();
            Loading = true;
            try { build(); }
            finally { Loading = false; }
            foreach (GameObject root in LiveObjects.Where(o => o.transform.parent == null && o.activeInHierarchy))
            {
                foreach (MonoBehaviour mb in root.Behaviours()) mb.Activate();
            }
        }

        /// <summary>
        /// Makes the object and its children a blueprint asset, as a prefab is: out of the scene,
        /// never updated, only copied by Instantiate.
        /// </summary>
        public static GameObject MakeAsset(GameObject root)
        {
            foreach (Transform t in root.transform.GetComponentsInChildrenAndSelf())
            {
                t.gameObject.IsAsset = true;
                Objects.Remove(t.gameObject);
            }
            return root;
        }

        internal static void ScheduleDestroy(Object obj) => _toDestroy.Add(obj);

        private static void _destroyPending()
        {
            List<Object> list = _toDestroy.ToList();
            _toDestroy.Clear();
            foreach (Object obj in list.Where(o => !o.Destroyed))
            {
                if (obj is GameObject go)
                {
                    _destroyNow(go);
                    go.transform.Detach();
                }
                else if (obj is Component c)
                {
                    (c as MonoBehaviour)?.Deactivate();
                    (c as MonoBehaviour)?.SendDestroy();
                    c.gameObject.Components.Remove(c);
                    c.Destroyed = true;
                }
                else obj.Destroyed = true;
            }
            Objects.RemoveAll(o => o.Destroyed);
        }

        private static void _destroyNow(GameObject go)
        {
            foreach (MonoBehaviour mb in go.Behaviours()) mb.Deactivate();
            foreach (MonoBehaviour mb in go.Behaviours()) mb.SendDestroy();
            foreach (Transform t in go.transform.GetComponentsInChildrenAndSelf())
            {
                t.gameObject.Destroyed = true;
                foreach (Component c in t.gameObject.Components) c.Destroyed = true;
            }
        }

        private static IEnumerable<Transform> GetComponentsInChildrenAndSelf(this Transform t) =>
            new[] { t }.Concat(t.Children.SelectMany(c => c.GetComponentsInChildrenAndSelf()));

        /// <summary>
        /// Hands each object with a playing AudioSource the samples for the elapsed time through its
        /// OnAudioFilterRead scripts, and sums them into one mix.
        /// </summary>
        private static void _mixAudio(float deltaTime)
        {
            _samplesOwed += deltaTime * SampleRate;
            int count = (int)_samplesOwed;
            _samplesOwed -= count;
            var mix = new float[count * 2];
            foreach (GameObject o in LiveObjects.Where(o => o.activeInHierarchy))
            {
                List<AudioSource> sources = o.Components.OfType<AudioSource>().ToList();
                sources.ForEach(s => s.Advance(deltaTime));
                if (count == 0 || !sources.Any(s => s.enabled && s.isPlaying)) continue;
                // Each filter script gets a zeroed buffer, once per frame and on the calling
                // thread; in Unity, OnAudioFilterRead runs on the audio thread and its data
                // already holds the source's sound.
                var data = new float[count * 2];
                foreach (MonoBehaviour mb in o.Components.OfType<MonoBehaviour>().Where(b => b.Enabled))
                {
                    mb.Send("OnAudioFilterRead", data, 2);
                }
                for (int i = 0; i < data.Length; i++) mix[i] += data[i];
            }
            if (count > 0) AudioOut?.Invoke(mix, 2);
        }
    }

    /// <summary>
    /// Instantiate: copies the whole object with its children and components; public and
    /// [SerializeField] fields are copied, references into the copied hierarchy point at the copies.
    /// </summary>
    internal static class Cloner
    {
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return _copy(go, new Dictionary<object, object>());
            if (original is Component c)
            {
                var map = new Dictionary<object, object>();
                _copy(c.gameObject, map);
                return (Object)map[c];
            }
            return original.CloneAsset();
        }

        private static GameObject _copy(GameObject source, Dictionary<object, object> map)
        {
            bool loading = EngineLoop.Loading;
            EngineLoop.Loading = true;
            GameObject copy = _copyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform)) _copyFields(pair.Key, pair.Value, map);
            }
            EngineLoop.Loading = loading;
            if (!loading && copy.activeInHierarchy)
            {
                foreach (MonoBehaviour mb in copy.Behaviours()) mb.Activate();
            }
            return copy;
        }

        private static GameObject _copyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.SetActive(source.activeSelf);
            copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.eulerAngles = source.transform.eulerAngles;
            foreach (Component c in source.Components.Where(c => !(c is Transform)))
            {
                var added = (Component)Activator.CreateInstance(c.GetType(), true);
                added.gameObject = copy;
                copy.Components.Add(added);
                map[c] = added;
            }
            foreach (Transform child in source.transform.Children)
            {
                _copyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void _copyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public fields marked [NonSerialized] are still copied here, unlike Unity's
                    // Instantiate, which leaves them at their defaults in the copy.
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !_serialized(f.FieldType)) continue;
                    f.SetValue(target, _copyValue(f.GetValue(source), map));
                }
            }
        }

        private static bool _serialized(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return _serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return _serialized(t.GetGenericArguments()[0]);
            return t.Assembly != typeof(object).Assembly && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute)));
        }

        private static object _copyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(_copyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(_copyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            _copyFields(value, copy, map);
            return copy;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        /// <summary>Holds the key down through the next frame.</summary>
        public static void PressKey(KeyCode key) => _down.Add(key);
        internal static void EndFrame() => _down.Clear();
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        /// <summary>
        /// This is the same test as GetKeyDown: a key counts only until the frame after PressKey
        /// ends, unlike Unity, where GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => _down.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values that code may overwrite, unlike Unity, where width and height are
        /// read-only and follow the window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error rather than to Unity's console and log file.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// Only sets QuitRequested; Unity closes the running player.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// Only logs the address; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>The engine's own key values.</summary>
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, R = 114, S,
        Keypad1 = 257, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, PageUp = 280, PageDown,
        F5 = 286, F9 = 290
    }

    /// <summary>
    /// These attributes keep none of their arguments; in Unity they shape how the Inspector shows
    /// fields and context menus.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type Type;
        public RequireComponent(Type type) { Type = type; }
    }
}
