// Stand-in for the Unity engine: the members that the scripts and the stand-in player call, and
// Engine, the frame loop. Nothing is drawn, played or decoded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Video;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		// Resources.Load builds a fresh copy, so instantiating only parents it.
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			(original as GameObject).transform.SetParent(parent);
			return original;
		}

		/// <summary>
		/// Unity destroys the object once the current frame ends; this only detaches and hides it
		/// at once, so it drops out of frames and broadcasts.
		/// </summary>
		public static void Destroy(Object obj)
		{
			(obj as GameObject).transform.SetParent(null);
			(obj as GameObject).SetActive(false);
		}
	}

	public class GameObject : Object
	{
		public readonly List<Component> components = new List<Component>();
		public readonly Transform transform;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine._objects.Add(this);
		}

		/// <summary>
		/// Only the flag is set; no OnEnable or OnDisable is sent, as Unity would send.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public float angle;

		public void SetParent(Transform value)
		{
			parent?.children.Remove(this);
			parent = value;
			value?.children.Add(this);
		}

		/// <summary>
		/// Only z is kept, added to angle; x and y are ignored, unlike Unity, which turns the
		/// transform on all three axes.
		/// </summary>
		public void Rotate(float x, float y, float z) => angle += z;
	}

	public class Behaviour : Component { public bool enabled = true; }

	public class MonoBehaviour : Behaviour
	{
		internal bool _started;

		/// <summary>
		/// Unity runs the routine up to its first yield inside this call and returns a Coroutine;
		/// here nothing is returned, and the first step waits for the next Engine.Frame.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) => Engine._coroutines.Add(routine);
	}

	public class Animator : Behaviour { }

	public class CanvasGroup : Component
	{
		public float alpha = 1;
		public bool blocksRaycasts = true, interactable = true;
	}

	public class Sprite : Object { }

	public class Texture : Object { public int width, height; }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

		// Reads only the size from a PNG header.
		public bool LoadImage(byte[] data)
		{
			if (data.Length < 24)
				return false;
			(width, height) = (data[18] << 8 | data[19], data[22] << 8 | data[23]);
			return true;
		}
	}

	public struct Color
	{
		public static readonly Color white = new Color(1, 1, 1, 1);
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
	}

	public static class Time { public static float deltaTime; }

	public static class Application { public static string streamingAssetsPath, persistentDataPath; }

	public static class Resources
	{
		// What builds each prefab, filled by the player.
		public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

		public static Object Load(string path) => prefabs.TryGetValue(path, out Func<GameObject> build) ? build() : null;

		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	public static class Engine
	{
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

		public static bool Busy => _coroutines.Count > 0;

		static List<T> Active<T>() => _objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

		// Starts new scripts, steps each coroutine once and moves each playing video on.
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			foreach (MonoBehaviour script in Active<MonoBehaviour>().Where(s => s.enabled && !s._started))
			{
				script._started = true;
				Send(script, "Start");
			}
			foreach (IEnumerator routine in _coroutines.ToList())
			{
				if (!Try(routine.MoveNext))
					_coroutines.Remove(routine);
			}
			foreach (VideoPlayer video in Active<VideoPlayer>())
				video.Step(deltaTime);
		}

		public static void Broadcast(string message, params object[] args)
		{
			foreach (MonoBehaviour script in Active<MonoBehaviour>().Where(s => s.enabled))
				Send(script, message, args);
		}

		static void Send(MonoBehaviour script, string message, params object[] args)
		{
			MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Try(() => method?.Invoke(script, args) != null);
		}

		// As in Unity, an exception in a script is printed and the loop goes on.
		static bool Try(Func<bool> step)
		{
			try
			{
				return step();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine((e.InnerException ?? e).Message);
				return false;
			}
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		UnityAction _calls;

		public void AddListener(UnityAction call) => _calls += call;

		public void Invoke() => _calls?.Invoke();
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour { public Color color = Color.white; }

	public class Text : Graphic { public string text; }

	public class Image : Graphic { public Sprite sprite; }

	public class RawImage : Graphic { public Texture texture; }

	public class Button : Behaviour
	{
		public readonly UnityEvent onClick = new UnityEvent();
		public bool interactable = true;
		public Image image => GetComponent<Image>();
	}
}

namespace UnityEngine.EventSystems
{
	public class EventTrigger : Behaviour { public readonly UnityEvent pointerEnter = new UnityEvent(), pointerExit = new UnityEvent(); }
}

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler loopPointReached;
		public string url;
		public double length, time;
		public bool isPlaying { get; private set; }

		// Nothing is decoded: playing only counts time up to the clip's length.
		public void Play() => isPlaying = System.IO.File.Exists(url);

		public void Stop()
		{
			isPlaying = false;
			time = 0;
		}

		internal void Step(float deltaTime)
		{
			if (isPlaying && (time += deltaTime) >= length)
			{
				Stop();
				loopPointReached?.Invoke(this);
			}
		}
	}
}
