// Stand-in for the Unity engine's core (the engine can't run here): objects, the scene, components,
// behaviours, coroutines and the simulated frame loop that the host (example/) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Unity's rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.copy(null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destroying a component takes out its whole GameObject, children included, at once;
            // Unity's Destroy removes only that component, and does so at the end of the frame.
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go is null || go.destroyed)
            {
                return;
            }
            go.transform.parent?.children.Remove(go.transform);
            go.transform.parent = null;
            go.takeOut();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.scene.Add(this);
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.scene.Where(go => go.tag == tag).ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A message that no component handles is silently skipped here, whereas Unity's
                // SendMessage by default logs an error when nothing receives it.
                method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        // The host keeps prefabs out of the scene, as the engine keeps assets.
        public GameObject asPrefab()
        {
            Engine.scene.Remove(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.asPrefab();
            }
            return this;
        }

        internal GameObject copy(Transform parent)
        {
            GameObject go = new GameObject(name) { tag = tag };
            go.transform.localPosition = transform.localPosition;
            go.transform.rotation = transform.rotation;
            go.transform.localScale = transform.localScale;
            go.transform.parent = parent;
            parent?.children.Add(go.transform);
            foreach (Component component in components.Skip(1))
            {
                go.components.Add(component.copyTo(go));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.copy(go.transform);
            }
            return go;
        }

        internal void takeOut()
        {
            destroyed = true;
            Engine.scene.Remove(this);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.takeOut();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return gameObject.GetComponentInChildren<T>();
        }

        // Field values are copied; the copy belongs to the new object.
        internal virtual Component copyTo(GameObject go)
        {
            // This is a shallow copy: a field that holds one of the original's objects, even one
            // inside the copied hierarchy, still points at the original, whereas Unity's
            // Instantiate redirects such references to the matching clones.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = go;
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; internal set; }
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            // World position is the sum of the parents' local positions and ignores their rotation
            // and scale, which Unity's position also applies.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public void SetAsLastSibling()
        {
            // At the root this does nothing here; Unity moves the object last among the scene's
            // root objects.
            if (parent != null)
            {
                parent.children.Remove(this);
                parent.children.Add(this);
            }
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal object waitFor;
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(coroutine);
            Engine.step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal override Component copyTo(GameObject go)
        {
            MonoBehaviour copy = (MonoBehaviour)base.copyTo(go);
            copy.started = false;
            return copy;
        }

        internal void invokeMessage(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    /// <summary>
    /// The simulated frame loop: the host calls frame() (or run()) and moves the device clock.
    /// </summary>
    public static class Engine
    {
        /// <summary>Seconds of unscaled time in one frame.</summary>
        public static float frameStep = 1f / 30f;
        /// <summary>The device's clock: unscaled, moved by each frame and by the host.</summary>
        public static DateTime clock = DateTime.Now;
        public static int frameCount;
        public static bool quitting;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>A new, empty scene for a launch: the saved prefs are read back.</summary>
        public static void launch()
        {
            scene.Clear();
            coroutines.Clear();
            frameCount = 0;
            quitting = false;
            Time.time = 0f;
            Time.timeScale = 1f;
            Input.clear();
            PlayerPrefs.load();
        }

        public static IEnumerable<T> all<T>() where T : class
        {
            return scene.ToArray().SelectMany(go => go.components.OfType<T>());
        }

        public static void frame()
        {
            Time.deltaTime = frameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            clock = clock.AddSeconds(frameStep);

            // Only Start and Update reach behaviours in the frame loop; Awake, OnEnable and
            // OnDestroy, which Unity sends at creation and destruction, are never sent here.
            foreach (MonoBehaviour behaviour in all<MonoBehaviour>().Where(b => !b.started).ToArray())
            {
                behaviour.started = true;
                behaviour.invokeMessage("Start");
            }
            foreach (MonoBehaviour behaviour in all<MonoBehaviour>())
            {
                if (!behaviour.destroyed && !behaviour.gameObject.destroyed)
                {
                    behaviour.invokeMessage("Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && !(coroutine.waitFor is WaitForEndOfFrame) && ready(coroutine))
                {
                    step(coroutine);
                }
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.waitFor is WaitForEndOfFrame)
                {
                    step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (AudioSource source in all<AudioSource>())
            {
                if (source.isPlaying)
                {
                    source.time += frameStep;
                }
            }
            Input.clear();
            frameCount++;
        }

        /// <summary>Runs frames for the given seconds of unscaled time, or until the app quits.</summary>
        public static void run(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / frameStep) && !quitting; i++)
            {
                frame();
            }
        }

        /// <summary>The phone sends the app away (true) or brings it back (false).</summary>
        public static void pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in all<MonoBehaviour>())
            {
                behaviour.invokeMessage("OnApplicationPause", paused);
            }
        }

        internal static void quit()
        {
            foreach (MonoBehaviour behaviour in all<MonoBehaviour>())
            {
                behaviour.invokeMessage("OnApplicationQuit");
            }
            quitting = true;
        }

        private static bool ready(Coroutine coroutine)
        {
            switch (coroutine.waitFor)
            {
                case WaitForSeconds _:
                    return coroutine.resumeTime <= Time.time;
                case Coroutine other:
                    return other.done;
                case WWW request:
                    return request.isDone;
                default:
                    return coroutine.resumeFrame <= frameCount;
            }
        }

        // Runs the coroutine up to its next yield; one that throws is logged and ends.
        internal static void step(Coroutine coroutine)
        {
            if (coroutine.owner.gameObject.destroyed)
            {
                coroutine.done = true;
                return;
            }
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                more = false;
            }
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            coroutine.waitFor = coroutine.routine.Current;
            coroutine.resumeFrame = frameCount + 1;
            if (coroutine.waitFor is WaitForSeconds wait)
            {
                coroutine.resumeTime = Time.time + wait.seconds;
            }
        }
    }
}
