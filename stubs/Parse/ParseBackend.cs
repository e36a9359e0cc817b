// Stand-in for the game's Parse server: one in-memory store shared by every client in the process,
// with the game's two cloud functions. The host or a test sets Config and reads Objects,
// FacebookUsers and Events; Reset clears it all, with the client's current user and config.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Parse
{
	public static class ParseBackend
	{
		// Class name -> object id -> saved fields. Saved objects appear as pointers: a ParseObject
		// with only its ClassName and ObjectId.
		public static readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> Objects =
			new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
		// Facebook id -> object id of the user it signs in.
		public static readonly Dictionary<string, string> FacebookUsers = new Dictionary<string, string>();
		public static readonly Dictionary<string, object> Config = new Dictionary<string, object>();
		// TrackAppOpenedAsync is kept as "AppOpened" with no dimensions.
		public static readonly List<(string Name, IDictionary<string, string> Dimensions)> Events =
			new List<(string Name, IDictionary<string, string> Dimensions)>();

		static long lastId;

		public static void Reset()
		{
			Objects.Clear();
			FacebookUsers.Clear();
			Config.Clear();
			Events.Clear();
			ParseUser.CurrentUser = null;
			ParseConfig.CurrentConfig = new ParseConfig(Config);
		}

		internal static Dictionary<string, Dictionary<string, object>> Table(string className)
		{
			Dictionary<string, Dictionary<string, object>> table;
			if (!Objects.TryGetValue(className, out table))
			{
				table = Objects[className] = new Dictionary<string, Dictionary<string, object>>();
			}
			return table;
		}

		internal static string NewId()
		{
			return "P" + (++lastId).ToString("D9");
		}

		// The cloud code: the LevelData (with a score field for levelNum) or LeaderboardEntry objects
		// whose FB_userid is in friendList, as {"leaderboard": [objects]}.
		internal static object RunFunction(string name, IDictionary<string, object> parameters)
		{
			string className = name == "levelLeaderboard" ? "LevelData" : name == "friendsLeaderboard" ? "LeaderboardEntry" : null;
			if (className == null)
			{
				throw new InvalidOperationException("Invalid function: " + name);
			}
			string scoreField = className == "LevelData" ? "Level" + Convert.ToInt32(parameters["levelNum"]) + "_score" : null;
			var friends = new HashSet<string>();
			foreach (object id in (IEnumerable)parameters["friendList"])
			{
				friends.Add(id.ToString());
			}
			var found = new List<object>();
			foreach (KeyValuePair<string, Dictionary<string, object>> saved in Table(className))
			{
				object facebookId;
				if (saved.Value.TryGetValue("FB_userid", out facebookId) && facebookId != null && friends.Contains(facebookId.ToString())
					&& (scoreField == null || saved.Value.ContainsKey(scoreField)))
				{
					found.Add(ParseObject.Load(className, saved.Key));
				}
			}
			return new Dictionary<string, object> { { "leaderboard", found } };
		}
	}
}
