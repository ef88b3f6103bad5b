// Stand-in for the Unity engine: objects, components, the frame loop, scenes, plain 2D physics, maths, input and prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
	public class Object
	{
		internal static List<GameObject> live = new();
		public string name;

		public static void Destroy(Object o)
		{
			// Acts at once and only on GameObjects, together with their listed children. Unity
			// defers destruction to the end of the frame, also destroys components and calls
			// OnDestroy.
			if (o is GameObject g && live.Remove(g)) foreach (var c in g.transform.children) Destroy(c.gameObject);
		}

		public static void DontDestroyOnLoad(Object o) => ((GameObject)o).keep = true;

		public static T[] FindObjectsOfType<T>() => live.SelectMany(g => g.comps).OfType<T>().ToArray();
	}

	public class GameObject : Object
	{
		internal List<Component> comps = new();
		internal bool keep;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject(string n) { name = n; live.Add(this); transform = AddComponent<Transform>(); }

		public static GameObject Find(string n) => live.Find(g => g.name == n);

		public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			comps.Add(c);
			c.Call("Awake");
			return c;
		}

		public void SendMessage(string m, object a) { foreach (var c in comps.ToList()) c.Call(m, a); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal void Call(string m, params object[] a)
		{
			var mi = GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try { mi?.Invoke(this, mi.GetParameters().Length > 0 ? a : null); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator e)
		{
			var r = new Routine { b = this, e = e };
			if (r.Step()) Application.routines.Add(r);
		}
	}

	class Routine
	{
		internal MonoBehaviour b;
		internal IEnumerator e;
		internal float at;

		internal bool Step()
		{
			if (!e.MoveNext()) return false;
			at = e.Current is WaitForSeconds w ? Time.time + w.s : 0;
			return true;
		}
	}

	public class WaitForSeconds { internal float s; public WaitForSeconds(float s) { this.s = s; } }
	/// <summary>
	/// A routine yielding this resumes on the next frame, since no fixed step runs.
	/// </summary>
	public class WaitForFixedUpdate { }
	public class SerializeField : Attribute { }

	public class Transform : Component
	{
		public Vector3 position, localScale = new(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;
		/// <summary>
		/// Children are only listed here. Unlike Unity, a child's position is not relative to its
		/// parent and does not move with it.
		/// </summary>
		internal List<Transform> children = new();

		public Transform GetChild(int i) => children[i];

		public void Translate(Vector3 v) => position = position + rotation * v;
	}

	public class RectTransform : Transform { }

	public enum ForceMode2D { Force }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity, drag;
		Vector2 force;
		float torque;

		public void AddForce(Vector2 f, ForceMode2D m = ForceMode2D.Force) => force = force + f;

		public void AddTorque(float t, ForceMode2D m) => torque += t;

		/// <summary>
		/// Unlike Unity's Rigidbody2D, there is no gravity and no collision response. The body
		/// moves only by its force, torque and drag, once per frame, not on a fixed physics step.
		/// </summary>
		internal void Step()
		{
			float dt = Time.deltaTime;
			velocity = (velocity + force * dt) * (1 / (1 + dt * drag));
			angularVelocity += torque * dt * 57.3f;
			transform.position = transform.position + (Vector3)(velocity * dt);
			transform.rotation = new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitZ, angularVelocity * dt / 57.3f) * transform.rotation.q);
			force = default;
			torque = 0;
		}
	}

	public class Collision2D { public GameObject gameObject; }

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 up => new(0, 1);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
		public static Vector2 operator *(float f, Vector2 a) => a * f;
		public static bool operator ==(Vector2 a, Vector2 b) { var d = a - b; return d.x * d.x + d.y * d.y < 1e-10f; }
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
		internal N.Vector3 n => new(x, y, z);
		public static Vector3 forward => new(0, 0, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.n + b.n);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.n - b.n);
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		internal Quaternion(N.Quaternion q) : this(q.X, q.Y, q.Z, q.W) { }
		internal N.Quaternion q => new(x, y, z, w);
		public static Quaternion identity => new(0, 0, 0, 1);
		public static Vector3 operator *(Quaternion q, Vector3 v) => new(N.Vector3.Transform(v.n, q.q));
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new(N.Quaternion.Lerp(a.q, b.q, Math.Clamp(t, 0, 1)));

		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			var f = N.Vector3.Normalize(forward.n);
			var r = N.Vector3.Normalize(N.Vector3.Cross(up.n, f));
			var u = N.Vector3.Cross(f, r);
			return new(N.Quaternion.CreateFromRotationMatrix(new(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
		}
	}

	public struct Color
	{
		public float r, g, b;
		public static Color black => new();
		public static Color red => new() { r = 1 };
	}

	public static class Mathf
	{
		public static float Abs(float f) => Math.Abs(f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	}

	public static class Random
	{
		static System.Random r = new();
		public static int Range(int min, int max) => r.Next(min, max);
	}

	public static class Input
	{
		internal static Dictionary<string, float> axes = new();
		internal static HashSet<string> down = new();
		/// <summary>
		/// Returns exactly the value that was set, without the smoothing Unity applies to keyboard
		/// axes.
		/// </summary>
		public static float GetAxis(string n) => axes.GetValueOrDefault(n);
		public static bool GetButtonDown(string n) => down.Contains(n);
	}

	public static class Time
	{
		public static float deltaTime = 0.02f;
		internal static float time;
	}

	public static class Debug
	{
		public static void Log(object o) => Console.WriteLine(o);
	}

	public static class PlayerPrefs
	{
		const string file = "PlayerPrefs.txt";
		static Dictionary<string, string> d = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new();
		public static bool HasKey(string k) => d.ContainsKey(k);
		/// <summary>
		/// A missing key throws here, where Unity returns an empty string.
		/// </summary>
		public static string GetString(string k) => d[k];
		public static void SetString(string k, string v) { d[k] = v; File.WriteAllLines(file, d.Select(p => p.Key + "\t" + p.Value)); }
	}

	public static class Application
	{
		internal static Dictionary<string, Action> scenes = new();
		internal static List<Routine> routines = new();

		public static void Quit() => Environment.Exit(0);

		public static void LoadLevel(string n)
		{
			foreach (var g in Object.live.ToList()) if (!g.keep) Object.Destroy(g);
			scenes[n]();
		}

		internal static void Frame()
		{
			var rs = routines.ToList();
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (!Object.live.Contains(b.gameObject)) continue;
				if (!b.started) { b.started = true; b.Call("Start"); }
				b.Call("Update");
			}
			foreach (var r in rs) if (!Object.live.Contains(r.b.gameObject) || Time.time >= r.at && !r.Step()) routines.Remove(r);
			foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>()) rb.Step();
			Time.time += Time.deltaTime;
			Input.down.Clear();
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component { public string text = ""; public Color color; }
	public class InputField : Component { public string text = ""; }
}

namespace UnityEngine.Networking
{
	public class NetworkBehaviour : MonoBehaviour { public bool isLocalPlayer; }
	public class CommandAttribute : Attribute { }
}
