using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;  // regex
using System.Linq;  // lambda
using Parse;

[Serializable]
public class LeaderboardDataList : AbstractGameData
{
	public List<LeaderboardEntry> leaderboardData;

	public LeaderboardDataList()
	{
		leaderboardData = new List<LeaderboardEntry>();
	}

	public static LeaderboardDataList GetFromDisk()
	{
		// Another gamer's list is replaced by an empty one; it is not overwritten on disk until
		// this one is saved.
		LeaderboardDataList result = LocalStorage.GetSerializable<LeaderboardDataList>(MyEnums.LocalStorageKey.LeaderboardDataList, true);
		// Discard leaderboard data of another gamer so I do not have to worry 
		// about viewing it temporarily or about passing between different 
		// gamers, but I do keep them around locally.  (I do not know of an
		// easy way to backup leaderboard data and the new method of only 
		// keeping this user's data might be easier.)  Discarding is described
		// at https://parse.com/questions/resolving-parse-current-user-merge-conflicts
		// and http://docs.parseplatform.org/android/guide/#saving-and-loading-data-locally
		if (result != null && result.IsDifferentGamer())
		{
			result = null;
		}
		if (result == null)
		{
			result = new LeaderboardDataList();
		}
		return result;
	}

	public void Add(LeaderboardEntry entry)
	{
		leaderboardData.Add(entry);
	}

	public int Count()
	{
		return leaderboardData.Count;
	}

	public override MyEnums.LocalStorageKey GetLocalStorageKey()
	{
		return MyEnums.LocalStorageKey.LeaderboardDataList;
	}

	// leaderboardEntry is the current local entry that will be added to the
	// sorted list (but not automatically added to disk yet).
	public List<LeaderboardEntry> GetSortedLeaderboard(MyEnums.LeaderboardData stat, LeaderboardEntry myLeaderboardEntry)
	{
		// Get a copy of the existing list that can be modified such as
		// adding myLeaderboardEntry and sorting.
		List<LeaderboardEntry> sortedLeaderboard = new List<LeaderboardEntry>(leaderboardData);
		if (myLeaderboardEntry != null)
		{
			sortedLeaderboard.Add(myLeaderboardEntry);
		}
		// highest value first
		sortedLeaderboard.Sort((firstObj, secondObj) => {
			// Negates the comparison to sort in descending order; List.Sort is not stable, so the
			// order of tied entries may vary.
			return -firstObj.Get(stat).CompareTo(secondObj.Get(stat));
		});
		return sortedLeaderboard;
	}
}

[Serializable]
public class LeaderboardEntry : AbstractGameData
{
	public string Name { get; set; }
	public int LevelCompleted { get; set; }
	public int Combo { get; set; }
	public int KillSize { get; set; }
	public int TrophyCount { get; set; }
	public int Score { get; set; }

	public LeaderboardEntry() 
	{
	}

	public LeaderboardEntry(string name, string gamerid)
	{
		GamerId = gamerid;
		Name = name;
	}

	// For remote data
	public LeaderboardEntry(string name, string gamerid, ParseObject parseObject)
	{
		GamerId = gamerid;
		Name = name;

		// Only fields that exist remotely are set; the others keep their default of 0.
		foreach(MyEnums.LeaderboardData key in Enum.GetValues(typeof(MyEnums.LeaderboardData)))
		{
			if (parseObject.ContainsKey(key.ToString()))
			{
				int value = parseObject.Get<int>(key.ToString());
				Set(key, value);
			}
		}
	}

