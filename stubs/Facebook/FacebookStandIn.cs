// Stand-in for Facebook's servers and dialogs behind the FB stand-in. The host or a test sets the
// account, its friends and the app's scores here; Graph answers are JSON built from them, and what
// the game posts (achievements, photos, feeds, app requests) is kept here to be read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.MiniJSON;

namespace Facebook
{
	public static class FacebookStandIn
	{
		// A feed or app request dialog: what the game asked for and the answer text it got.
		public class Dialog
		{
			public Dictionary<string, object> Request;
			public string Answer;
		}

		public static bool CancelNextLogin;
		public static bool CancelNextDialog;
		// The token checks that the Parse backend and the Graph make fail, as for an expired or
		// foreign token.
		public static bool RefuseToken;
		// Graph answers come a frame later, as over a network, when a test sets this.
		public static bool AnswerGraphLater;

		public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
		public static readonly List<string> Achievements = new List<string>();
		public static readonly List<object> Photos = new List<object>();
		public static readonly List<Dialog> Feeds = new List<Dialog>();
		public static readonly List<Dialog> AppRequests = new List<Dialog>();

		static string accountId;
		static bool signedInHere;
		static readonly List<string> friends = new List<string>();
		// Everyone known by id: name and first name.
		static readonly Dictionary<string, string[]> people = new Dictionary<string, string[]>();
		static long lastId = 100000000000000;

		// signedInOnDevice: a session kept from an earlier start, which FB.Init restores.
		public static void SetAccount(string id, string name, string firstName, bool signedInOnDevice = false)
		{
			accountId = id;
			people[id] = new[] { name, firstName };
			signedInHere = signedInOnDevice;
		}

		public static void AddFriend(string id, string name, string firstName = null)
		{
			people[id] = new[] { name, firstName ?? name.Split(' ')[0] };
			friends.Add(id);
		}

		public static void SetAppScore(string userId, string name, long score)
		{
			if (!people.ContainsKey(userId))
			{
				people[userId] = new[] { name, name.Split(' ')[0] };
			}
			Scores[userId] = score;
		}

		public static void Reset()
		{
			EndSession();
			FB.IsInitialized = false;
			accountId = null;
			CancelNextLogin = CancelNextDialog = RefuseToken = AnswerGraphLater = false;
			friends.Clear();
			people.Clear();
			Scores.Clear();
			Achievements.Clear();
			Photos.Clear();
			Feeds.Clear();
			AppRequests.Clear();
		}

		public static bool IsTokenValid(string facebookId, string token)
		{
			return !RefuseToken && FB.IsLoggedIn && facebookId == FB.UserId && token == FB.AccessToken;
		}

		// The engine's WWW asks here for graph.facebook.com addresses: a known person's picture
		// answers, anything else fails.
		public static string AnswerWww(string url, out string error)
		{
			Match picture = Regex.Match(url, @"graph\.facebook\.com/([^/?]+)/picture");
			error = picture.Success && people.ContainsKey(picture.Groups[1].Value) ? null : "404 Not Found";
			return "";
		}

		internal static void RestoreSession()
		{
			if (signedInHere && accountId != null && !FB.IsLoggedIn)
			{
				StartSession();
			}
		}

