using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;
using Facebook;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Get Facebook USER ID")]
public class facebookGetUserID : FsmStateAction{

	[ActionSection("INFORMATION")]
	[UIHint(UIHint.Description)]
	public string infoPreview;

	[UIHint(UIHint.Variable)]
	public FsmString storeUserID;

	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";

	[ActionSection("EVENTS")]
	public FsmEvent success;
	public FsmEvent failed;

	/// <summary>
	/// Without login no event is sent and the action stays running.
	/// </summary>
	public override void OnEnter(){
		if(FB.IsLoggedIn){
			Debug.Log("LOGGED");
			FB.API("/me", Facebook.HttpMethod.GET, parseUserInfo);
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}

	private void parseUserInfo(FBResult result)
	{
		string UserID = null;


		// The body is parsed even when an error came back; a missing "id" or non-object body
		// leaves UserID null.
		var dict = Json.Deserialize(result.Text) as IDictionary;
		UserID = dict != null && dict.Contains("id") ? dict["id"].ToString() : null;

		if(result.Error != null){

			Debug.Log("Error Response:\n" + result.Error);
			if(failed != null){
				Fsm.Event(failed);
			}
		}else if(UserID == null){
			Debug.Log("Getting UserID Failed");
			if(failed != null){
				Fsm.Event(failed);
			}
		}else{
			// The value is stored before the event, so the next state reads it.
			storeUserID.Value = UserID;
			infoPreview = UserID;
			if(success != null){
				Fsm.Event(success);
			}
		}

		//No event specified = end
		if(success == null && failed == null) {
			
			Finish();
		}
	}
}
}
