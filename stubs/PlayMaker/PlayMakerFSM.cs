// Stand-in for the PlayMaker plug-in: the PlayMakerFSM component, which runs its Fsm on its object,
// its named variables, and PlayMakerHashTableProxy.
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	private Fsm fsm;
	private FsmVariables variables;

	/// <summary>
	/// The host adds its states and transitions here before the first frame.
	/// </summary>
	public Fsm Fsm
	{
		get
		{
			if (fsm == null)
				fsm = new Fsm(gameObject);
			return fsm;
		}
	}

	public FsmVariables FsmVariables
	{
		get
		{
			if (variables == null)
				variables = new FsmVariables();
			return variables;
		}
	}

	public void SendEvent(string eventName)
	{
		Fsm.Event(eventName);
	}

	private void Start()
	{
		Fsm.Start();
	}

	private void Update()
	{
		Fsm.Update();
	}
}

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Variables by name: the first ask makes one, later asks return that same object, so actions
	/// given it by the host and scripts reading it share the value.
	/// </summary>
	public class FsmVariables
	{
		private Dictionary<string, object> byName = new Dictionary<string, object>();

		public FsmString GetFsmString(string name)
		{
			return Get<FsmString>(name);
		}

		public FsmTexture GetFsmTexture(string name)
		{
			return Get<FsmTexture>(name);
		}

		private T Get<T>(string name) where T : new()
		{
			object variable;
			if (!byName.TryGetValue(name, out variable))
				byName[name] = variable = new T();
			return (T) variable;
		}
	}
}

/// <summary>
/// A component holding a Hashtable that actions fill.
/// </summary>
public class PlayMakerHashTableProxy : MonoBehaviour
{
	public Hashtable hashTable = new Hashtable();
}
