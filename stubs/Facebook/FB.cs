// Stand-in for the Facebook Unity SDK: FB, FBResult and the Facebook delegates as the game's scripts
// call them. Each call but Init answers at once, from the account, friends and scores set in FacebookStandIn;
// Graph calls answer a frame later when a test sets FacebookStandIn.AnswerGraphLater.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST
	}
}

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	public static bool IsInitialized { get; internal set; }
	public static bool IsLoggedIn { get; internal set; }
	public static string UserId { get; internal set; } = "";
	public static string AccessToken { get; internal set; } = "";
	public static string AppId { get { return "400000000000001"; } }

	// The SDK answers a moment later, as it loads on a device; a session kept on this device from
	// an earlier start comes back then.
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
	{
		EngineHost.After(0.5f, () =>
		{
			IsInitialized = true;
			FacebookStandIn.RestoreSession();
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		});
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		Reply(callback, FacebookStandIn.Login());
	}

	public static void Logout()
	{
		FacebookStandIn.EndSession();
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		ReplyGraph(callback, FacebookStandIn.AnswerApi(query, method, formData, formData));
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm form)
	{
		ReplyGraph(callback, FacebookStandIn.AnswerApi(query, method, null, form));
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
		string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties,
		FacebookDelegate callback)
	{
		var request = new Dictionary<string, object>
		{
			{ "to", toId }, { "link", link }, { "name", linkName }, { "caption", linkCaption }, { "description", linkDescription },
			{ "picture", picture }, { "source", mediaSource }, { "action_name", actionName }, { "action_link", actionLink },
			{ "ref", reference }, { "properties", properties }
		};
		Reply(callback, FacebookStandIn.Feed(request));
	}

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients,
		string data, string title, FacebookDelegate callback)
	{
		var request = new Dictionary<string, object>
		{
			{ "message", message }, { "to", to }, { "filters", filters }, { "exclude_ids", excludeIds },
			{ "max_recipients", maxRecipients }, { "data", data }, { "title", title }
		};
		Reply(callback, FacebookStandIn.AppRequest(request, to, excludeIds, maxRecipients));
	}

	static void ReplyGraph(FacebookDelegate callback, FBResult result)
	{
		if (FacebookStandIn.AnswerGraphLater)
		{
			EngineHost.After(0f, () => Reply(callback, result));
		}
		else
		{
			Reply(callback, result);
		}
	}

	static void Reply(FacebookDelegate callback, FBResult result)
	{
		if (callback != null)
		{
			callback(result);
		}
	}
}
