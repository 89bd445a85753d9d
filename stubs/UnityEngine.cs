// Stand-in for Unity: only what HexTweaks.cs calls. Not the engine; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    private bool destroyed;
    public virtual string name { get; set; }
    internal virtual bool Alive => !destroyed;

    private static bool Exists(Object obj) => !ReferenceEquals(obj, null) && obj.Alive;
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Exists(a) && !Exists(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object obj) => Exists(obj);
    public override bool Equals(object obj) => obj is Object other && this == other;
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// In this stub destruction happens at once, unlike Unity, which destroys the object after the
    /// current Update loop.
    /// </summary>
    public static void Destroy(Object obj)
    {
        obj.destroyed = true;
        if (obj is Component component) component.gameObject.components.Remove(component);
    }

    // Copies a GameObject and its components into the scene.
    public static GameObject Instantiate(GameObject original)
    {
        var copy = new GameObject(original.name + "(Clone)");
        copy.components.Clear();
        foreach (var component in original.components)
        {
            // MemberwiseClone gives shallow copies and no Awake runs, unlike Unity, which copies
            // children, remaps references inside the copied hierarchy and calls Awake on the copy.
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        GameObject.Scene.Add(copy);
        return copy;
    }
}

public class GameObject : Object
{
    // What was copied into the world.
    public static List<GameObject> Scene = new List<GameObject>();
    internal List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => GetComponent<Transform>();
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    internal override bool Alive => base.Alive && gameObject.Alive;
    public Transform transform => gameObject.transform;
    public Renderer renderer => GetComponent<Renderer>();
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class Renderer : Component
{
    public bool enabled = true;
}

public class MeshRenderer : Renderer { }

public class Transform : Component
{
    public Vector3 position, localPosition;
    public Quaternion rotation;
    public Transform parent;
    /// <summary>
    /// In this stub it ignores scale and parent, unlike Unity, which applies the whole parent
    /// chain.
    /// </summary>
    public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 up => new Vector2(0f, 1f);
    public float this[int index] => index == 0 ? x : y;

    internal static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    public static float Distance(Vector2 a, Vector2 b) => (float)System.Math.Sqrt(Dot(a - b, a - b));
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector2 Reflect(Vector2 direction, Vector2 normal) => direction - normal * (2f * Dot(direction, normal));

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
}

// Only the rotation about z, in degrees.
public struct Quaternion
{
    private float angle;
    public static Quaternion Euler(float x, float y, float z) => new Quaternion { angle = z };
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        double radians = q.angle * System.Math.PI / 180.0, cos = System.Math.Cos(radians), sin = System.Math.Sin(radians);
        return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
    }
}

public static class Mathf
{
    public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
    public static float Min(float a, float b) => a < b ? a : b;
}

public static class Random
{
    private static readonly System.Random random = new System.Random();
    public static int Range(int min, int max) => random.Next(min, max);
    public static float value => (float)random.NextDouble();
}

public static class Time
{
    public static float timeSinceLevelLoad, deltaTime;
}

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);
}

public static class Resources
{
    // A blank placeholder effect.
    public static Object Load(string path)
    {
        var effect = new GameObject(path);
        effect.AddComponent<MeshRenderer>();
        effect.AddComponent<tk2dTiledSprite>();
        return effect;
    }
}
