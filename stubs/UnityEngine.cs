// Stand-in for the Unity engine: only the members that PieceMove and its host call, with flat
// world positions and box colliders, plus Frame.Run and Input's fields for the host's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { NotEditable = 8, HideAndDontSave = 61 }

    public class Object
    {
        internal static List<Object> all = new List<Object>();
        private bool destroyed;
        public HideFlags hideFlags;
        public virtual string name { get; set; }

        public Object() { all.Add(this); }

        /// <summary>
        /// This is only a truth test, so == and != still compare references: a destroyed object is
        /// not equal to null here, unlike Unity, whose overloaded == treats it as null.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>
        /// Takes effect at once, children and OnDestroy included, unlike Unity, which destroys the
        /// object after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                foreach (Component c in g.components.ToList()) Destroy(c);
                foreach (GameObject child in g.Children()) Destroy(child);
            }
            if (o is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour) component.Call("OnDestroy");
            }
            o.destroyed = true;
            all.Remove(o);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = Copy(original as GameObject, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy as T;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer };
            copy.transform.parent = parent;
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                // Cloned components get no Awake call here, unlike Unity's Instantiate, which runs
                // Awake on the new components.
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                all.Add(clone);
                copy.components.Add(clone);
            }
            foreach (GameObject child in original.Children()) Copy(child, copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public int layer;
        private bool active = true;

        public GameObject(string name = "")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            c.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Includes components on inactive objects, unlike Unity's default, which skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component => Descendants().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal List<GameObject> Children() => all.OfType<GameObject>().Where(g => g.transform.parent == transform).ToList();
        private IEnumerable<GameObject> Descendants() => new[] { this }.Concat(Children().SelectMany(c => c.Descendants()));
    }

    public class Transform
    {
        public GameObject gameObject;
        public Transform parent;
        /// <summary>
        /// Each object keeps its own world position, so moving a parent leaves its children in
        /// place, unlike Unity, where children move with it.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
        public Component[] GetComponents(Type type) => gameObject.components.Where(type.IsInstanceOfType).ToArray();

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class MonoBehaviour : Component
    {
        public static void print(object message) => Console.WriteLine(message);
    }

    public class ParticleSystem : Component { }

    // A box collider of the given size, centred on its object and never turned.
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
        public Bounds bounds => new Bounds { center = transform.position, extents = size * 0.5f };
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        // Distance along the ray to where it enters the box; false when it misses or starts inside.
        internal bool Entry(Vector3 origin, Vector3 direction, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float a = (center[i] - extents[i] - origin[i]) / direction[i], b = (center[i] + extents[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            distance = near;
            return near >= 0 && near <= far;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            foreach (Collider c in Object.all.OfType<Collider>())
            {
                if (c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0 && c.bounds.Entry(origin, direction, out float distance) && distance <= maxDistance)
                {
                    maxDistance = distance;
                    hitInfo = new RaycastHit { point = origin + direction * distance, collider = c };
                }
            }
            return hitInfo.collider;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] layers = { "Default", "piece", "piece_nonsolid" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    // The host sets this frame's keys and scroll; Frame.Run clears them after the frame.
    public static class Input
    {
        public static string keyDown;
        public static string keyUp;
        public static float scroll;

        public static bool GetKeyDown(string name) => name == keyDown;
        public static bool GetKeyUp(string name) => name == keyUp;
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] found = Object.all.Where(type.IsInstanceOfType).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }
    }

    public static class Frame
    {
        // Runs Update on every live component of an active object, over a copy of the list.
        public static void Run(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                foreach (MonoBehaviour b in Object.all.OfType<MonoBehaviour>().ToList())
                {
                    // Start and the enabled flag are not modelled here, unlike Unity, which calls
                    // Start before a script's first Update and skips disabled scripts.
                    if (b && b.gameObject.activeInHierarchy) b.Call("Update");
                }
                Input.keyDown = Input.keyUp = null;
                Input.scroll = 0;
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0, 1, 0);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : this;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    // Kept as Euler angles in degrees, each in [0, 360); turns a vector about z, then x, then y.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => default;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        private static float Wrap(float angle) => (angle % 360 + 360) % 360;

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float r = MathF.PI / 180, cx = MathF.Cos(q.eulerAngles.x * r), sx = MathF.Sin(q.eulerAngles.x * r);
            float cy = MathF.Cos(q.eulerAngles.y * r), sy = MathF.Sin(q.eulerAngles.y * r), cz = MathF.Cos(q.eulerAngles.z * r), sz = MathF.Sin(q.eulerAngles.z * r);
            v = new Vector3(v.x * cz - v.y * sz, v.x * sz + v.y * cz, v.z);
            v = new Vector3(v.x, v.y * cx - v.z * sx, v.y * sx + v.z * cx);
            return new Vector3(v.x * cy + v.z * sy, v.y, v.z * cy - v.x * sy);
        }
    }
}
