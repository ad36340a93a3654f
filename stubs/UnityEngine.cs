// Stand-in for the Unity engine, a host that is not rebuilt here: only the members that src/ calls,
// plus the host's part (Engine: the frame step and the reset between tests). Nothing is drawn.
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

        /// <summary>
        /// Only a null reference is false here; in Unity a destroyed object also converts to false.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        /// <summary>
        /// Runs the routine to its first yield at once; each later yield waits one frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.s_coroutines.Add((this, routine));
            }
        }

        public void StopAllCoroutines()
        {
            Engine.s_coroutines.RemoveAll(coroutine => coroutine.Item1 == this);
        }

        /// <summary>
        /// Calls the method by name once `time` seconds of scaled game time have passed.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            Engine.s_invokes.Add((this, methodName, Engine.s_time + time));
        }

        public void CancelInvoke(string methodName)
        {
            Engine.s_invokes.RemoveAll(invoke => invoke.Item1 == this && invoke.Item2 == methodName);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        private bool m_active = true;
        private List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            this.transform = new Transform { gameObject = this };
            Engine.s_objects.Add(this);
        }

        public bool activeSelf
        {
            get { return this.m_active; }
        }

        public bool activeInHierarchy
        {
            get { return this.m_active && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours, which this never does.
        /// </summary>
        public void SetActive(bool value)
        {
            this.m_active = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return this.m_components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Unity calls Awake and OnEnable on the new component at once; here nothing runs until
        /// Engine.Step calls Start.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            this.m_components.Add(component);
            return component;
        }

        internal IEnumerable<MonoBehaviour> behaviours
        {
            get { return this.m_components.OfType<MonoBehaviour>(); }
        }

        /// <summary>
        /// Finds an active object by name, or by a path such as "Parent/Child".
        /// </summary>
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (GameObject obj in Engine.s_objects)
            {
                if (obj.activeInHierarchy && obj.name == (slash < 0 ? name : name.Substring(0, slash)))
                {
                    Transform found = slash < 0 ? obj.transform : obj.transform.Find(name.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that was never defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.s_objects.Where(obj => obj.activeInHierarchy && obj.tag == tag).ToArray();
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        public Transform parent
        {
            get
            {
                return this.m_parent;
            }
            set
            {
                this.m_parent?.m_children.Remove(this);
                this.m_parent = value;
                value?.m_children.Add(this);
            }
        }

        /// <summary>
        /// Finds a child by name, or a descendant by a path such as "Child/Grandchild", active or not.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_children.FirstOrDefault(child => child.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string path)
        {
            return this.Find(path);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        /// <summary>
        /// Advances only when Engine.Step is called, unlike Unity, where it follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup;
        public static float timeScale = 1f;
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }
    }

    public static class Application
    {
        public static int loadedLevel;

        /// <summary>
        /// Only prints the script; Unity would run it in the hosting web page.
        /// </summary>
        public static void ExternalEval(string script)
        {
            Console.WriteLine("ExternalEval: " + script);
        }

        /// <summary>
        /// Only prints, and the process keeps running, unlike Unity, which quits the player.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
        }

        /// <summary>
        /// Only prints the index; no scene is loaded or reset, unlike Unity.
        /// </summary>
        public static void LoadLevel(int index)
        {
            Console.WriteLine("LoadLevel " + index);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory only and Engine.Reset clears them; Unity saves them between runs.
        /// </summary>
        internal static readonly Dictionary<string, int> s_ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return PlayerPrefs.s_ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.s_ints[key] = value;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, whereas Unity reports the actual screen size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static bool lockCursor;
    }

    /// <summary>
    /// Whether a VR headset is plugged in: none unless a test says so.
    /// </summary>
    public static class VRDevice
    {
        public static bool isPresent;
    }

    public class Texture : Object
    {
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = 1f;
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f); }
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f); }
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            // Here t is not clamped and alpha is always 1, whereas Unity clamps t to 0..1 and
            // blends alpha too.
            return new Color(a.r * (1f - t) + b.r * t, a.g * (1f - t) + b.g * t, a.b * (1f - t) + b.b * t);
        }

        public override string ToString()
        {
            return string.Format("{0:0.00} {1:0.00} {2:0.00}", this.r, this.g, this.b);
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor;
    }

    /// <summary>
    /// The host's part: the scene's objects, the running coroutines, one frame step and the reset.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour, IEnumerator)> s_coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly List<(MonoBehaviour, string, float)> s_invokes = new List<(MonoBehaviour, string, float)>();
        internal static float s_time;

        /// <summary>
        /// One frame of `seconds` real time: Start once on each behaviour of an active object, then
        /// Update on those, then the invokes that are due, then the coroutines resume.
        /// </summary>
        public static void Step(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Engine.s_time += Time.deltaTime;
            Time.realtimeSinceStartup += seconds;
            MonoBehaviour[] behaviours = Engine.s_objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.behaviours).ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.m_started))
            {
                behaviour.m_started = true;
                Engine.call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Engine.call(behaviour, "Update");
            }
            foreach ((MonoBehaviour, string, float) invoke in Engine.s_invokes.ToArray())
            {
                if (invoke.Item3 <= Engine.s_time && Engine.s_invokes.Remove(invoke))
                {
                    Engine.call(invoke.Item1, invoke.Item2);
                }
            }
            foreach ((MonoBehaviour, IEnumerator) coroutine in Engine.s_coroutines.ToArray())
            {
                if (Engine.s_coroutines.Contains(coroutine) && !coroutine.Item2.MoveNext())
                {
                    Engine.s_coroutines.Remove(coroutine);
                }
            }
        }

        public static void Reset()
        {
            Engine.s_objects.Clear();
            Engine.s_coroutines.Clear();
            Engine.s_invokes.Clear();
            Engine.s_time = 0f;
            PlayerPrefs.s_ints.Clear();
            Time.deltaTime = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            Screen.lockCursor = false;
            VRDevice.isPresent = false;
            RenderSettings.fogColor = Color.black;
        }

        private static void call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, null);
        }
    }
}
