// Stand-in for the Unity engine: game objects with their components and transforms, sprites,
// random numbers, and coroutines run on a stand-in clock that the host advances with Time.Advance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
	}
	public class Sprite : Object
	{
	}
	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		public Transform transform;
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
		}
		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}
		// As the engine does, a new component's Awake runs when it is added.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}
	}
	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
	}
	public class Transform : Component, IEnumerable
	{
		private readonly List<Transform> children = new List<Transform>();
		public void SetParent(Transform parent)
		{
			parent.children.Add(this);
		}
		public IEnumerator GetEnumerator()
		{
			return children.GetEnumerator();
		}
	}
	public class SpriteRenderer : Component
	{
		public Sprite sprite;
	}
	public class WaitForSeconds
	{
		public readonly float seconds;
		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
	public class MonoBehaviour : Component
	{
		// Runs the routine to its first yield; Time.Advance resumes it.
		public void StartCoroutine(IEnumerator routine)
		{
			Time.Resume(routine);
		}
	}
	public static class Time
	{
		public static float time;
		private static readonly List<(float at, IEnumerator routine)> waiting = new List<(float, IEnumerator)>();
		internal static void Resume(IEnumerator routine)
		{
			if (routine.MoveNext())
				waiting.Add((time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f), routine));
		}
		// Moves the clock on by the given seconds, resuming each routine whose wait has passed, in
		// the order their waits end. A routine that waits forever is left waiting.
		public static void Advance(float seconds)
		{
			float end = time + seconds;
			while (waiting.Count > 0)
			{
				var next = waiting.OrderBy(w => w.at).First();
				if (next.at > end)
					break;
				waiting.Remove(next);
				time = next.at;
				Resume(next.routine);
			}
			time = end;
		}
		// Drops every waiting routine, for a host that starts a new scene.
		public static void Clear()
		{
			waiting.Clear();
		}
	}
	public static class Random
	{
		private static readonly System.Random random = new System.Random();
		public static int Range(int minInclusive, int maxExclusive)
		{
			return random.Next(minInclusive, maxExclusive);
		}
	}
}
