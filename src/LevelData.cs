/*
 * Holds one level's best score and star count and merges them with a Parse object that keeps every
 * level's values under keys such as "Level3_score". MergeWithCloud runs MergeMaxValue for each
 * field, and the larger of the local and remote values wins: a larger local value is written into
 * the Parse object, and a larger remote value is returned for the local field. HasData tells
 * callers whether the object holds a score or star count above zero for that level.
 */
using System;
using Parse;

[Serializable]
public class LevelData
{
	public string name;
	public int score;
	public int stars;

	public LevelData()
	{
	}

	public void MergeWithCloud(int level, ParseObject parseObject)
	{
		score = MergeMaxValue(level, parseObject, "score", score);
		stars = MergeMaxValue(level, parseObject, "stars", stars);
	}

	private int MergeMaxValue(int level, ParseObject parseObject, string field, int localValue)
	{
		string remoteKeyName = GetRemoteFieldName(level, field);
		// A missing remote key is seeded with the local value, even when that value is 0.
		if (!parseObject.ContainsKey(remoteKeyName))
		{
			parseObject[remoteKeyName] = localValue;
		}
		else
		{
			int remoteValue = parseObject.Get<int>(remoteKeyName);
			if (localValue > remoteValue)
			{
				DebugUtils.Log("Replacing remote {0}={1} with local={2}", remoteKeyName, remoteValue, localValue);
				parseObject[remoteKeyName] = localValue;
			}
			else if (remoteValue > localValue)
			{
				DebugUtils.Log("Replacing local {0}={1} with remote={2}", remoteKeyName, localValue, remoteValue);
				localValue = remoteValue;
			}
		}
		return localValue;
	}

	public static bool HasData(int level, ParseObject parseObject)
	{
		string scoreKey = GetRemoteFieldName(level, "score");
		string starsKey = GetRemoteFieldName(level, "stars");
		if (parseObject.ContainsKey(scoreKey) && parseObject.Get<int>(scoreKey) > 0)
		{
			return true;
		}
		else if (parseObject.ContainsKey(starsKey) && parseObject.Get<int>(starsKey) > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private static string GetRemoteFieldName(int level, string field)
	{
		// For example, level 3 and "stars" give "Level3_stars".
		return "Level" + level + "_" + field;
	}
}
