// Stand-in for the Unity engine (UnityEngine): the base of scene objects; a destroyed object equals null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static T FindObjectOfType<T>() where T : class
		{
			return FindObjectOfType(typeof(T)) as T;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : class
		{
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => o as T);
		}

		// The components of that type (interfaces too) on active objects.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineHost.objects)
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.components)
					{
						if (type.IsInstanceOfType(c) && !c.destroyed)
							found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		public static void Destroy(Object obj)
		{
			if (obj != null && !EngineHost.toDestroy.Contains(obj))
				EngineHost.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Value is Component c && !(c is Transform))
					Repoint(c, map);
			}
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.SetActive(source.activeSelf);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy.activeState = false;
			copy.tag = source.tag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				// MemberwiseClone copies every field, private and non-serialized ones too, and
				// leaves lists and other reference fields shared with the source; Unity copies
				// only serialized fields and gives the clone its own lists.
				var clone = (Component)c.MemberwiseClone();
				clone.Cloned();
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in source.transform)
			{
				GameObject childCopy = CopyTree(child.gameObject, copy.transform, map);
				childCopy.activeState = child.gameObject.activeSelf;
			}
			return copy;
		}

		static void Repoint(Component c, Dictionary<Object, Object> map)
		{
			// Only plain fields and arrays of engine objects are remapped into the copy; a List of
			// them still points into the source tree, whereas Unity remaps those too.
			for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(c);
					if (value is Object o && map.TryGetValue(o, out Object mapped))
						f.SetValue(c, mapped);
					else if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					{
						var copy = (Array)a.Clone();
						for (int i = 0; i < copy.Length; i++)
						{
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object me))
								copy.SetValue(me, i);
						}
						f.SetValue(c, copy);
					}
				}
			}
		}
	}
}
