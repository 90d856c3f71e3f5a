// Stand-in for the Unity engine (UnityEngine and the sub-namespaces the plugin uses). It is not Unity:
// a small, plain host with live objects, prefabs, a frame loop, transforms, sphere raycasts and
// pixel textures, only as far as the plugin calls them. Host.RunFrames is the engine's own control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;
        /// <summary>Runs OnDisable and OnDestroy at once; the object is false from then on.</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        /// <summary>
        /// Unity's Destroy waits until after the current frame's update loop before removing the
        /// object. In this stub, Destroy and DestroyImmediate both act at once, so the object is
        /// already false on the next line.
        /// </summary>
        public static void DestroyImmediate(Object obj) { if (obj) obj.Kill(); }
        internal virtual void Kill() => destroyed = true;
        internal Object Copy() => (Object)MemberwiseClone();
        /// <summary>A live copy: references inside the copied object point at the copy; Awake then runs.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = GameObject.Clone(root, true);
            map[root].name = root.name + "(Clone)";
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool isLive;
        public Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool isLive)
        {
            this.name = name; this.isLive = isLive;
            transform = new Transform(); transform.gameObject = this; components.Add(transform);
            if (isLive) live.Add(this);
        }
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unity's SetActive sends OnEnable or OnDisable to the behaviours, and Awake on first
        /// activation. Here it only sets the flag. activeInHierarchy and the frame loop see the
        /// change, but no message is sent.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (var need in type.GetCustomAttributes<RequireComponent>(true))
                if (!GetComponent(need.m_Type)) AddComponent(need.m_Type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this; components.Add(c);
            // Unity delays Awake for a component added to an inactive GameObject until the object
            // becomes active. Here Awake runs as soon as the owner is live, whatever its active
            // state.
            if (isLive && c is MonoBehaviour b) b.Wake();
            return c;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));
        internal override void Kill()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill();
            foreach (var c in components.ToArray()) c.Kill();
            if (transform.parent) transform.parent.children.Remove(transform);
            live.Remove(this); destroyed = true;
        }

        /// <summary>
        /// Copies a whole hierarchy. Fields that point at objects of the hierarchy, directly or in
        /// arrays and lists, are pointed at the copies; collections are copied, assets are shared.
        /// </summary>
        internal static Dictionary<Object, Object> Clone(GameObject root, bool isLive)
        {
            var map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            // Unity's Instantiate copies only serialized fields and leaves the others at their
            // defaults. MemberwiseClone copies every field, private and non-serialized ones
            // included, so state set at runtime carries over into the copy.
            foreach (var go in root.Tree()) { map[go] = go.Copy(); foreach (var c in go.components) map[c] = c.Copy(); }
            foreach (var copy in map.Values.ToArray())
                for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(copy), map));
            var objects = root.Tree().Select(g => (GameObject)map[g]).ToList();
            ((GameObject)map[root]).transform.parentT = null;
            foreach (var go in objects) { go.isLive = isLive; if (isLive) live.Add(go); }
            if (isLive) foreach (var b in objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) b.Wake();
            return map;
        }
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Array array)
            {
                var a = (Array)array.Clone();
                if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                return a;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(value.GetType());
                foreach (var e in list) l.Add(Remap(e, map));
                return l;
            }
            if (value is IDictionary dictionary)
            {
                var d = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dictionary) d[e.Key] = e.Value;
                return d;
            }
            return value;
        }
        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal override void Kill() { gameObject.components.Remove(this); destroyed = true; }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour b && b.awake && gameObject.activeInHierarchy) b.Send(value ? "OnEnable" : "OnDisable"); }
        }
    }

    /// <summary>Messages (Awake, FixedUpdate, Update, LateUpdate, OnEnable, OnDisable, OnDestroy) are found by name, as Unity does.</summary>
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awake;
        internal void Wake() { if (awake) return; awake = true; Send("Awake"); if (enabled && gameObject.activeInHierarchy) Send("OnEnable"); }
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        internal override void Kill()
        {
            if (awake && enabled && gameObject.activeInHierarchy) Send("OnDisable");
            if (awake) Send("OnDestroy");
            base.Kill();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type; public RequireComponent(Type type) { m_Type = type; } }

    /// <summary>The engine's own control: runs frames over every live, active object.</summary>
    public static class Host
    {
        public const float FrameTime = 0.02f;
        public static void RunFrames(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Time.time += FrameTime; Time.fixedTime += FrameTime; Time.unscaledTime += FrameTime;
                foreach (var message in new[] { "FixedUpdate", "Update", "LateUpdate" })
                    foreach (var go in GameObject.live.ToArray())
                        foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                            if (b && b.awake && b.enabled && go.activeInHierarchy) b.Send(message);
            }
        }
    }

    public static class Time
    {
        public static float time, fixedTime, unscaledTime;
        /// <summary>
        /// Unity's deltaTime follows the real frame rate. Here it is always Host.FrameTime, and so
        /// is fixedDeltaTime, so FixedUpdate runs exactly once per frame.
        /// </summary>
        public static float deltaTime => Host.FrameTime;
        public static float fixedDeltaTime => Host.FrameTime;
    }

    public sealed class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var p = position; var r = rotation;
            if (parentT) parentT.children.Remove(this);
            parentT = newParent;
            if (newParent) newParent.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }
        public Vector3 position
        {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }
        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public bool IsChildOf(Transform other) { for (var t = this; t; t = t.parent) if (t == other) return true; return false; }
        internal override void Kill() => destroyed = true;
    }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 Nv => new N.Vector3(x, y, z);
        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => Nv.LengthSquared();
        public float magnitude => Nv.Length();
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.Nv, b.Nv);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Angle(Vector3 a, Vector3 b) => MathF.Acos(Mathf.Clamp(Dot(a.normalized, b.normalized), -1f, 1f)) * Mathf.Rad2Deg;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.Nv + b.Nv);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.Nv - b.Nv);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.Nv);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.Nv * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.Nv / d);
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        internal Quaternion(N.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
        N.Quaternion Nq => new N.Quaternion(x, y, z, w);
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
        /// <summary>Rotates about z, then x, then y, in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        /// <summary>The rotation that turns forward toward the direction, keeping the world's up.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            return Euler(-MathF.Asin(Mathf.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0f);
        }
        public static Quaternion Inverse(Quaternion q) => new Quaternion(N.Quaternion.Inverse(q.Nq));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Nq * b.Nq);
        public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(N.Vector3.Transform(v.Nv, q.Nq));
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color grey => new Color(.5f, .5f, .5f);
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float v, float min, float max) => Math.Min(max, Math.Max(min, v));
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        /// <summary>Gradient noise on the integer lattice, in 0..1.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // The lattice hash below is this stub's own. The same inputs give a different noise
            // pattern from Unity's PerlinNoise, so any output that is compared against values
            // taken from Unity will not match.
            int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
            float xf = x - xi, yf = y - yi, u = Fade(xf), v = Fade(yf);
            float Grad(int ix, int iy, float dx, float dy)
            {
                uint h = (uint)(ix * 374761393 + iy * 668265263); h = (h ^ (h >> 13)) * 1274126177; h ^= h >> 16;
                float angle = h / (float)uint.MaxValue * 2f * PI;
                return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
            }
            float a = Lerp(Grad(xi, yi, xf, yf), Grad(xi + 1, yi, xf - 1, yf), u);
            float b = Lerp(Grad(xi, yi + 1, xf, yf - 1), Grad(xi + 1, yi + 1, xf - 1, yf - 1), u);
            return Clamp01(Lerp(a, b, v) * .7071f + .5f);
        }
        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();
        /// <summary>
        /// Unity's float Range can return max. NextDouble is below 1, so this stub never returns
        /// max exactly.
        /// </summary>
        public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
    }

    public struct LayerMask { public int value; public static implicit operator int(LayerMask mask) => mask.value; }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit { public Vector3 point, normal; public float distance; public Collider collider; }

    public static class Physics
    {
        /// <summary>Every hit along the ray on the mask's layers, in the order the objects were made.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in GameObject.live.ToArray())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (var c in go.GetComponents<Collider>())
                        if (c.enabled && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) && c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            return hits.ToArray();
        }
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public abstract bool Raycast(Ray ray, out RaycastHit hit, float maxDistance);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = .5f;
        /// <summary>A ray that starts inside the sphere does not hit it.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            var c = transform.position + transform.rotation * center;
            var toCentre = c - ray.origin;
            float along = Vector3.Dot(toCentre, ray.direction), square = radius * radius - (toCentre.sqrMagnitude - along * along);
            if (toCentre.sqrMagnitude <= radius * radius || square < 0f) return false;
            float distance = along - MathF.Sqrt(square);
            if (distance < 0f || distance > maxDistance) return false;
            hit.point = ray.GetPoint(distance); hit.distance = distance; hit.collider = this; hit.normal = (hit.point - c).normalized;
            return true;
        }
    }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public sealed class Rigidbody : Component { public bool useGravity = true; public CollisionDetectionMode collisionDetectionMode; }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, aspect = 16f / 9f;
        /// <summary>From the camera through a point of the screen, (0,0) lower left to (1,1) upper right.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = MathF.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
            return new Ray(transform.position, transform.rotation * new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, 1f));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    /// <summary>Pixels are kept row by row from the bottom row up.</summary>
    public sealed class Texture2D : Texture
    {
        internal Color[] pixels;
        public bool isReadable { get; private set; } = true;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);
        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        public Color[] GetPixels() { Readable(); return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { Readable(); if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be width * height."); colors.CopyTo(pixels, 0); }
        /// <summary>
        /// Unity clamps or repeats a coordinate outside the texture, depending on wrapMode. Here
        /// the index is used directly. For example, with width 4, SetPixel(5, 0) writes pixel (1,
        /// 1), and a coordinate past the last row throws.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { Readable(); pixels[y * width + x] = color; }
        public void Apply() => Apply(true, false);
        /// <summary>
        /// Unity's Apply uploads the pixels to the GPU. Here it only checks readability and can
        /// clear it; the pixels stay as they are.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { Readable(); if (makeNoLongerReadable) isReadable = false; }
        void Readable() { if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable."); }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPG data into the texture, resizing it to the image.</summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            texture.Resize(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    texture.pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect, pivot and pixelsPerUnit are ignored. Unity keeps them on the sprite; here only
        /// the texture is kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Material() { }
        public Material(Material source)
        {
            name = source.name; mainTexture = source.mainTexture;
            properties = new Dictionary<string, object>(source.properties); keywords = new HashSet<string>(source.keywords);
        }
        public Texture mainTexture;
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetColor(string property, Color value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }

    public sealed class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        /// <summary>Eases between the two keys around <paramref name="time"/>; outside them it holds the end value.</summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time < keys[i].time) { float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time); return Mathf.Lerp(keys[i - 1].value, keys[i].value, t * t * (3f - 2f * t)); }
            return keys[keys.Length - 1].value;
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color color, float time) { this.color = color; this.time = time; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    /// <summary>Keeps per layer the state and normalized time played, and its float parameters.</summary>
    public sealed class Animator : Behaviour
    {
        public List<string> layers = new List<string>();
        readonly Dictionary<int, (string state, float normalizedTime)> played = new Dictionary<int, (string, float)>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public void Play(string stateName, int layer, float normalizedTime) => played[layer] = (stateName, normalizedTime);
        public (string state, float normalizedTime) GetPlayed(int layer) => played.TryGetValue(layer, out var p) ? p : default;
        public void SetFloat(string parameter, float value) => floats[parameter] = value;
        public float GetFloat(string parameter) => floats.TryGetValue(parameter, out var v) ? v : 0f;
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        static readonly Material defaultMaterial = new Material { name = "Sprites-Default" };
        public SpriteRenderer() { sharedMaterial = defaultMaterial; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public int numCapVertices;
        public AnimationCurve widthCurve;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] values) { for (int i = 0; i < Math.Min(values.Length, positions.Length); i++) positions[i] = values[i]; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float lengthScale = 2f, velocityScale;
    }

    /// <summary>Keeps its settings and counts the particles emitted; it simulates nothing.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public readonly MainModule main = new MainModule();
        public readonly ShapeModule shape = new ShapeModule();
        public readonly ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public readonly SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();
        public readonly NoiseModule noise = new NoiseModule();
        public readonly EmissionModule emission = new EmissionModule();
        public bool isPlaying { get; private set; }
        public int emittedCount { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored. Unity's StopEmittingAndClear also removes live particles,
        /// but here only isPlaying changes, and emittedCount stays as it was.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        public void Emit(int count) => emittedCount += count;

        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this(constant, constant) { }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color; public Gradient gradient;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }
        public sealed class MainModule
        {
            public bool loop = true, playOnAwake = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, gravityModifier, startSize = 1f, startSpeed = 5f;
            public MinMaxGradient startColor = Color.white;
        }
        public sealed class ShapeModule { public bool enabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float angle = 25f, radius = 1f; }
        public sealed class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color; }
        public sealed class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size; }
        public sealed class NoiseModule { public bool enabled; public float frequency = .5f; public MinMaxCurve scrollSpeed, strength = 1f; }
        public sealed class EmissionModule { public MinMaxCurve rateOverTime = 10f; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public sealed class Image : Graphic { public Sprite sprite; }
    public sealed class Text : Graphic { public string text = ""; }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>Hands out one asset per address, made blank on first request: the game's art is not here.</summary>
    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            var address = (string)key;
            if (!assets.TryGetValue(address, out var asset))
            {
                var name = Path.GetFileNameWithoutExtension(address);
                asset = assets[address] = typeof(T) == typeof(GameObject) ? new GameObject(name, false) : (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = name;
            }
            return new AsyncOperationHandle<T>((T)asset);
        }
    }
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The host is server and local client at once.</summary>
    public static class NetworkServer
    {
        /// <summary>
        /// In Unity, active is true only once a server has been started. Here it starts as true, so
        /// server-only code paths always run.
        /// </summary>
        public static bool active = true;
        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            NetworkIdentity.spawned.TryGetValue(netId, out var identity) && identity ? identity.gameObject : null;
    }

    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public uint Value { get; }
        public NetworkInstanceId(uint value) { Value = value; }
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && Equals(o);
        public override int GetHashCode() => (int)Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
    }

    /// <summary>Each live object gets its own id on Awake; a prefab keeps id 0.</summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static uint lastId;
        public NetworkInstanceId netId { get; private set; }
        void Awake() { netId = new NetworkInstanceId(++lastId); spawned[netId] = this; }
        void OnDestroy() => spawned.Remove(netId);
    }

    public sealed class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(NetworkInstanceId value) => writer.Write(value.Value);
        public void Write(float value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public sealed class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public float ReadSingle() => reader.ReadSingle();
        public bool ReadBoolean() => reader.ReadBoolean();
    }
}
