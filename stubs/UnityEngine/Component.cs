// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and the small components the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Renderer renderer
		{
			get { return gameObject.renderer; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public Component GetComponent(string typeName)
		{
			return gameObject.GetComponent(typeName);
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		internal virtual void Cloned()
		{
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Renderer : Component
	{
		public bool enabled = true;

		public bool isVisible
		{
			// True here whenever the renderer is enabled and its object active in the hierarchy,
			// unlike Unity, where it is true only while some camera renders it.
			get { return enabled && gameObject.activeInHierarchy; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class Collider2D : Behaviour
	{
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	// Keeps what the scripts set, so tests can read it.
	public class Animator : Behaviour
	{
		public List<string> triggers = new List<string>();
		public Dictionary<string, int> integers = new Dictionary<string, int>();

		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		public void SetInteger(string name, int value)
		{
			integers[name] = value;
		}

		public int GetInteger(string name)
		{
			integers.TryGetValue(name, out int value);
			return value;
		}

		internal override void Cloned()
		{
			triggers = new List<string>(triggers);
			integers = new Dictionary<string, int>(integers);
		}
	}
}
