/*
 * Owns the live viruses. AddVirus copies the inactive prefab onto a cell, activates the copy and
 * registers it both here and on the Gameboard. SetKilled takes a virus off both and scores it.
 * After each pill lands, every virus either advances a counter action it has already started or,
 * if the pill threatens it, starts one.
 */
using System.Collections.Generic;
using UnityEngine;

public class VirusManager : MonoBehaviour
{
	private static VirusManager _instance;
	public static VirusManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<VirusManager>();
			}
			return _instance;
		}
	}

	// Pills a threatened virus waits before its counter action.
	private static int COUNTER_ACTION_TRIGGER = 3;

	public GameObject virusPrefab;
	private List<Virus> viruses = new List<Virus>();

	public Virus AddVirus(MyEnums.BlockColor color, int column, int row)
	{
		GameObject obj = Instantiate(virusPrefab) as GameObject;
		obj.transform.position = new Vector3(column, row, 0);
		obj.SetActive(true);
		Virus virus = obj.GetComponent<Virus>();
		virus.color = color;
		viruses.Add(virus);
		Gameboard.instance.Add(virus);
		return virus;
	}

	public int GetVirusCount()
	{
		return viruses.Count;
	}

	// A killed virus leaves the live list and the board, and counts as a kill.
	public void SetKilled(Virus virus, bool isKilled)
	{
		// Remove returns false for a virus already gone, so killing the same virus twice scores
		// only once.
		if (isKilled && viruses.Remove(virus))
		{
			ScoreManager.instance.AddKill(virus.color);
			Gameboard.instance.Remove(virus);
		}
	}

	public void AfterPillAdded(Pill pill)
	{
		// Loops over a copy, so viruses removed during the pass cannot break the enumeration.
		foreach (Virus virus in viruses.ToArray())
		{
			if (virus.CounterActionStarted())
			{
				virus.IncreaseCounterAction();
			}
			else if (virus.IsThreatened(pill))
			{
				virus.StartCounterAction(COUNTER_ACTION_TRIGGER);
			}
			// Runs for every virus on each pass, whether or not its counter action has started.
			virus.StartCoroutine(virus.ExecuteCounterActionCo());
		}
	}
}
