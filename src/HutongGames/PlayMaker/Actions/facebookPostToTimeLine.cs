/*
 * Opens the feed dialog with a link, link text, message and image, then maps its result to failed,
 * cancelled or success. The link points to the app page with a challenge_brag parameter. The
 * action finishes itself only when success and failed are both unset.
 */
using UnityEngine;
using System;
using System.Linq;
using HutongGames.PlayMaker;
using Facebook;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookPostToTimeLine : FsmStateAction{
	
	
	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";
	[RequiredField]
	[ActionSection("EVENTS")]
	public FsmEvent success;
	[RequiredField]
	public FsmEvent failed;
	public FsmEvent cancelled;
	[ActionSection("INFORMATION")]
	public FsmString message     = "Post message";
	/// <summary>
	/// Default image address; the feed call passes it as the picture argument.
	/// </summary>
	public FsmString imgURL      = "http://upload.wikimedia.org/wikipedia/en/4/4a/Unity_3D_logo.png";
	public FsmString linkText    = "Check it out. Unbelievable!";
	/// <summary>
	/// Only ever empty, so the "/picture" test in getReport is always false.
	/// </summary>
	private string ApiQuery = string.Empty;
	
	public override void OnEnter(){
		if(FB.IsLoggedIn){
			CallFBFeed();
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}

	private void CallFBFeed()
	{
// parameter: toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, actionName, actionLink, reference, properties, callback 
		
		FB.Feed(String.Empty,"http://apps.facebook.com/" + FB.AppId + "/?challenge_brag=" + (FB.IsLoggedIn ? FB.UserId : "guest"),
			        linkText.Value,message.Value,String.Empty,imgURL.Value,String.Empty,String.Empty,String.Empty,String.Empty,null,getReport);
	}
	
	private void getReport(FBResult result)
	{
		Debug.Log(result.Text);

		// An error comes first; after that, any answer text containing "cancelled" counts as a
		// cancel.
		if (!string.IsNullOrEmpty(result.Error))
		{
			Debug.Log("Error Response:\n" + result.Error);
			if(failed != null){
				Fsm.Event(failed);
			}

		}
		else if(result.Text.Contains("cancelled")){
			
			if(cancelled != null){
				Fsm.Event(cancelled);
			}
			
		}
		
		else if (!ApiQuery.Contains("/picture")) 
		{
			
			Debug.Log("Success Post to TimeLine");
			if(success != null){
				
				Fsm.Event(success);
			}
		}
		
		//No event specified = end
		if(success == null && failed == null) {
			
			Finish();
		}
	}
	
	
	/// <summary>
	/// Sends ApiQuery as a GET and passes the answer to getReport.
	/// </summary>
	private void CallFBAPI()
	{
		FB.API(ApiQuery, Facebook.HttpMethod.GET, getReport);
	}

	
}
}