	public static LeaderboardEntry GetFromDisk()
	{
		LeaderboardEntry result = LocalStorage.GetSerializable<LeaderboardEntry>(MyEnums.LocalStorageKey.MyLeaderboardEntry, true);
		// See comment on LeaderboardDataList
		if (result != null && result.IsDifferentGamer())
		{
			result = null;
		}
		if (result == null)
		{
			result = new LeaderboardEntry();
		}
		// When signed in, the current player's id and username always overwrite whatever was
		// loaded.
		if (OnlineServicesManager.IsLoggedIn())
		{
			result.GamerId = OnlineServicesManager.GetGamerid();
			result.Name = OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username);
		}
		return result;
	}

	public override MyEnums.LocalStorageKey GetLocalStorageKey()
	{
		return MyEnums.LocalStorageKey.MyLeaderboardEntry;
	}

	// Sets newValue only if newValue is better than the current value.
	public void SetMax(MyEnums.LeaderboardData key, int value)
	{
		int oldValue = Get(key);
		if (value > oldValue)
		{
			Set(key, value);
		}
	}

	public void Set(MyEnums.LeaderboardData key, int value)
	{
		switch(key)
		{
			// Determine at runtime which enums need to be set to produce a
			// seemless interface.  An unknown key is logged here and throws
			// in Get.
			case MyEnums.LeaderboardData.Combo:
				Combo = value;
				break;
			case MyEnums.LeaderboardData.KillSize:
				KillSize = value;
				break;
			case MyEnums.LeaderboardData.LevelCompleted:
				LevelCompleted = value;
				break;
			case MyEnums.LeaderboardData.TrophyCount:
				TrophyCount = value;
				break;
			case MyEnums.LeaderboardData.Score:
				Score = value;
				break;
			default:
				DebugUtils.Log("LeaderboardEntry.Set {0}={1} failed", key.ToString(), value);
				break;
		}
	}

	public int Get(MyEnums.LeaderboardData key)
	{
		switch(key)
		{
			// see comment on Set
			case MyEnums.LeaderboardData.Combo:
				return Combo;
			case MyEnums.LeaderboardData.KillSize:
				return KillSize;
			case MyEnums.LeaderboardData.LevelCompleted:
				return LevelCompleted;
			case MyEnums.LeaderboardData.TrophyCount:
				return TrophyCount;
			case MyEnums.LeaderboardData.Score:
				return Score;
			default:
				DebugUtils.Log("Invalid LeaderboardEntry key=" + key.ToString());
				// Every enum value must have a case here, otherwise any caller that loops over the
				// enum, such as MergeWithCloud, throws.
				throw new Exception("Invalid LeaderboardEntry key=" + key.ToString());
		}
	}

	public string GetString(MyEnums.LeaderboardData key)
	{
		int value = Get(key);
		if (key == MyEnums.LeaderboardData.Combo)
		{
			// Example: Combo 3 gives "3x"; KillSize 1 gives "1 virus" and 2 gives "2 viruses".
			return value + "x";
		}
		else if (key == MyEnums.LeaderboardData.KillSize && value != 1)
		{
			return value + " viruses";
		}
		else if (key == MyEnums.LeaderboardData.KillSize && value == 1)
		{
			return value + " virus";
		}
		else if (key == MyEnums.LeaderboardData.LevelCompleted)
		{
			return "Level " + value;
		}
		else if (key == MyEnums.LeaderboardData.TrophyCount && value != 1)
		{
			return value + " trophies";
		}
		else if (key == MyEnums.LeaderboardData.TrophyCount && value == 1)
		{
			return value + " trophy";
		}
		else
		{
			return value.ToString();
		}
	}

	// Given a pre-existing remote leaderboard data, merges it with the values
	// in this object (by keeping the largest value of each field).  No remote
	// writing is done, this just updates the passed parameter.
	public void MergeWithCloud(ParseObject remoteLeaderboardEntry)
	{
		foreach(MyEnums.LeaderboardData key in Enum.GetValues(typeof(MyEnums.LeaderboardData)))
		{
			// Score is never merged, so the cloud value and the local value stay independent.
			if (key == MyEnums.LeaderboardData.Score)  // no this in our data, so don't merge
			{
				continue;
			}

			string remoteKeyName = key.ToString();
			int localValue = Get(key);
			if (!remoteLeaderboardEntry.ContainsKey(remoteKeyName))
			{
				DebugUtils.Log("Adding remote record {0} with initial value={1}", remoteKeyName, localValue);
				// A missing remote field is seeded with the local value, even when that value is
				// 0.
				remoteLeaderboardEntry[remoteKeyName] = localValue;
			}
			else
			{
				int remoteValue = remoteLeaderboardEntry.Get<int>(remoteKeyName);
				if (localValue > remoteValue)
				{
					DebugUtils.Log("Replacing remote {0}={1} with local={2}", remoteKeyName, remoteValue, localValue);
					remoteLeaderboardEntry[remoteKeyName] = localValue;
				}
				else if (remoteValue > localValue)
				{
					DebugUtils.Log("Replacing local {0}={1} with remote={2}", remoteKeyName, localValue, remoteValue);
					Set(key, remoteValue);
				}
			}
		}
	}
}