		internal static FBResult Login()
		{
			bool cancel = CancelNextLogin || accountId == null;
			CancelNextLogin = false;
			if (cancel)
			{
				return new FBResult("{\"cancelled\":true}", null);
			}
			StartSession();
			return Ok(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", FB.UserId }, { "access_token", FB.AccessToken } });
		}

		internal static void EndSession()
		{
			FB.IsLoggedIn = false;
			FB.UserId = "";
			FB.AccessToken = "";
			signedInHere = false;
		}

		internal static FBResult AnswerApi(string query, HttpMethod method, Dictionary<string, string> form, object posted)
		{
			if (!FB.IsLoggedIn || RefuseToken)
			{
				return Fail("An active access token must be used to query information about the current user.");
			}
			string me = FB.UserId;
			string path = query.TrimStart('/').Split('?')[0].ToLowerInvariant();
			Match limit = Regex.Match(query, @"limit[(=](\d+)");
			int max = limit.Success ? int.Parse(limit.Groups[1].Value) : int.MaxValue;
			string value = null;
			switch (method + " " + path)
			{
				case "GET me":
					Dictionary<string, object> answer = Person(me);
					if (query.Contains("friends"))
					{
						answer["friends"] = Data(friends.Take(max).Select(Person));
					}
					return Ok(answer);
				case "GET me/friends":
					return Ok(Data(friends.Take(max).Select(Person)));
				case "GET me/scores":
					return Ok(Data(Scores.Where(s => s.Key == me).Select(Score)));
				case "GET app/scores":
					return Ok(Data(Scores.OrderByDescending(s => s.Value).Take(max).Select(Score)));
				case "POST me/scores":
					long score;
					if (form == null || !form.TryGetValue("score", out value) || !long.TryParse(value, out score))
					{
						return Fail("(#100) score must be an integer");
					}
					Scores[me] = score;
					return Ok(true);
				case "POST me/achievements":
					if (form == null || !form.TryGetValue("achievement", out value))
					{
						return Fail("(#100) achievement is required");
					}
					Achievements.Add(value);
					return Ok(true);
				case "POST me/photos":
					Photos.Add(posted);
					return Ok(new Dictionary<string, object> { { "id", NewId() } });
			}
			return Fail("Unknown path components: " + query);
		}

		internal static FBResult Feed(Dictionary<string, object> request)
		{
			return ShowDialog(Feeds, request, new Dictionary<string, object> { { "id", FB.UserId + "_" + NewId() } });
		}

		// The player picks the friends named in to, or else every friend not excluded, up to the maximum.
		internal static FBResult AppRequest(Dictionary<string, object> request, string[] to, string[] excludeIds, int? maxRecipients)
		{
			IEnumerable<string> chosen = to ?? friends.Where(id => excludeIds == null || !excludeIds.Contains(id));
			if (maxRecipients > 0)
			{
				chosen = chosen.Take(maxRecipients.Value);
			}
			return ShowDialog(AppRequests, request, new Dictionary<string, object> { { "request", NewId() }, { "to", chosen.ToList() } });
		}

		static FBResult ShowDialog(List<Dialog> kept, Dictionary<string, object> request, Dictionary<string, object> answer)
		{
			if (!FB.IsLoggedIn)
			{
				return Fail("The user is not logged in.");
			}
			string text = CancelNextDialog ? "{\"cancelled\":true}" : Json.Serialize(answer);
			CancelNextDialog = false;
			kept.Add(new Dialog { Request = request, Answer = text });
			return new FBResult(text, null);
		}

		static void StartSession()
		{
			FB.IsLoggedIn = true;
			FB.UserId = accountId;
			FB.AccessToken = Guid.NewGuid().ToString("N");
			signedInHere = true;
		}

		static Dictionary<string, object> Person(string id)
		{
			string[] names = people[id];
			return new Dictionary<string, object> { { "id", id }, { "name", names[0] }, { "first_name", names[1] } };
		}

		static Dictionary<string, object> Score(KeyValuePair<string, long> score)
		{
			var user = new Dictionary<string, object> { { "id", score.Key }, { "name", people[score.Key][0] } };
			return new Dictionary<string, object> { { "score", score.Value }, { "user", user } };
		}

		static Dictionary<string, object> Data(IEnumerable<object> items)
		{
			return new Dictionary<string, object> { { "data", items.ToList() } };
		}

		static FBResult Ok(object answer)
		{
			return new FBResult(Json.Serialize(answer), null);
		}

		static FBResult Fail(string message)
		{
			var error = new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" } };
			return new FBResult(Json.Serialize(new Dictionary<string, object> { { "error", error } }), message);
		}

		static string NewId()
		{
			return (++lastId).ToString();
		}
	}
}
