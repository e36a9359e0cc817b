/*
 * Creates a level's definition and carries out its steps. Before fade-in it places viruses on the
 * board. The middle steps are handed on to the GameSceneDirector and the VirusManager. On
 * completion it either marks training as done or awards stars from the score. A training name
 * takes precedence over the level number.
 */
using System.Collections;
using UnityEngine;

public static class LevelDefinitions
{
	public const int FIRST_LEVEL = 1;
	public const int LAST_LEVEL = 40;

	// A training level has level number 0.
	public static ILevelDefinition CreateInstance(string trainingLevel, int levelNum)
	{
		if (trainingLevel != null)
		{
			return new LevelDefinition(0, trainingLevel);
		}
		return new LevelDefinition(levelNum, null);
	}

	// A third of the level's kill score for each star: level 1 needs 133, 266 and 400.
	public static int GetScoreForStars(int stars, int level)
	{
		// Integer arithmetic multiplies before it divides. For two stars on level 4 this gives 2 ×
		// 100 × 7 / 3 = 466.
		return stars * 100 * (level + 3) / 3;
	}
}

public class LevelDefinition : ILevelDefinition
{
	private static int BASE_VIRUS_COUNT = 3;
	private string trainingLevel;

	public LevelDefinition(int levelNum, string trainingLevel)
	{
		LevelNum = levelNum;
		this.trainingLevel = trainingLevel;
	}

	public int LevelNum { get; private set; }

	public void BeforeFadeIn()
	{
		if (trainingLevel != null)
		{
			GameSceneDirector.instance.SetLevelText(trainingLevel);
		}
		else
		{
			GameSceneDirector.instance.SetLevelText(LevelNum);
		}

		// Random colours on free cells of the board's lower half; higher levels get more viruses.
		for (int i = 0; i < BASE_VIRUS_COUNT + LevelNum; i++)
		{
			int column;
			int row;
			do
			{
				column = Random.Range(0, Gameboard.COLUMNS);
				// Random.Range with ints excludes its maximum, so columns run 0–7 and rows 0–7,
				// the lower half of the 16 rows. Level 1 places 3 + 1 = 4 viruses.
				row = Random.Range(0, Gameboard.ROWS / 2);
			} while (!Gameboard.instance.IsAvailable(column, row));
			// Range(1, 4) yields 1, 2 or 3, which are Red, Blue or Green and never None.
			VirusManager.instance.AddVirus((MyEnums.BlockColor)Random.Range(1, 4), column, row);
		}
	}

	public void AfterFadeIn()
	{
		GameSceneDirector.instance.TriggerGoSequence();
	}

	public void AfterGo()
	{
		GameSceneDirector.instance.TriggerSpawn();
	}

	public void AfterPillAdded(Pill pill)
	{
		VirusManager.instance.AfterPillAdded(pill);
	}

	public void AfterGameboardChanged()
	{
		if (VirusManager.instance.GetVirusCount() == 0)
		{
			GameSceneDirector.instance.TriggerGameboardCompleted();
		}
	}

	public void AfterGameboardCompletionSequence()
	{
		GameSceneDirector.instance.TriggerLevelCompleted();
	}

	public IEnumerator AfterLevelCompletionSequence()
	{
		if (trainingLevel != null)
		{
			LevelDataList levelDataList = PlayerGameData.instance.GetLevelDataList();
			levelDataList.isTrainingCompleted = true;
			levelDataList.SaveToDisk(true);
			yield break;
		}

		// A completed level earns at least one star.
		int score = PlayerGameData.instance.GetCurrentLevelData().score;
		int stars = 1;
		// Example: level 1 with score 300 meets 266 for two stars but not 400 for three, so it
		// gets 2 stars.
		while (stars < 3 && score >= LevelDefinitions.GetScoreForStars(stars + 1, LevelNum))
		{
			stars++;
		}
		PlayerGameData.instance.SetLevelCompleted(stars);
		PlayerGameData.instance.SaveFinishedGame();
	}
}
