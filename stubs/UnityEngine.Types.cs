// Stand-in for the Unity engine (UnityEngine): values, settings and services that 002 calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Equality here, as for Vector3, is exact field by field because of the record struct. Unity's
    /// == treats vectors closer than a small epsilon as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public record struct Color(float r, float g, float b, float a = 1f);

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        /// <summary>
        /// Unity clamps or repeats an out-of-range coordinate according to wrapMode. This stub
        /// indexes directly, so an x past the width reads the next row and a y outside the texture
        /// throws.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        /// <summary>Uploads the pixels to the graphics card, which the stand-in has not.</summary>
        public void Apply()
        {
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Canvas : Behaviour
    {
        public bool isRootCanvas
        {
            get
            {
                for (var parent = transform.parent; parent; parent = parent.parent)
                {
                    if (parent.GetComponent<Canvas>()) return false;
                }

                return true;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored and the text goes to standard output. Unity logs to its
        /// console and uses the context to highlight that object.
        /// </summary>
        public static void LogWarning(object message, Object context = null) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble never returns 1, unlike Unity's Random.value, whose range [0, 1] is
        /// inclusive.
        /// </summary>
        public static float value => (float)random.NextDouble();
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        public static bool runInBackground { get; set; }

        /// <summary>The page's address in a web build.</summary>
        public static string absoluteURL { get; set; } = "";

        /// <summary>The values of the named parameter in the page's address (null for one with no value); none off the web.</summary>
        public static string[] GetAllQueryParametersFromURL(string name)
        {
            var query = platform == RuntimePlatform.WebGLPlayer && absoluteURL.Contains('?') ? absoluteURL.Split('?', 2)[1] : "";
            return query.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .Where(pair => Uri.UnescapeDataString(pair[0]) == name)
                .Select(pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : null)
                .ToArray();
        }
    }

    /// <summary>Kept in memory: Save writes nowhere.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue = "") => strings.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => strings[key] = value;
        public static void Save() { }
        public static void DeleteAll() => strings.Clear();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here; Unity's TooltipAttribute keeps it in a tooltip field, as
        /// Header and Range keep theirs.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public record struct Scene(int handle, string path);

    public static class SceneManager
    {
        private static readonly List<Scene> scenes = new List<Scene>();

        static SceneManager() => Reset();

        public static Scene GetSceneAt(int index) => scenes[index];
        public static Scene GetSceneByPath(string path) => scenes.FirstOrDefault(s => s.path == path, new Scene(-1, path));

        /// <summary>Adds the scene at path beside the loaded ones.</summary>
        public static Scene LoadScene(string path)
        {
            // Unity's LoadScene with only a path uses Single mode, unloading the other scenes, and
            // loads on the next frame. This stub keeps the other scenes and adds the new one at
            // once.
            scenes.Add(new Scene(scenes.Count + 1, path));
            return scenes[^1];
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.scene = scene;

        internal static void Reset()
        {
            scenes.Clear();
            LoadScene("Assets/Scenes/Main.unity");
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() => Engine.Run(() => listeners.ToList().ForEach(l => l()));
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => Engine.Run(() => listeners.ToList().ForEach(l => l(arg0)));
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        private readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Engine.Run(() => listeners.ToList().ForEach(l => l(arg0, arg1, arg2)));
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void OnEnable() => current = this;
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 delta { get; set; }
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        private string value = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public Graphic placeholder;
        public Text textComponent;

        public string text
        {
            get => value;
            set
            {
                if (this.value == (value ?? "")) return;
                this.value = value ?? "";
                if (textComponent) textComponent.text = this.value;
                onValueChanged.Invoke(this.value);
            }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public List<OptionData> options = new List<OptionData>();
        public int value;

        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData { text = t }));

        public class OptionData
        {
            public string text;
        }
    }
}
