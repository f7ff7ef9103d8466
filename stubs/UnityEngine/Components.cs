// Stand-in for the Unity engine's UI, 2D, animation, audio, events, scene and analytics types
// that the game's scripts call. Sounds, addresses, scene loads and analytics events only leave
// a line in the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only two anchors here; Unity's TextAnchor has nine.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter
	}

	public class Canvas : Component
	{
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public class Camera : Component
	{
	}

	public class AudioSource : Component
	{
		public void Play()
		{
			Engine.Log("sound: " + gameObject.name);
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public struct Bounds
	{
		public Vector3 size;
	}

	public class SpriteRenderer : Renderer
	{
		public bool flipX;
		/// <summary>
		/// A fixed 1 by 1 box in this stub, while Unity's bounds follow the sprite and the object's
		/// transform.
		/// </summary>
		public Bounds bounds = new Bounds { size = new Vector3(1, 1) };
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying;

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public struct LayerMask
	{
		static readonly List<string> names = new List<string>();

		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

		/// <summary>
		/// An unknown name is added and given the next index in this stub, where Unity returns -1
		/// for a layer that is not defined.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (!names.Contains(layerName))
			{
				names.Add(layerName);
			}
			return names.IndexOf(layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			return layerNames.Distinct().Sum(n => 1 << NameToLayer(n));
		}
	}

	public struct ContactFilter2D
	{
		public LayerMask layerMask;
		public bool useLayerMask;
	}

	public class Collider2D : Behaviour
	{
	}

	// A box of the given size around its object. It touches another when they overlap or share an edge.
	public class BoxCollider2D : Collider2D
	{
		public Vector3 size = new Vector3(1, 1);

		/// <summary>
		/// Overlap is tested on the boxes at each call, where Unity reports contacts from its last
		/// physics step.
		/// </summary>
		IEnumerable<Collider2D> Touching(int layerMask)
		{
			return Engine.All<BoxCollider2D>().Where(other => other != this && (layerMask >> other.gameObject.layer & 1) == 1 && Touches(other));
		}

		bool Touches(BoxCollider2D other)
		{
			Vector3 distance = other.transform.position - transform.position;
			float x = (size.x + other.size.x) / 2 - Math.Abs(distance.x);
			float y = (size.y + other.size.y) / 2 - Math.Abs(distance.y);
			return Math.Min(x, y) > -1e-4f && Math.Max(x, y) > 1e-4f;
		}

		public bool IsTouchingLayers(int layerMask)
		{
			return Touching(layerMask).Any();
		}

		public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
		{
			Collider2D[] found = Touching(contactFilter.useLayerMask ? contactFilter.layerMask : -1).Take(results.Length).ToArray();
			found.CopyTo(results, 0);
			return found.Length;
		}
	}

	public static class Physics2D
	{
		/// <summary>
		/// Empty in this stub, as colliders read positions directly; in Unity it applies pending
		/// transform changes to the physics scene.
		/// </summary>
		public static void SyncTransforms()
		{
		}
	}

	// A set trigger takes the animator into the state of that name, a set bool with a clip of its
	// name takes it there from Idle and back when cleared; as a state's clip ends, its events are
	// sent to the behaviours on the object and it goes on to the clip's next state.
	public class Animator : Behaviour
	{
		public class Clip
		{
			public float length;
			public string[] events;
			public string next = "Idle";

			public Clip(float length, params string[] events)
			{
				this.length = length;
				this.events = events;
			}
		}

		public readonly Dictionary<string, Clip> clips = new Dictionary<string, Clip>();

		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly HashSet<string> triggers = new HashSet<string>();
		internal string state = "Idle";
		string heldBy;
		float time;

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }

		public void Play(string stateName)
		{
			Go(stateName, null);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { name = state };
		}

		void Go(string stateName, string holdingBool)
		{
			state = stateName;
			heldBy = holdingBool;
			time = 0;
		}

		internal void Tick(float deltaTime)
		{
			time += deltaTime;
			string trigger = triggers.FirstOrDefault(clips.ContainsKey);
			string held = bools.Keys.FirstOrDefault(b => bools[b] && clips.ContainsKey(b));
			if (trigger != null)
			{
				triggers.Remove(trigger);
				Go(trigger, null);
			}
			else if (state == "Idle" && held != null)
			{
				Go(held, held);
			}
			else if (heldBy != null && !GetBool(heldBy))
			{
				Go("Idle", null);
			}
			else if (clips.TryGetValue(state, out Clip clip) && time >= clip.length)
			{
				foreach (string method in clip.events)
				{
					// Every event of a clip is sent at the clip's end, where Unity fires each
					// animation event at the time set for it in the clip.
					gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => Engine.Send(b, method));
				}
				Go(clip.next, heldBy);
			}
		}
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		public bool IsName(string name)
		{
			return this.name == name;
		}
	}
}

namespace UnityEngine.Tilemaps
{
	public class TilemapRenderer : Renderer
	{
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = String.Empty;
		public TextAnchor alignment;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		UnityAction calls;

		public void AddListener(UnityAction call) { calls += call; }
		public void Invoke() { calls?.Invoke(); }
	}

	public class UnityEvent<T0>
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) { calls += call; }
		public void Invoke(T0 arg0) { calls?.Invoke(arg0); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// The scene changes at the end of the frame.
		public static void LoadScene(string sceneName)
		{
			Engine.nextScene = sceneName;
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AcquisitionType
	{
		Soft,
		Premium
	}

	public static class AnalyticsEvent
	{
		public static void GameStart() { Send("GameStart"); }
		public static void LevelStart(int levelIndex) { Send("LevelStart", levelIndex); }
		public static void LevelComplete(int levelIndex) { Send("LevelComplete", levelIndex); }
		public static void LevelFail(int levelIndex) { Send("LevelFail", levelIndex); }
		public static void LevelQuit(int levelIndex) { Send("LevelQuit", levelIndex); }
		public static void ScreenVisit(string screenName) { Send("ScreenVisit", screenName); }

		public static void ItemSpent(AcquisitionType currencyType, string transactionContext, float amount, string itemId)
		{
			Send("ItemSpent", currencyType, transactionContext, amount, itemId);
		}

		static void Send(string eventName, params object[] values)
		{
			Engine.Log(String.Join(" ", new object[] { "analytics:", eventName }.Concat(values)));
		}
	}
}
