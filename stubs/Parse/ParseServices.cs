// Stand-in for the Parse SDK's services that the game calls (ParseFacebookUtils, ParseCloud,
// ParseConfig, ParseAnalytics), answered by the in-memory ParseBackend. Tasks are done at once, or
// faulted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook;

namespace Parse
{
	public static class ParseFacebookUtils
	{
		// Signs in the user linked to this Facebook id, or a new one, once Facebook accepts the token.
		public static Task<ParseUser> LogInAsync(string facebookId, string accessToken, DateTime expiration)
		{
			if (!FacebookStandIn.IsTokenValid(facebookId, accessToken))
			{
				return Task.FromException<ParseUser>(new InvalidOperationException("Facebook refused the access token."));
			}
			string userId;
			ParseUser user;
			if (ParseBackend.FacebookUsers.TryGetValue(facebookId, out userId) && ParseBackend.Table("_User").ContainsKey(userId))
			{
				user = (ParseUser)ParseObject.Load("_User", userId);
			}
			else
			{
				user = new ParseUser();
				user.SaveAsync();
				ParseBackend.FacebookUsers[facebookId] = user.ObjectId;
			}
			ParseUser.CurrentUser = user;
			return Task.FromResult(user);
		}
	}

	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			try
			{
				return Task.FromResult((T)ParseBackend.RunFunction(name, parameters));
			}
			catch (Exception e)
			{
				return Task.FromException<T>(e);
			}
		}
	}

	public class ParseConfig
	{
		readonly Dictionary<string, object> values;

		internal ParseConfig(IDictionary<string, object> values)
		{
			this.values = new Dictionary<string, object>(values);
		}

		// Empty until GetAsync fetches the backend's Config.
		public static ParseConfig CurrentConfig { get; internal set; } = new ParseConfig(new Dictionary<string, object>());

		public static Task<ParseConfig> GetAsync()
		{
			CurrentConfig = new ParseConfig(ParseBackend.Config);
			return Task.FromResult(CurrentConfig);
		}

		// Numbers are converted to T; a missing or unconvertible value gives false and default(T).
		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			object value;
			if (!values.TryGetValue(key, out value))
			{
				return false;
			}
			try
			{
				result = ParseObject.As<T>(value);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public static class ParseAnalytics
	{
		public static Task TrackAppOpenedAsync()
		{
			return TrackEventAsync("AppOpened");
		}

		public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions = null)
		{
			ParseBackend.Events.Add((name, dimensions));
			return Task.CompletedTask;
		}
	}
}
