// Stand-in for the Unity engine: maths, time, input, saved values, camera, physics bodies, audio,
// effects, UI, scenes and the event system, as far as the game's scripts call them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float) Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Sin(float f) => (float) Math.Sin(f);
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max) => Source.Next(min, max);
    }

    /// <summary>
    /// Scaled time: deltaTime, Invoke and WaitForSeconds stop while timeScale is 0.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1f;
        internal static double Now;
        public static float deltaTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public enum KeyCode
    {
        Escape
    }

    /// <summary>
    /// Set by the host. The press and key flags last one frame.
    /// </summary>
    public static class Input
    {
        private static bool _held, _pressed;
        private static KeyCode? _key;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// The button number is ignored, so every button reads as the one the host holds, unlike
        /// Unity, which tracks each mouse button on its own.
        /// </summary>
        public static bool GetMouseButton(int button) => _held;
        public static bool GetMouseButtonDown(int button) => _pressed;
        public static bool GetKeyDown(KeyCode key) => _key == key;

        public static void Press(float x, float y)
        {
            _pressed = !_held;
            _held = true;
            mousePosition = new Vector3(x, y);
        }

        public static void Release() => _held = false;
        public static void PressKey(KeyCode key) => _key = key;

        internal static void EndFrame()
        {
            _pressed = false;
            _key = null;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;
        /// <summary>
        /// Always false here, whereas Unity reports true when running on a mobile device.
        /// </summary>
        public static bool isMobilePlatform => false;

        /// <summary>
        /// Raised by Quit, read by the host.
        /// </summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => QuitRequested = true;
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped, while Unity's attribute keeps it in its tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    /// <summary>
    /// Orthographic, looking down z.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public int pixelWidth = 540, pixelHeight = 960;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        public Vector3 ViewportToWorldPoint(Vector3 point)
        {
            float height = 2f * orthographicSize, width = height * pixelWidth / pixelHeight;
            Vector3 at = transform.position;
            return new Vector3(at.x + (point.x - 0.5f) * width, at.y + (point.y - 0.5f) * height, at.z + point.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 point) =>
            ViewportToWorldPoint(new Vector3(point.x / pixelWidth, point.y / pixelHeight, point.z));
    }

    /// <summary>
    /// Holds its settings; MovePosition places it at once.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public float mass = 1f, drag, angularDrag, gravityScale = 1f;
        public bool useAutoMass, isKinematic;

        /// <summary>
        /// Unity applies this move during the next physics step, not on the call.
        /// </summary>
        public void MovePosition(Vector2 position) =>
            transform.position = new Vector3(position.x, position.y, transform.position.z);

        /// <summary>
        /// Does nothing, as these bodies never sleep; in Unity this wakes a sleeping body.
        /// </summary>
        public void WakeUp()
        {
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class Collision2D
    {
        public Collision2D(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    /// <summary>
    /// Keeps the names of the clips it played, for the host.
    /// </summary>
    public class AudioSource : Component
    {
        public bool loop, playOnAwake = true, isPlaying;
        public readonly List<string> Played = new List<string>();
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => Played.Add(clip.name);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        private float _fillAmount = 1f;
        public Sprite sprite;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp(value, 0f, 1f);
        }
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private Action _listeners;
            public void AddListener(Action call) => _listeners += call;
            public void Invoke() => _listeners?.Invoke();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    /// <summary>
    /// LoadScene loads at the end of the frame, by the builder the host registered for the index.
    /// </summary>
    public static class SceneManager
    {
        public static readonly Dictionary<int, Action> Builders = new Dictionary<int, Action>();
        internal static int Active;
        public static void LoadScene(int sceneBuildIndex) => PlayerLoop.PendingScene = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene {buildIndex = Active};
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// One shared instance always exists here, while Unity sets this from the active
        /// EventSystem component and gives null when there is none.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
