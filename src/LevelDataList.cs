using System;
using Parse;

[Serializable]
public class LevelDataList : AbstractGameData
{
	// Implement LevelDataList as a pseudo-dictionary, where array index is level number.
	// Using dictionary creates an easily serializable structure, however generic 
	// object cannot be serialized for cross-platform compatibility.
	public LevelData[] levelDataList;
	public bool isTrainingCompleted;

	public LevelDataList()
	{
		// Index is the level number; slot 0 stays empty, and the array grows on demand in
		// GetLevelData.
		levelDataList = new LevelData[1];  // first level is always 1 to 1..levelCount, so levelDataList[0] is not used.
	}

	public static LevelDataList GetFromDisk()
	{
		LevelDataList result = LocalStorage.GetSerializable<LevelDataList>(MyEnums.LocalStorageKey.LevelData, true);
		// See comment on LeaderboardDataList
		if (result != null && result.IsDifferentGamer())
		{
			result = null;
		}
		if (result == null)
		{
			result = new LevelDataList();
		}
		return result;
	}

	public override MyEnums.LocalStorageKey GetLocalStorageKey()
	{
		return MyEnums.LocalStorageKey.LevelData;
	}

	// Return last level completed plus 1, or level 1 if no levels have been completed
	public int GetUnlockedLevel()
	{
		// No level has been saved yet, so level 1 is the unlocked level.
		if (levelDataList == null || levelDataList.Length <= 1)  // only level 0 exists
		{
			return LevelDefinitions.FIRST_LEVEL;
		}
		else
		{
			int lastLevel = LevelDefinitions.LAST_LEVEL;
			for(int level = LevelDefinitions.FIRST_LEVEL; level < levelDataList.Length; level++)
			{
				// The first level with no stars is unlocked; progress stops at LAST_LEVEL even
				// when it has stars.
				if (levelDataList[level] == null || levelDataList[level].stars == 0 || level == lastLevel)
				{
					return level;
				}
			}
			// Every stored level has stars, so the level after them is unlocked. Example: stars in
			// levels 1 and 2 give length 3, so the result is 3.
			return levelDataList.Length;
		}
	}

	public LevelData GetLevelData(int level, bool createIfNeeded)
	{
		// Levels outside the defined range get null and are never stored.
		if (level < LevelDefinitions.FIRST_LEVEL || level > LevelDefinitions.LAST_LEVEL)
		{
			return null;
		}
		if (level >= levelDataList.Length)
		{
			if (!createIfNeeded)
			{
				return null;
			}
			// Grows to exactly level+1 slots; the new slots in between stay null.
			Array.Resize(ref levelDataList, level + 1);
		}
		if (createIfNeeded && levelDataList[level] == null)
		{
			levelDataList[level] = new LevelData();
		}

		return levelDataList[level];
	}

	public void SetLevelCompleted(int level, int stars, int score)
	{
		LevelData levelData = GetLevelData(level, true);
		// Save higher values, using ?: would unnecessarily do writes
		if (score > levelData.score)
		{
		 	levelData.score = score;
		}
		if (stars > levelData.stars)
		{
			levelData.stars = stars;
		}
	}

	// Given a pre-existing remote level data, merges it with the values
	// in this object (by keeping the largest value of each field).  No remote
	// writing is done, this just updates the passed parameter.
	public void MergeWithCloud(ParseObject remoteLevelData)
	{
		// Training completion only ever moves from false to true on either side.
		if (isTrainingCompleted)
		{
			remoteLevelData["Training"] = true;
		}
		else if (remoteLevelData.ContainsKey("Training") && remoteLevelData.Get<bool>("Training"))
		{
			isTrainingCompleted = true;
		}

		// Loops over every defined level, so a remote level that is missing locally can still be
		// created.
		for (int level = LevelDefinitions.FIRST_LEVEL; level <= LevelDefinitions.LAST_LEVEL; level++)
		{
			LevelData levelData = null;
			if (level < levelDataList.Length)
			{
				levelData = levelDataList[level];
			}

			// Construct LevelData object for local merge if it doesn't exist yet.
			if (levelData == null && LevelData.HasData(level, remoteLevelData))
			{
				levelData = GetLevelData(level, true);
			}

			if (levelData != null)
			{
				levelData.MergeWithCloud(level, remoteLevelData);
			}
		}
	}
}
