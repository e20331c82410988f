// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that 002 calls,
// run as the engine runs them. Engine.Frame plays one frame: Start once, then Update, then the
// coroutines; Engine.Reset empties the scene between runs. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        private static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Unity's Destroy only marks the object and destroys it after the current frame's Update
        /// loop, but the stub destroys it at once: children and components go, OnDisable and
        /// OnDestroy run, and the object compares equal to null before Destroy returns.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }

                foreach (var component in go.components.ToArray())
                {
                    Destroy(component);
                }

                go.transform.parent = null;
            }
            else if (obj is Component component && !component.destroyed)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour)
                {
                    Engine.Destroyed(behaviour);
                }
            }

            obj.destroyed = true;
        }

        /// <summary>Clones the game object of original with its children, pointing the clones' references into the copy.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = Clone(source, map);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object o && map.TryGetValue(o, out var mapped))
                            field.SetValue(component, mapped);
                        else if (value is UnityEventBase)
                            field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    }
                }
            }

            copy.transform.parent = parent;
            foreach (var behaviour in map.Values.OfType<MonoBehaviour>())
            {
                Engine.Added(behaviour);
            }

            return (T)map[original];
        }

        private static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            foreach (var component in source.components.Where(c => c is not Transform))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }

                copy.components.Add(clone);
                map[component] = clone;
            }

            foreach (var child in source.transform.children)
            {
                Clone(child.gameObject, map).transform.parent = copy.transform;
            }

            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform, but the stub always gives it a
            // RectTransform, so a check for RectTransform succeeds on every object here.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene { get; internal set; } = SceneManager.GetSceneAt(0);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                // The engine's serializer leaves no event field null.
                foreach (var field in typeof(T).GetFields().Where(f => typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null))
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }

                Engine.Added(behaviour);
            }

            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Every T on this object and below it, among the active objects only.</summary>
        public T[] GetComponentsInChildren<T>() => !activeInHierarchy ? new T[0] :
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                // Unity sends OnDisable only to enabled behaviours on objects that were active in
                // the hierarchy, but the stub sends it to every behaviour on this object and
                // below, including disabled ones and those under inactive children. On activation,
                // Added skips inactive children, but it checks no enabled flag, so disabled
                // behaviours also get OnEnable.
                foreach (var behaviour in Behaviours(this))
                {
                    if (value) Engine.Added(behaviour);
                    else Engine.Call(behaviour, "OnDisable");
                }
            }
        }

        /// <summary>Calls the named method on every behaviour of this object, as the editor calls Reset.</summary>
        public void SendMessage(string methodName)
        {
            // With Unity's default options, SendMessage logs an error when no behaviour has the
            // method, but the stub stays silent then. Engine.Call also finds only parameterless
            // methods.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                Engine.Call(behaviour, methodName);
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours(GameObject go) =>
            go.components.OfType<MonoBehaviour>().Concat(go.transform.children.SelectMany(c => Behaviours(c.gameObject))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 position { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In Unity, enabled is a property, and setting it calls OnEnable or OnDisable. Here it is
        /// a plain field: changing it calls neither and only decides whether Start and Update run
        /// in Engine.Frame.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> ready;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    /// <summary>The player loop of the stand-in, with the main thread's synchronization context.</summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly MainThreadContext context = new MainThreadContext();
        private static int depth;

        /// <summary>Plays one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime = 0.1f)
        {
            Time.unscaledTime += deltaTime;
            foreach (var behaviour in behaviours.ToArray().Where(Runs).Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }

            foreach (var behaviour in behaviours.ToArray().Where(Runs))
            {
                Call(behaviour, "Update");
            }

            foreach (var coroutine in coroutines.ToArray().Where(c => coroutines.Contains(c) && (c.ready == null || c.ready())))
            {
                Run(() => Step(coroutine));
            }

            Run(() => { });
        }

        public static void Frames(int count, float deltaTime = 0.1f)
        {
            for (var i = 0; i < count; ++i) Frame(deltaTime);
        }

        /// <summary>Empties the scene and the engine's state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            coroutines.Clear();
            Time.unscaledTime = 0;
            PlayerPrefs.DeleteAll();
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.absoluteURL = "";
            SceneManager.Reset();
        }

        /// <summary>Runs code as the engine's main thread does: async continuations come back to it.</summary>
        public static void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            depth++;
            try
            {
                action();
            }
            finally
            {
                if (--depth == 0) context.RunPosted();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static bool Runs(MonoBehaviour behaviour) => behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        internal static void Added(MonoBehaviour behaviour)
        {
            if (!behaviour.gameObject.activeInHierarchy) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviours.Add(behaviour);
                Call(behaviour, "Awake");
            }

            Call(behaviour, "OnEnable");
        }

        internal static void Destroyed(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken) return;
            if (behaviour.gameObject.activeInHierarchy) Call(behaviour, "OnDisable");
            Call(behaviour, "OnDestroy");
            behaviours.Remove(behaviour);
            coroutines.RemoveAll(c => c.owner == behaviour);
        }

        internal static void Call(MonoBehaviour behaviour, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, flags, Type.EmptyTypes);
                if (method != null)
                {
                    Run(() =>
                    {
                        try { method.Invoke(behaviour, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    });
                    return;
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Run(() => Step(coroutine));
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }

            if (!more)
            {
                coroutines.Remove(coroutine);
                return;
            }

            // Unity's WaitForSeconds counts scaled time, but the stub counts Time.unscaledTime, so
            // a time scale has no effect on it.
            var until = Time.unscaledTime + (coroutine.routine.Current as WaitForSeconds)?.seconds;
            coroutine.ready = coroutine.routine.Current switch
            {
                WaitForSeconds => () => Time.unscaledTime >= until,
                WaitUntil wait => wait.predicate,
                _ => null,
            };
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (posted) posted.Enqueue((callback, state));
            }

            internal void RunPosted()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) next;
                    lock (posted)
                    {
                        if (posted.Count == 0) return;
                        next = posted.Dequeue();
                    }

                    try { next.callback(next.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
