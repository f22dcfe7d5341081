// Stand-in for the Unity engine, which can't run here: the UnityEngine members that the scripts in src/
// call, doing what the engine does for them, plus what the start needs to play the engine's part
// (Engine: the live objects and one frame step; Input's fields: what the player did this frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public class GameObject
    {
        public readonly Transform transform = new Transform();
        public bool activeSelf = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            Engine.objects.Add(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        /// <summary>
        /// Only sets the flag in this stub: Engine.Frame still gives Start and Update to the
        /// behaviours of an inactive object, where Unity skips them.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Engine.coroutines.Add((this, routine));
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.coroutines.RemoveAll(c => c.routine == routine);
        }

        /// <summary>
        /// The rotation is ignored in this stub, where Unity applies it to the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject();
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components)
                copy.Add(component.Clone());
            return copy;
        }

        /// <summary>
        /// Removes the object at once in this stub, and calls no OnDestroy. Unity waits until the
        /// end of the frame to destroy it and calls OnDestroy.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null)
                return;
            Engine.objects.Remove(obj);
            Engine.coroutines.RemoveAll(c => c.owner.gameObject == obj);
            Engine.started.ExceptWith(obj.components.OfType<MonoBehaviour>());
        }
    }

    /// <summary>
    /// The engine's own part: the live objects, the running coroutines and one frame step.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        /// <summary>
        /// Gives each live behaviour Start once, then Update, then moves each coroutine that was
        /// running before this frame on to its next yield; then this frame's input is gone.
        /// </summary>
        public static void Frame()
        {
            var waiting = coroutines.ToArray();
            var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
            foreach (var behaviour in behaviours)
            {
                if (objects.Contains(behaviour.gameObject) && started.Add(behaviour))
                    Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours)
            {
                if (objects.Contains(behaviour.gameObject))
                    Call(behaviour, "Update");
            }
            foreach (var coroutine in waiting)
            {
                if (coroutines.Contains(coroutine) && !coroutine.routine.MoveNext())
                    coroutines.Remove(coroutine);
            }
            Input.mouseDown = Input.mouseUp = false;
            Input.keyDown = null;
        }

        internal static void Call(Component component, string method)
        {
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public class Sprite
    {
        public string name;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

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

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>
        /// Compares exactly in this stub, whereas Unity's == also counts vectors that are only
        /// approximately equal as equal. Program.Screen and the tests match tile positions with
        /// this operator.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && v == this;

        public override int GetHashCode() => (x, y, z).GetHashCode();

        /// <summary>
        /// Steps at most maxDistanceDelta towards target, and returns target itself once within one step.
        /// </summary>
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float distance = d.magnitude;
            if (distance <= maxDistanceDelta)
                return target;
            float k = maxDistanceDelta / distance;
            return new Vector3(current.x + d.x * k, current.y + d.y * k, current.z + d.z * k);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// An int from min up to max, max left out.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        /// <summary>
        /// A fixed frame time: 60 frames make one second.
        /// </summary>
        public static readonly float deltaTime = 1f / 60f;
    }

    public enum KeyCode
    {
        Joystick1Button8,
        Joystick1Button9,
        Joystick1Button10,
        Joystick1Button11
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        // What the player did in this frame; Engine.Frame clears them at its end.
        public static bool mouseDown, mouseUp;
        public static KeyCode? keyDown;

        /// <summary>
        /// Only button 0 can be pressed in this stub; Unity reports the other buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        public static bool GetKeyDown(KeyCode key) => keyDown == key;
    }

    /// <summary>
    /// Keeps each value in PlayerPrefs.txt in the working folder, one "key=value" a line.
    /// </summary>
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";

        static Dictionary<string, string> Read() => !File.Exists(path) ? new Dictionary<string, string>()
            : File.ReadAllLines(path).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);

        static void Write(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }

        public static string GetString(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => Write(key, value);

        public static int GetInt(string key, int defaultValue) => Read().TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;

        public static void SetInt(string key, int value) => Write(key, value.ToString());
    }
}
