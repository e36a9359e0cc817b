/*
 * Tallies one level's kills. BeforeFadeIn takes the level data to write to and clears the
 * per-colour tallies. Each AddKill then adds one kill and 100 points to that data and one to its
 * colour's tally, so level data must be given before the first kill.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
	private static ScoreManager _instance;
	public static ScoreManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<ScoreManager>();
			}
			return _instance;
		}
	}

	private static int KILL_SCORE = 100;
	private LevelDataObscured levelData;
	private Dictionary<MyEnums.BlockColor, int> colorKillCounts = new Dictionary<MyEnums.BlockColor, int>();

	public void BeforeFadeIn(LevelDataObscured levelData)
	{
		this.levelData = levelData;
		colorKillCounts.Clear();
	}

	public void AddKill(MyEnums.BlockColor color)
	{
		levelData.killCount++;
		colorKillCounts[color] = GetColorKillCount(color) + 1;
		levelData.score += KILL_SCORE;
	}

	public int GetKillCount()
	{
		return levelData.killCount;
	}

	public int GetComboSize()
	{
		return levelData.comboSize;
	}

	public int GetColorKillCount(MyEnums.BlockColor color)
	{
		int count;
		// A colour with no kills is missing from the dictionary, and TryGetValue then leaves count
		// at 0.
		colorKillCounts.TryGetValue(color, out count);
		return count;
	}

	public int GetNumColorsKilled()
	{
		// Counts the distinct colours with at least one kill, since a colour is added only at its
		// first kill.
		return colorKillCounts.Count;
	}
}
