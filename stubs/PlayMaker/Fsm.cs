// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): a small FSM runtime. States hold
// actions and transitions by event name; the host builds the graph the editor would have drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		public const string FINISHED = "FINISHED";

		private class State
		{
			public string name;
			public FsmStateAction[] actions;
			public Dictionary<string, string> transitions = new Dictionary<string, string>();
		}

		private Dictionary<string, State> states = new Dictionary<string, State>();
		private Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
		private Queue<string> pending = new Queue<string>();
		private State active;
		private int entries;
		private bool entering;
		private bool finishedSent;

		public Fsm(GameObject owner)
		{
			GameObject = owner;
		}

		public GameObject GameObject { get; private set; }

		/// <summary>
		/// The state Start enters; the first state added unless set.
		/// </summary>
		public string StartState { get; set; }

		public string ActiveStateName
		{
			get { return active == null ? null : active.name; }
		}

		/// <summary>
		/// Null Fsm-variable fields of the actions get fresh values, as the editor's serializer
		/// never leaves them null; events stay null when unset.
		/// </summary>
		public void AddState(string name, params FsmStateAction[] actions)
		{
			foreach (FsmStateAction action in actions)
			{
				action.Fsm = this;
				foreach (FieldInfo field in action.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Type type = field.FieldType;
					if (type.Namespace == typeof(Fsm).Namespace && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null && field.GetValue(action) == null)
						field.SetValue(action, Activator.CreateInstance(type));
				}
			}
			states.Add(name, new State { name = name, actions = actions });
			if (StartState == null)
				StartState = name;
		}

		/// <summary>
		/// A null fromState makes a global transition, taken from any state without its own.
		/// </summary>
		public void AddTransition(string fromState, string eventName, string toState)
		{
			(fromState == null ? globalTransitions : states[fromState].transitions)[eventName] = toState;
		}

		public void Start()
		{
			Enter(states[StartState]);
			Drain();
		}

		/// <summary>
		/// One frame: OnUpdate for the active state's unfinished actions, then FINISHED once all are done.
		/// </summary>
		public void Update()
		{
			if (active == null)
				return;
			int entry = entries;
			foreach (FsmStateAction action in active.actions)
			{
				if (entries != entry)
					return;
				if (!action.Finished)
					action.OnUpdate();
			}
			Drain();
		}

		public void Event(FsmEvent fsmEvent)
		{
			Event(fsmEvent == null ? null : fsmEvent.Name);
		}

		/// <summary>
		/// Sent while a state is being entered or left, the event waits until that entry is done.
		/// Events with no transition from the active state are ignored.
		/// </summary>
		public void Event(string eventName)
		{
			if (eventName == null)
				return;
			pending.Enqueue(eventName);
			if (!entering)
				Drain();
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null)
				return null;
			if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
				return GameObject;
			return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
		}

		private void Drain()
		{
			for (int loops = 0; active != null; loops++)
			{
				if (pending.Count == 0)
				{
					if (finishedSent || Array.Exists(active.actions, a => !a.Finished))
						return;
					finishedSent = true;
					pending.Enqueue(FINISHED);
				}
				if (loops > 1000)
				{
					Debug.LogError("Fsm: more than 1000 transitions in one step; " + active.name + " stops here");
					pending.Clear();
					return;
				}
				string eventName = pending.Dequeue();
				string target;
				if (active.transitions.TryGetValue(eventName, out target) || globalTransitions.TryGetValue(eventName, out target))
					Enter(states[target]);
			}
		}

		private void Enter(State state)
		{
			entering = true;
			try
			{
				if (active != null)
					foreach (FsmStateAction action in active.actions)
						action.OnExit();
				active = state;
				entries++;
				finishedSent = false;
				foreach (FsmStateAction action in state.actions)
					action.Finished = false;
				foreach (FsmStateAction action in state.actions)
					action.OnEnter();
			}
			finally
			{
				entering = false;
			}
		}
	}

	public abstract class FsmStateAction
	{
		/// <summary>
		/// Reset gives the action its editor defaults; the host's initializer then sets its fields.
		/// </summary>
		protected FsmStateAction()
		{
			Reset();
		}

		public Fsm Fsm { get; internal set; }

		public GameObject Owner
		{
			get { return Fsm.GameObject; }
		}

		public bool Finished { get; internal set; }

		public void Finish()
		{
			Finished = true;
		}

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		public void LogWarning(string text)
		{
			Debug.LogWarning(GetType().Name + ": " + text);
		}

		public void LogError(string text)
		{
			Debug.LogError(GetType().Name + ": " + text);
		}
	}

	/// <summary>
	/// Host action: runs a plain callback where the editor's graph would call a script method, then finishes.
	/// </summary>
	public class CallbackAction : FsmStateAction
	{
		public Action callback;

		public override void OnEnter()
		{
			if (callback != null)
				callback();
			Finish();
		}
	}

	public class FsmEvent
	{
		public FsmEvent(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public static FsmEvent GetFsmEvent(string name)
		{
			return new FsmEvent(name);
		}
	}
}
