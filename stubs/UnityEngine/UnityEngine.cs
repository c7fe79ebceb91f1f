// A plain stand-in for the Unity engine, not the engine: only the members that the game's scripts
// call, each doing the plain work that they rely on, so that the scripts build and run as console
// programs and tests. Engine.Frame runs one frame; SendMessage delivers what physics would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine;

public class HideInInspector : Attribute
{
}

public struct Vector3
{
    public float x, y, z;
    public static readonly Vector3 right = new Vector3(1, 0, 0);

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    private Vector3(Numerics.Vector3 v) : this(v.X, v.Y, v.Z)
    {
    }

    internal Numerics.Vector3 N => new Numerics.Vector3(x, y, z);
    public float magnitude => N.Length();
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.N + b.N);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.N - b.N);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.N * d);
    public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(Numerics.Vector3.Transform(v.N, q.N));
}

public struct Quaternion
{
    public float x, y, z, w;
    public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    private Quaternion(Numerics.Quaternion q) : this(q.X, q.Y, q.Z, q.W)
    {
    }

    internal Numerics.Quaternion N => new Numerics.Quaternion(x, y, z, w);

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion(Numerics.Quaternion.Lerp(a.N, b.N, Mathf.Clamp(t, 0, 1)));

    // The engine's z axis is forward, so the look matrix is built facing away from -forward.
    public static Quaternion LookRotation(Vector3 forward) => new Quaternion(Numerics.Quaternion.CreateFromRotationMatrix(Numerics.Matrix4x4.CreateWorld(Numerics.Vector3.Zero, -forward.N, Numerics.Vector3.UnitY)));

    public static Quaternion Euler(float x, float y, float z) => new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.N * b.N);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
}

public static class Random
{
    public static float Range(float min, float max) => min + (max - min) * System.Random.Shared.NextSingle();
}

public static class Time
{
    public static float timeScale = 1;
    public static float deltaTime => Engine.frameLength * timeScale;
}

public static class PlayerPrefs
{
    private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

    public static int GetInt(string key) => ints.GetValueOrDefault(key);
    public static void SetInt(string key, int value) => ints[key] = value;
}

public class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public class Object
{
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

    public static T FindObjectOfType<T>() where T : Component => Engine.Live().OfType<T>().FirstOrDefault(c => c);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
        copy.components.Clear();
        foreach (Component c in original.components)
        {
            Component k = (Component)c.MemberwiseClone();
            k.gameObject = copy;
            k.awake = k.started = false;
            copy.components.Add(k);
        }
        copy.transform = copy.GetComponent<Transform>();
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }

    /// <summary>
    /// Destruction takes effect at once in this stub, so the object tests false right after this
    /// call, unlike Unity, which destroys it only after the current update loop.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true;
        if (o is GameObject g)
        {
            Engine.objects.Remove(g);
            g.components.ForEach(c => c.destroyed = true);
        }
        else if (o is Component c)
        {
            c.gameObject.components.Remove(c);
        }
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public Transform transform;
    internal readonly List<Component> components = new List<Component>();
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) => activeSelf = value;
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.activeSelf && o.name == name);

    public void SendMessage(string methodName, object value)
    {
        foreach (Component c in components.ToArray())
        {
            Engine.Call(c, methodName, value);
        }
    }
}

public class Component : Object
{
    internal bool awake, started;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(string methodName) => Engine.Run(this, (IEnumerator)Engine.Call(this, methodName));
}

// No hierarchy: each transform keeps its own pose, so its local position is its position.
public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localPosition { get => position; set => position = value; }
    public Vector3 forward => rotation * new Vector3(0, 0, 1);
    public Vector3 right => rotation * new Vector3(1, 0, 0);
    public Vector3 up => rotation * new Vector3(0, 1, 0);

    public void Translate(Vector3 translation) => position += rotation * translation;
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public float mass = 1;
    public Vector3 centerOfMass;

    /// <summary>
    /// The whole force divided by mass is added to the velocity at once, like an impulse, unlike
    /// Unity's default force mode, which scales it by the physics step.
    /// </summary>
    public void AddForce(Vector3 force) => velocity += force * (1 / mass);
}

