// Stand-in for the Unity engine (UnityEngine): a scene object holding components, with a place in the hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeState = true;
		internal bool keepOnLoad;
		Transform cachedTransform;

		public string tag = "Untagged";

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			cachedTransform = new Transform();
			cachedTransform.gameObject = this;
			components.Add(cachedTransform);
			EngineHost.objects.Add(this);
		}

		public Transform transform
		{
			get { return cachedTransform; }
		}

		public bool activeSelf
		{
			get { return activeState; }
		}

		public bool activeInHierarchy
		{
			get { return activeState && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			activeState = value;
			// Only Awake, through Activated, or the stopping of coroutines follows a change here;
			// Unity also sends OnEnable and OnDisable.
			if (was && !activeInHierarchy)
				EngineHost.Deactivated();
			else if (!was && activeInHierarchy)
				EngineHost.Activated(this);
		}

		public T GetComponent<T>()
		{
			return GetComponent(typeof(T)) is T found ? found : default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			}
			return null;
		}

		public Component GetComponent(string typeName)
		{
			foreach (Component c in components)
			{
				if (c.GetType().Name == typeName && !c.destroyed)
					return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
					found.Add(t);
			}
			foreach (Transform child in transform)
				child.gameObject.Collect(found, includeInactive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string typeName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && t.Name == typeName && typeof(Component).IsAssignableFrom(t))
						return AddComponent(t);
				}
			}
			throw new ArgumentException("AddComponent: no component type named " + typeName);
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy)
				EngineHost.Activated(this);
			return c;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that no active object carries gives null, an undefined tag included, unlike
			// Unity, which throws for a tag that is not defined.
			foreach (GameObject go in EngineHost.objects)
			{
				if (go.tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
