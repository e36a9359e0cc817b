// Stand-in for the Unity engine (UnityEngine): not a Unity type. The host's and tests' handle on the engine:
// scenes registered by index and name, the frame loop (Awake, Start, Update, coroutines, end of frame,
// destruction, scene loads), application pause, and a reset between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float frameTime = 1 / 45f;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> toDestroy = new List<Object>();
		internal static double now;
		internal static int frameCount;
		static List<Coroutine> running = new List<Coroutine>();
		static Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static List<KeyValuePair<int, bool>> loads = new List<KeyValuePair<int, bool>>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static List<KeyValuePair<double, Action>> timers = new List<KeyValuePair<double, Action>>();
		static int building;

		public static void RegisterScene(int index, string name, Action build)
		{
			scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		public static void LoadScene(int index)
		{
			KeyValuePair<string, Action> scene = scenes[index];
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.transform.root.gameObject.keepOnLoad)
					DestroyNow(go);
			}
			Application.loadedLevel = index;
			Application.loadedLevelName = scene.Key;
			Build(scene.Value);
		}

		// The builder's objects wake only once it returns, so the fields it wires are set in Awake,
		// as the editor's are.
		static void Build(Action build)
		{
			building++;
			try
			{
				build();
			}
			finally
			{
				building--;
			}
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null)
					Activated(go);
			}
		}

		// Runs the action once the seconds have passed, as a service that answers later does.
		internal static void After(float seconds, Action action)
		{
			timers.Add(new KeyValuePair<double, Action>(now + seconds, action));
		}

		internal static void QueueLoad(int index, bool additive)
		{
			loads.Add(new KeyValuePair<int, bool>(index, additive));
		}

		internal static int SceneIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> scene in scenes)
			{
				if (scene.Value.Key == name)
					return scene.Key;
			}
			return -1;
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
				Frame();
		}

		public static void Run(float seconds)
		{
			double end = now + seconds;
			while (now < end - 1e-6)
				Frame();
		}

		static void Frame()
		{
			frameCount++;
			// Each frame advances time by the fixed frameTime rather than by measured time, so
			// deltaTime and the step of Time.time stay the same whatever real time passes.
			Time.deltaTime = frameTime;
			now += frameTime;
			// A frame sends Start and Update only; Unity also calls FixedUpdate and LateUpdate in
			// its loop, and those methods get no calls here.
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.awoken && !b.started && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed)
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator routine)
						StartCoroutine(b, routine, null);
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed)
					Send(b, "Update");
			}
			foreach (Coroutine co in running.ToArray())
			{
				if (co.done || co.waitEndOfFrame)
					continue;
				if (co.waitFor != null ? co.waitFor.done : frameCount > co.waitFrame && now >= co.waitUntil - 1e-6)
					Advance(co);
			}
			foreach (KeyValuePair<double, Action> timer in timers.ToArray())
			{
				if (now >= timer.Key - 1e-6)
				{
					timers.Remove(timer);
					timer.Value();
				}
			}
			foreach (Coroutine co in running.ToArray())
			{
				if (co.waitEndOfFrame && !co.done)
					Advance(co);
			}
			while (toDestroy.Count > 0)
			{
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			while (loads.Count > 0)
			{
				KeyValuePair<int, bool> load = loads[0];
				loads.RemoveAt(0);
				if (load.Value)
					Build(scenes[load.Key].Value);
				else
					LoadScene(load.Key);
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour b)
						list.Add(b);
				}
			}
			return list;
		}

		public static void PauseApplication(bool paused)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.awoken && b.gameObject.activeInHierarchy && !b.destroyed)
					Send(b, "OnApplicationPause", paused);
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				DestroyNow(go);
			objects.Clear();
			toDestroy.Clear();
			running.Clear();
			scenes.Clear();
			loads.Clear();
			timers.Clear();
			building = 0;
			PlayerPrefs.Use(null);
			now = 0;
			frameCount = 0;
			Time.deltaTime = 0;
			frameTime = 1 / 45f;
			Application.isEditor = false;
			Application.isWebPlayer = false;
			Application.absoluteURL = "";
			Application.srcValue = "";
			Application.targetFrameRate = -1;
			Application.loadedLevel = -1;
			Application.loadedLevelName = "";
			Application.openedURLs.Clear();
			Debug.isDebugBuild = false;
			Screen.fullScreen = false;
			QualitySettings.vSyncCount = 1;
		}

		public static void UsePrefsFile(string path)
		{
			PlayerPrefs.Use(path);
		}

		// Wakes the components of an object that has just become active, and those of its children.
		internal static void Activated(GameObject go)
		{
			if (building > 0 || !go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour b && !b.awoken && !b.destroyed)
				{
					// Only Awake is sent to a behaviour that wakes; Unity also sends OnEnable to
					// an enabled behaviour right after its Awake.
					b.awoken = true;
					Send(b, "Awake");
				}
			}
			foreach (Transform child in go.transform)
				Activated(child.gameObject);
		}

		internal static void Deactivated()
		{
			Stop(co => !co.owner.gameObject.activeInHierarchy);
		}

		static void DestroyNow(Object o)
		{
			// No OnDestroy is sent when an object or component is destroyed here, where Unity
			// calls it on each woken behaviour that goes.
			if (o.destroyed)
				return;
			if (o is Transform t)
				o = t.gameObject;
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform)
					DestroyNow(child.gameObject);
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else
			{
				o.destroyed = true;
				((Component)o).gameObject.components.Remove((Component)o);
			}
			Stop(co => co.owner.destroyed);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(co);
			Advance(co);
			return co;
		}

		// Runs a coroutine to its next yield and notes what it waits for.
		static void Advance(Coroutine co)
		{
			co.waitFor = null;
			co.waitEndOfFrame = false;
			co.waitUntil = -1;
			co.waitFrame = frameCount;
			bool more;
			// An exception from the routine ends it and reaches whoever called Advance, a frame or
			// StartCoroutine, where Unity would log it and keep the frame running.
			try
			{
				more = co.routine.MoveNext();
			}
			catch
			{
				co.done = true;
				running.Remove(co);
				throw;
			}
			if (co.done)
				return;
			if (!more)
			{
				co.done = true;
				running.Remove(co);
				foreach (Coroutine waiting in running.ToArray())
				{
					if (waiting.waitFor == co && !waiting.done)
						Advance(waiting);
				}
				return;
			}
			object current = co.routine.Current;
			if (current is WaitForSeconds w)
				co.waitUntil = now + w.seconds;
			else if (current is WaitForEndOfFrame)
				co.waitEndOfFrame = true;
			else if (current is Coroutine inner && !inner.done)
				co.waitFor = inner;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			Stop(co => co.owner == (object)owner && (methodName == null || co.methodName == methodName));
		}

		static void Stop(Predicate<Coroutine> match)
		{
			foreach (Coroutine co in running.ToArray())
			{
				if (match(co))
				{
					co.done = true;
					running.Remove(co);
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			if (!methods.TryGetValue(key, out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && found == null)
							found = m;
					}
				}
				methods[key] = found;
			}
			return found;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		static object Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			return m == null ? null : Call(b, m, args.Length == 0 ? null : args);
		}
	}
}
