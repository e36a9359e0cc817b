/*
 * Opens the app-request dialog so the player can invite friends, limited to the group chosen in
 * sendTo, and reports how many recipients were picked. OnEnter fills in a title and message when
 * they are null and maps sendTo to a JSON filter array. CallAppRequestAsFriendSelector then parses
 * that filter and calls FB.AppRequest with Callback. Callback stores the recipient count in
 * invitationsHaveSent and sends success or cancelled. ApiQuery is only ever string.Empty, so its
 * "/picture" test in Callback is always false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Get Facebook USER ID")]
public class facebookInviteFriend : FsmStateAction{
	
	/// <summary>
	/// Each of the three values selects one filter string below.
	/// </summary>
	public showUp.theOptions sendTo;
	private string FriendSelectorFilters;
	
	/// <summary>
	/// JSON array text; "[\"all\"]" parses into a one-item list holding "all".
	/// </summary>
	private string allFilter = "[\"all\"]";
	private string appUsersFilter = "[\"app_users\"]";
	private string appNonUsersFilter = "[\"app_non_users\"]";
	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";
	[ActionSection("SETTINGS")]
	public FsmString FriendSelectorTitle    = "Join me";
	public FsmString FriendSelectorMessage  = "This is an awesome game";
	public FsmInt maxSelection = 1;
	private string FriendSelectorData      = "{}";
	/// <summary>
	/// Empty, so the to argument is null; a value like "1,2" would split into two ids.
	/// </summary>
	private string FriendSelectorExcludeIds = string.Empty;
	
	[ActionSection("EVENTS")]
	[RequiredField]
	public FsmEvent success;
	[RequiredField]
	public FsmEvent failed;
	[RequiredField]
	public FsmEvent cancelled;
	[ActionSection("REPORT")]
	[UIHint(UIHint.Variable)]
	public FsmInt invitationsHaveSent;

	private string ApiQuery = string.Empty;
	
	public override void OnEnter(){
		if(FB.IsLoggedIn){

			if (FriendSelectorTitle.Value == null) 
			{
				// Only null gets this fallback; an empty string is kept as it is.
				FriendSelectorTitle.Value = "Join me";
			}
			
			if (FriendSelectorMessage.Value == null) 
			{
				FriendSelectorMessage.Value = "have a look";
			}

			if(sendTo == showUp.theOptions.All){
				FriendSelectorFilters = allFilter;
			}
			if(sendTo == showUp.theOptions.AppUsers){
				FriendSelectorFilters = appUsersFilter;
			}
			if(sendTo == showUp.theOptions.AppNonUser){
				FriendSelectorFilters = appNonUsersFilter;
			}
			
			CallAppRequestAsFriendSelector();
			
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}
	
	private void CallAppRequestAsFriendSelector()
	{
		// Only positive values are kept here; zero or negative values leave the limit unset.
		int? maxRecipients = null;
		if (maxSelection.Value > 0)
		{
			try
			{
				maxRecipients = maxSelection.Value;
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}
		}
		
		string[] to = FriendSelectorExcludeIds == string.Empty ? null : FriendSelectorExcludeIds.Split(',');
		
		List<object> filters = null;
		if (!string.IsNullOrEmpty(FriendSelectorFilters))
		{
			try
			{
				// A result that is not a JSON array becomes null through as, so no filter is sent.
				filters = Json.Deserialize(FriendSelectorFilters) as List<object>;
			}
			catch
			{
				throw new Exception("JSON Parse error");
			}
		}
		// Arguments in order: message, no direct recipients, filters, excluded ids, max
		// recipients, data, title, callback.
		FB.AppRequest(
			FriendSelectorMessage.Value,
			null,
			filters,
			to,
			maxRecipients,
			FriendSelectorData,
			FriendSelectorTitle.Value,
			Callback
			);
		
	}
	/// <summary>
	/// An error sends failed alone; otherwise success when the answer names recipients, and
	/// cancelled when it names none.
	/// </summary>
	private void Callback(FBResult result) {
		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.Log("Error Response:\n" + result.Error);
			if(failed != null){
				Fsm.Event(failed);
			}
			return;
		}

		// A cancelled dialog answers without a "to" list, which counts as no recipients.
		if(result != null)
		{
			var responseObject = Json.Deserialize(result.Text) as Dictionary<string, object>;
			object to = null;
			if(responseObject != null) responseObject.TryGetValue("to", out to);
			// An answer with "to":["1","2"] gives a count of 2; a missing or non-list value counts
			// as 0.
			IEnumerable<object> recipients = to as IEnumerable<object> ?? new List<object>();
			invitationsHaveSent.Value = recipients.Count();

			// With recipients but no success event, no event is sent.
			if(!ApiQuery.Contains("/picture") && recipients.Count() > 0 && success!= null){
				Fsm.Event(success);

			}
			if(recipients.Count() < 1)
			{
				Fsm.Event(cancelled);

			}
		}
	}

	/// <summary>
	/// Sends ApiQuery as a GET and routes the answer to the same Callback.
	/// </summary>
	private void CallFBAPI()
	{
		FB.API(ApiQuery, Facebook.HttpMethod.GET, Callback);
	}
}
}
