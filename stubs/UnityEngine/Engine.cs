// Stand-in for the Unity engine, written for this game's scripts: its objects, components and
// frame loop (Start, Update, coroutines, scene loading, OnApplicationQuit), driven by the start.
// Not Unity's code; only the members that the scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static readonly List<string> Lines = new List<string>();
		public static Action SceneEnding;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Action> later = new List<Action>();
		internal static string nextScene;
		static string missingScene;
		internal static int frame;

		public static void Log(string line)
		{
			Lines.Add(line);
			Console.WriteLine(line);
		}

		// An exception in a script's callback is logged and the loop goes on.
		public static void Safe(Action call)
		{
			try
			{
				call();
			}
			catch (Exception e)
			{
				e = e is TargetInvocationException ? e.InnerException : e;
				Log("exception: " + e.GetType().Name + ": " + e.Message);
			}
		}

		internal static object Send(object target, string method)
		{
			MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			object result = null;
			if (info != null)
			{
				Safe(() => result = info.Invoke(target, null));
			}
			return result;
		}

		internal static List<T> All<T>()
		{
			return objects.ToList().SelectMany(o => o.components.OfType<T>()).ToList();
		}

		public static void Tap()
		{
			Input.tapped = true;
		}

		public static void Frame(float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;

			List<Action> calls = later.ToList();
			later.Clear();
			calls.ForEach(Safe);

			foreach (MonoBehaviour behaviour in All<MonoBehaviour>().Where(b => !b.started))
			{
				behaviour.started = true;
				if (Send(behaviour, "Start") is IEnumerator routine)
				{
					behaviour.StartCoroutine(routine);
				}
			}
			foreach (MonoBehaviour behaviour in All<MonoBehaviour>())
			{
				Send(behaviour, "Update");
			}
			foreach (Coroutine coroutine in coroutines.ToList().Where(c => c.Ready))
			{
				coroutine.Step();
			}
			coroutines.RemoveAll(c => c.done);
			All<Animator>().ForEach(a => a.Tick(deltaTime));

			Input.tapped = false;
			if (nextScene != null)
			{
				Load();
			}
		}

		static void Load()
		{
			string scene = nextScene;
			nextScene = null;
			if (!Scenes.ContainsKey(scene))
			{
				if (scene != missingScene)
				{
					Log("scene " + scene + " is not in this build");
				}
				missingScene = scene;
				return;
			}
			missingScene = null;
			SceneEnding?.Invoke();
			objects.RemoveAll(o => !o.persistent);
			coroutines.RemoveAll(c => !c.owner.gameObject.persistent);
			Log("scene: " + scene);
			Scenes[scene]();
		}

		public static void Quit()
		{
			All<MonoBehaviour>().ForEach(b => Send(b, "OnApplicationQuit"));
			PlayerPrefs.Save();
		}

		// Everything goes, the objects kept across loads too: a new run of the game.
		public static void Clear()
		{
			objects.Clear();
			coroutines.Clear();
			later.Clear();
			Lines.Clear();
			nextScene = null;
		}
	}

	public class Object
	{
		/// <summary>
		/// Only a null test here; in Unity a destroyed object also converts to false.
		/// </summary>
		public static implicit operator bool(Object target)
		{
			return target != null;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			((target as Component)?.gameObject ?? (GameObject)target).persistent = true;
		}
	}

	public class GameObject : Object
	{
		public string name;
		public int layer;
		public Transform transform;
		internal bool persistent;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (!components.Any(required.type.IsInstanceOfType))
				{
					AddComponent(required.type);
				}
			}
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public static GameObject Find(string name)
		{
			// Takes the first object with the name; Unity's Find also skips inactive objects and
			// accepts a path.
			return Engine.objects.FirstOrDefault(o => o.name == name);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			coroutine.Step();
			if (!coroutine.done)
			{
				Engine.coroutines.Add(coroutine);
			}
			return coroutine;
		}
	}

	// Runs to its next yield: null waits a frame, WaitForSeconds a time, a Coroutine its end.
	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		float until;
		Coroutine inner;
		int frame;

		internal bool Ready
		{
			get { return frame != Engine.frame && Time.time >= until && (inner == null || inner.done); }
		}

		internal void Step()
		{
			frame = Engine.frame;
			done = true;
			Engine.Safe(() =>
			{
				while (routine.MoveNext())
				{
					until = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
					inner = routine.Current as Coroutine;
					if (inner == null || !inner.done)
					{
						done = false;
						return;
					}
				}
			});
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Input
	{
		internal static bool tapped;

		/// <summary>
		/// Only button 0, and only during the frame after a tap command, as Frame clears the flag
		/// at its end; Unity reads the real mouse.
		/// </summary>
		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && tapped;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.Log(message.ToString());
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			// The machine's name here, not the per-device identifier Unity returns.
			get { return Environment.MachineName; }
		}
	}

	public static class Application
	{
		public static void OpenURL(string url)
		{
			Engine.Log("url: " + url);
		}
	}

	// Kept in a file in the working directory, so that progress survives a restart.
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FileName) ? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return int.TryParse(GetString(key), out int value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out string value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllLines(FileName, Values.Select(p => p.Key + "\t" + p.Value));
		}
	}

	public static class Random
	{
		public struct State
		{
			internal uint bits;
		}

		public static State state = new State { bits = (uint)Environment.TickCount | 1 };

		public static void InitState(int seed)
		{
			// Seeds the 32-bit xorshift in Range, so a seed gives a different sequence than
			// Unity's generator does.
			state.bits = (uint)seed * 2654435761u | 1;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			state.bits ^= state.bits << 13;
			state.bits ^= state.bits >> 17;
			state.bits ^= state.bits << 5;
			return minInclusive + (int)(state.bits % (uint)(maxExclusive - minInclusive));
		}
	}

	public static class Mathf
	{
		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up { get { return new Vector3(0, 1); } }
		public static Vector3 down { get { return new Vector3(0, -1); } }
		public static Vector3 left { get { return new Vector3(-1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		// Equal when closer than the engine's tolerance.
		public static bool operator ==(Vector3 a, Vector3 b) { return Magnitude(a - b) < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector3 v && this == v; }
		/// <summary>
		/// Always 0, unlike Unity's hash of the components, so vectors equal within the tolerance
		/// also hash alike.
		/// </summary>
		public override int GetHashCode() { return 0; }

		static float Magnitude(Vector3 v)
		{
			return (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			float distance = Magnitude(target - current);
			return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
		}
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; }

		public TextAsset(string text)
		{
			this.text = text;
		}
	}
}
