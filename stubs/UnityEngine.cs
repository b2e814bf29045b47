// A plain stand-in for the Unity engine, which cannot run here: only the members that src/ calls,
// and EngineLoop, Unity's part that keeps the scene and runs its frames. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion
{
    // Kept in double, so that a rotation set from whole degrees reads back as whole degrees.
    private readonly double x, y, z, w;

    private Quaternion(double x, double y, double z, double w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        double half = angle * Math.PI / 360, length = Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
        double s = Math.Sin(half) / length;
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Math.Cos(half));
    }

    // Turns about z, then x, then y.
    public static Quaternion Euler(Vector3 euler) =>
        AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);

    // The angles that Euler turns back into this rotation, each in 0..360.
    public Vector3 eulerAngles
    {
        get
        {
            // At x = 90 or 270 only y and z together matter, so z is read as 0 there.
            double m12 = 2 * (y * z - w * x);
            bool upright = Math.Abs(m12) < 0.9999999;
            double ay = upright ? Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) : Math.Atan2(2 * (w * y - x * z), 1 - 2 * (y * y + z * z));
            double az = upright ? Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) : 0;
            return new Vector3(Degrees(Math.Asin(Math.Clamp(-m12, -1, 1))), Degrees(ay), Degrees(az));
        }
    }

    private static float Degrees(double radians)
    {
        double d = radians * 180 / Math.PI % 360;
        return (float)(d < 0 ? d + 360 : d);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        // v + w t + u x t, where u is the vector part and t = 2 u x v
        double tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
        return new Vector3((float)(v.x + q.w * tx + q.y * tz - q.z * ty),
            (float)(v.y + q.w * ty + q.z * tx - q.x * tz),
            (float)(v.z + q.w * tz + q.x * ty - q.y * tx));
    }
}

public static class Mathf
{
    // Halves go to the even number.
    public static float Round(float f) => (float)Math.Round(f);
    public static float Abs(float f) => Math.Abs(f);
    // Zero counts as positive.
    public static float Sign(float f) => f >= 0 ? 1 : -1;
}

public static class Time
{
    internal static double now;
    public static float time => (float)now;
}

public enum KeyCode { F, K }

public static class Input
{
    internal static HashSet<KeyCode> down = new();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class Object
{
    public string name;

    // Copies the original's object with all its components as a new object in the scene.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
    {
        GameObject source = original.gameObject;
        GameObject copy = new GameObject(source.name + "(Clone)") { tag = source.tag, layer = source.layer };
        // Every object's Transform comes first, and the copy has its own.
        foreach (Component c in source.components.Skip(1))
        {
            Component clone = (Component)c.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return (T)copy.components[source.components.IndexOf(original)];
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        EngineLoop.objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Transform parent;
    public Vector3 localPosition;
    private Quaternion localRotation = Quaternion.identity;

    // Only objects without a parent have their position and rotation set here.
    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = value;
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = value;
    }

    public Vector3 forward => rotation * Vector3.forward;

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        Quaternion turn = Quaternion.AngleAxis(angle, axis);
        position = point + turn * (position - point);
        rotation = turn * rotation;
    }
}

public class MonoBehaviour : Component
{
    public void StartCoroutine(IEnumerator routine) => EngineLoop.Resume(routine);
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class AudioClip : Object
{
}

public class AudioSource : Component
{
    // No sound device here: says which clip plays.
    public void PlayOneShot(AudioClip clip) => Console.WriteLine("plays " + clip.name);
}

public class AnimationCurve
{
    private float timeStart, valueStart, timeEnd, valueEnd;

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

    // Straight between the two keys and flat beyond them.
    public float Evaluate(float time) =>
        valueStart + (valueEnd - valueStart) * Math.Clamp((time - timeStart) / (timeEnd - timeStart), 0, 1);
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

// A box on its object's position, lined up with the world's axes.
public class Collider : Component
{
    public bool isTrigger;
    public Vector3 size = new Vector3(1, 1, 1);

    internal bool Overlaps(Collider other)
    {
        Vector3 a = gameObject.transform.position, b = other.gameObject.transform.position;
        return Enumerable.Range(0, 3).All(i => Math.Abs(a[i] - b[i]) <= (size[i] + other.size[i]) / 2);
    }
}

public struct RaycastHit
{
    public Collider collider;
}

public static class Physics
{
    internal static readonly Vector3 defaultGravity = new Vector3(0, -9.81f, 0);
    public static Vector3 gravity = defaultGravity;

    // The nearest box on the mask's layers along a unit direction; a box that holds the start is not hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = new RaycastHit();
        double nearest = maxDistance;
        foreach (Collider c in EngineLoop.Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
        {
            Vector3 centre = c.gameObject.transform.position;
            double enter = double.MinValue, exit = double.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                double low = (centre[i] - c.size[i] / 2 - origin[i]) / direction[i];
                double high = (centre[i] + c.size[i] / 2 - origin[i]) / direction[i];
                enter = Math.Max(enter, Math.Min(low, high));
                exit = Math.Min(exit, Math.Max(low, high));
            }
            if (enter > 0 && enter <= exit && enter <= nearest)
            {
                nearest = enter;
                hitInfo.collider = c;
            }
        }
        return hitInfo.collider != null;
    }
}

// Not part of Unity's API: the scene and the frame loop that Unity itself runs.
public static class EngineLoop
{
    public static readonly List<GameObject> objects = new();
    private static readonly HashSet<MonoBehaviour> started = new();
    private static readonly HashSet<(Collider, Collider)> touching = new();
    private static readonly List<(IEnumerator routine, int frame, double until)> waiting = new();
    private static int frame;

    // A new, empty scene, at time 0 with Unity's default gravity.
    public static void Clear()
    {
        objects.Clear();
        started.Clear();
        touching.Clear();
        waiting.Clear();
        frame = 0;
        Time.now = 0;
        Physics.gravity = Physics.defaultGravity;
    }

    public static void RunFrame(float deltaTime, params KeyCode[] keys)
    {
        frame++;
        Time.now += deltaTime;
        Input.down = new(keys);
        List<Collider> colliders = Colliders();
        foreach (Collider trigger in colliders.Where(c => c.isTrigger))
        {
            foreach (Collider other in colliders)
            {
                bool enters = trigger.Overlaps(other);
                if (other != trigger && (enters ? touching.Add((trigger, other)) : touching.Remove((trigger, other))))
                {
                    foreach (MonoBehaviour b in trigger.gameObject.components.OfType<MonoBehaviour>())
                    {
                        Call(b, enters ? "OnTriggerEnter" : "OnTriggerExit", other);
                    }
                }
            }
        }
        List<MonoBehaviour> scripts = objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        foreach (MonoBehaviour b in scripts)
        {
            if (started.Add(b))
            {
                Call(b, "Start");
            }
        }
        foreach (MonoBehaviour b in scripts)
        {
            Call(b, "Update");
        }
        // Coroutines that yielded in an earlier frame go on; WaitForSeconds once its time has passed.
        foreach (var w in waiting.ToArray())
        {
            if (w.frame < frame && Time.now >= w.until)
            {
                waiting.Remove(w);
                Resume(w.routine);
            }
        }
    }

    // Runs a coroutine up to its next yield.
    internal static void Resume(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            waiting.Add((routine, frame, routine.Current is WaitForSeconds s ? Time.now + s.seconds : 0));
        }
    }

    internal static List<Collider> Colliders() => objects.SelectMany(g => g.components.OfType<Collider>()).ToList();

    // Start, Update and OnTrigger* are private in the scripts, so they are called by name.
    private static void Call(MonoBehaviour b, string method, params object[] args) =>
        b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
}