public class Collider : Component
{
}

public class WheelCollider : Collider
{
    public float steerAngle;
    /// <summary>
    /// In this stub motorTorque is only stored and drives nothing, unlike Unity, where it turns the
    /// wheel and pushes the car.
    /// </summary>
    public float motorTorque;

    public void GetWorldPose(out Vector3 pos, out Quaternion quat)
    {
        pos = transform.position;
        quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
    }
}

public struct ContactPoint
{
    public Vector3 point;
    public Vector3 normal;
}

public class Collision
{
    public Collider collider;
    public Vector3 relativeVelocity;
    public ContactPoint[] contacts = new ContactPoint[0];
    public GameObject gameObject => collider.gameObject;
}

public class ParticleSystem : Component
{
    private bool emissionEnabled = true;

    public EmissionModule emission => new EmissionModule { system = this };

    public struct EmissionModule
    {
        internal ParticleSystem system;
        public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
    }
}

public class Camera : Behaviour
{
    public float fieldOfView = 60;
    public static Camera main => Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == "MainCamera")?.GetComponent<Camera>();
}

public class AudioSource : Behaviour
{
    public float volume = 1;
    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

// The stand-in's own frame loop, in the engine's order; private messages are found by name.
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    private static readonly List<(MonoBehaviour owner, IEnumerator steps, int frame, float wait)> routines = new();
    internal static float frameLength;
    private static int frameCount;

    internal static Component[] Live() => objects.Where(o => o.activeSelf).SelectMany(o => o.components).ToArray();

    internal static object Call(Component c, string name, params object[] args)
    {
        MethodInfo method = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType()).ToArray());
        return method?.Invoke(c, args);
    }

    // A coroutine runs to its first yield at once; the frame loop resumes it later.
    internal static void Run(MonoBehaviour owner, IEnumerator steps)
    {
        if (steps.MoveNext())
        {
            routines.Add((owner, steps, frameCount, (steps.Current as WaitForSeconds)?.seconds ?? 0));
        }
    }

    internal static void Clear()
    {
        objects.Clear();
        routines.Clear();
    }

    public static void Frame(float seconds)
    {
        frameLength = seconds;
        frameCount++;
        // Awake waits for the next frame here, unlike Unity, which calls it as soon as the
        // component is added to an active object.
        foreach (Component c in Live().Where(c => c && !c.awake))
        {
            c.awake = true;
            Call(c, "Awake");
        }
        foreach (Behaviour b in Live().OfType<Behaviour>().Where(b => b && b.enabled && !b.started))
        {
            b.started = true;
            if (Call(b, "Start") is IEnumerator steps)
            {
                Run((MonoBehaviour)b, steps);
            }
        }
        Send("Update");
        for (int i = routines.Count - 1; i >= 0; i--)
        {
            var r = routines[i];
            if (!r.owner || !r.owner.gameObject.activeSelf)
            {
                // A coroutine ends with its object.
                routines.RemoveAt(i);
            }
            else if (r.frame != frameCount && (r.wait -= Time.deltaTime) <= 0)
            {
                routines.RemoveAt(i);
                Run(r.owner, r.steps);
            }
            else
            {
                routines[i] = r;
            }
        }
        Send("LateUpdate");
        // Bodies only coast on their velocity here, with no gravity or collisions, unlike Unity's
        // physics, which by default pulls each body down and runs in fixed steps.
        foreach (Rigidbody body in Live().OfType<Rigidbody>())
        {
            body.transform.position += body.velocity * Time.deltaTime;
        }
    }

    private static void Send(string message)
    {
        foreach (Behaviour b in Live().OfType<Behaviour>())
        {
            if (b && b.enabled && b.gameObject.activeSelf)
            {
                Call(b, message);
            }
        }
    }
}
