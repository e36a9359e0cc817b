// Stand-in for Util, the helper of the Facebook SDK's sample that the game's Facebook actions call:
// logging, and reading friend, score and profile lists out of Graph answers.
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public static class Util
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}

	// friends.data of a /me answer; empty when it has none.
	public static List<object> DeserializeJSONFriends(string response)
	{
		object friends = null;
		var me = Json.Deserialize(response) as Dictionary<string, object>;
		if (me != null)
		{
			me.TryGetValue("friends", out friends);
		}
		return DataOf(friends);
	}

	public static List<object> DeserializeScores(string response)
	{
		return DataOf(Json.Deserialize(response));
	}

	// Holds first_name when the answer has one.
	public static Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		var profile = new Dictionary<string, string>();
		var me = Json.Deserialize(response) as Dictionary<string, object>;
		object firstName;
		if (me != null && me.TryGetValue("first_name", out firstName))
		{
			profile["first_name"] = (string)firstName;
		}
		return profile;
	}

	static List<object> DataOf(object answer)
	{
		var dict = answer as Dictionary<string, object>;
		object data = null;
		if (dict != null)
		{
			dict.TryGetValue("data", out data);
		}
		return data as List<object> ?? new List<object>();
	}
}
