// Stand-in for the Unity engine: the object model and player loop that the game's scripts call,
// with a few host-only hooks (PlayerLoop.Frame, SceneManager.Builders, GameObject.AsPrefab,
// Input.Press). No physics simulation and no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        internal virtual bool Dead => false;

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Dead, bNull = b is null || b.Dead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = GameObject.Clone(original, null);
            if (!PlayerLoop.Loading) PlayerLoop.Activate(copy);
            return copy;
        }

        /// <summary>
        /// Destroys at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null || obj.Dying) return;
            obj.Dying = true;
            PlayerLoop.Doomed.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool Destroyed, Dying;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Scene.Add(this);
        }

        internal override bool Dead => Destroyed;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform) Components[0];
        internal bool Live => !Destroyed && !PlayerLoop.Loading;

        internal IEnumerable<GameObject> Tree() =>
            new[] {this}.Concat(transform.Children.SelectMany(c => c.gameObject.Tree()));

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            if (Live && activeInHierarchy && component is MonoBehaviour behaviour) PlayerLoop.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() where T : Component =>
            Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();

        public bool CompareTag(string value) => tag == value;

        /// <summary>
        /// Deactivating here only stops coroutines under this object; Unity also sends OnDisable to
        /// the enabled behaviours, which this stub never calls.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!Live || was == activeInHierarchy) return;
            if (value) PlayerLoop.Activate(this);
            else
                foreach (var behaviour in Tree().SelectMany(g => g.Components.OfType<MonoBehaviour>()))
                    behaviour.StopAllCoroutines();
        }

        /// <summary>
        /// First active object with the tag, in creation order.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string value) =>
            Scene.FirstOrDefault(g => g.activeInHierarchy && g.tag == value);

        /// <summary>
        /// A message that no behaviour implements is silently ignored here, whereas Unity, under
        /// its default RequireReceiver option, logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToList()) PlayerLoop.Call(behaviour, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            foreach (var g in Tree().Where(g => g.activeInHierarchy).ToList()) g.SendMessage(methodName, value);
        }

        /// <summary>
        /// Host only: takes this hierarchy out of the scene, as a prefab asset.
        /// </summary>
        public GameObject AsPrefab()
        {
            foreach (var g in Tree()) Scene.Remove(g);
            return this;
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) {tag = source.tag, activeSelf = source.activeSelf};
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            foreach (var component in source.Components.Skip(1)) copy.Attach(component.Copy());
            foreach (var child in source.transform.Children) Clone(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        internal override bool Dead => gameObject.Destroyed;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public bool CompareTag(string value) => gameObject.CompareTag(value);
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        /// <summary>
        /// MemberwiseClone copies field references as they are, so a copied component still points
        /// at objects of the original hierarchy; Unity's Instantiate instead remaps references
        /// within the copied hierarchy to the new copies.
        /// </summary>
        internal virtual Component Copy() => (Component) MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;
        internal List<(string Method, double At)> Invokes = new List<(string, double)>();
        internal List<Routine> Routines = new List<Routine>();

        public void Invoke(string methodName, float time) => Invokes.Add((methodName, Time.Now + time));

        public void StartCoroutine(IEnumerator routine)
        {
            var started = new Routine {Steps = routine};
            Routines.Add(started);
            PlayerLoop.Step(this, started);
        }

        public void StopAllCoroutines() => Routines.Clear();

        internal override Component Copy()
        {
            var copy = (MonoBehaviour) base.Copy();
            copy.Awoken = copy.Started = false;
            copy.Invokes = new List<(string, double)>();
            copy.Routines = new List<Routine>();
            return copy;
        }
    }

    internal class Routine
    {
        public IEnumerator Steps;
        public double At;
        public int Frame;
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>
    /// Position is the parent's plus the local one: no rotation or scale.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition, localEulerAngles;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 kept = position;
                _parent?.Children.Remove(this);
                _parent = value;
                value?.Children.Add(this);
                position = kept;
            }
        }

        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// A root transform has no parent, so this throws NullReferenceException here, while Unity
        /// returns the root's index among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => _parent.Children.IndexOf(this);
        public void Rotate(float x, float y, float z) => localEulerAngles += new Vector3(x, y, z);
    }

    /// <summary>
    /// Host only: runs frames, calls the scripts' messages by name, destroys and loads scenes.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> Doomed = new List<GameObject>();
        internal static bool Loading;
        internal static int? PendingScene;
        private static int _frame;

        private static readonly Dictionary<(Type, string), MethodInfo> Methods =
            new Dictionary<(Type, string), MethodInfo>();

        public static void Frame(float seconds)
        {
            _frame++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.Now += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            foreach (var b in Behaviours().Where(Runs)) StartOnce(b);
            // FixedUpdate runs exactly once per frame whenever time runs; Unity runs it on a fixed
            // timestep, which can mean zero or several calls in one frame.
            if (Time.timeScale > 0f) Send("FixedUpdate");
            Send("Update");
            foreach (var b in Behaviours()) RunTimed(b);
            Sweep();
            if (PendingScene is int index)
            {
                PendingScene = null;
                Load(index);
            }

            Input.EndFrame();
        }

        private static List<MonoBehaviour> Behaviours() =>
            GameObject.Scene.SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList();

        private static bool Runs(MonoBehaviour b) => !b.gameObject.Destroyed && b.gameObject.activeInHierarchy && b.enabled && b.Awoken;

        private static void StartOnce(MonoBehaviour b)
        {
            if (b.Started) return;
            b.Started = true;
            Call(b, "Start");
        }

        private static void Send(string message)
        {
            foreach (var b in Behaviours())
                if (b.Started && Runs(b)) Call(b, message);
        }

        private static void RunTimed(MonoBehaviour b)
        {
            while (!b.gameObject.Destroyed && b.Invokes.Count > 0)
            {
                var due = b.Invokes.OrderBy(i => i.At).First();
                if (due.At > Time.Now + 1e-6) break;
                b.Invokes.Remove(due);
                Call(b, due.Method);
            }

            if (!b.gameObject.activeInHierarchy) return;
            foreach (var routine in b.Routines.ToList())
                if (b.Routines.Contains(routine) && routine.Frame < _frame && routine.At <= Time.Now + 1e-6)
                    Step(b, routine);
        }

        internal static void Step(MonoBehaviour b, Routine routine)
        {
            if (!routine.Steps.MoveNext())
            {
                b.Routines.Remove(routine);
                return;
            }

            routine.Frame = _frame;
            routine.At = Time.Now + (routine.Steps.Current is WaitForSeconds wait ? wait.Seconds : 0f);
        }

        /// <summary>
        /// Awake once, then OnEnable, for each behaviour under root that is active.
        /// </summary>
        internal static void Activate(GameObject root)
        {
            foreach (var b in root.Tree().SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList())
                if (b.gameObject.activeInHierarchy) Wake(b);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.Awoken)
            {
                b.Awoken = true;
                Call(b, "Awake");
            }

            if (b.enabled) Call(b, "OnEnable");
        }

        internal static void Call(MonoBehaviour b, string message, object value = null)
        {
            var key = (b.GetType(), message);
            if (!Methods.TryGetValue(key, out MethodInfo method))
                Methods[key] = method = key.Item1.GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try
            {
                method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] {value});
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static void Sweep()
        {
            while (Doomed.Count > 0)
            {
                GameObject doomed = Doomed[0];
                Doomed.RemoveAt(0);
                if (doomed.Destroyed) continue;
                var tree = doomed.Tree().Where(g => !g.Destroyed).ToList();
                tree.ForEach(g => g.Dying = true);
                foreach (var b in tree.SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList())
                    if (b.Awoken) Call(b, "OnDestroy");
                tree.ForEach(g => g.Destroyed = true);
                GameObject.Scene.RemoveAll(g => g.Destroyed);
                doomed.transform.parent?.Children.Remove(doomed.transform);
            }
        }

        private static void Load(int index)
        {
            GameObject.Scene.Where(g => g.transform.parent == null).ToList().ForEach(Object.Destroy);
            Sweep();
            Time.timeSinceLevelLoad = 0f;
            SceneManagement.SceneManager.Active = index;
            Loading = true;
            SceneManagement.SceneManager.Builders[index]();
            Loading = false;
            foreach (var root in GameObject.Scene.Where(g => g.transform.parent == null).ToList()) Activate(root);
        }
    }
}
