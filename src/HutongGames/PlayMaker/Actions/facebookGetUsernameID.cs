/*
 * Fetches "/me" and stores the user's name, id and the current access token in variables. Both
 * fields are read from the answer before the error check. success is sent only when the name and
 * the id are both present. Without a login only a warning is logged.
 */
using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;
using Facebook;
using Facebook.MiniJSON;


namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookGetUsernameID : FsmStateAction{
	
	[ActionSection("INFORMATION")]
	[UIHint(UIHint.Description)]
	public string infoPreview;
	
	[UIHint(UIHint.Variable)]
	public FsmString storeUserName;

	[UIHint(UIHint.Variable)]
	public FsmString storeUserID;

	[UIHint(UIHint.Variable)]
	public FsmString storeTokenKey;
	
	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";
	
	[ActionSection("EVENTS")]
	
	public FsmEvent success;
	public FsmEvent failed;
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
		string UserName = null;
		string UserID  = null;


		// Both fields are read before checking the error; a missing key leaves its field null.
		var dict = Json.Deserialize(result.Text) as IDictionary;
		UserName = dict != null && dict.Contains("name") ? dict["name"].ToString() : null;
		UserID = dict != null && dict.Contains("id") ? dict["id"].ToString() : null;
		
		if(result.Error != null){
			
			Debug.Log("Error Response:\n" + result.Error);
			if(failed != null){
				Fsm.Event(failed);
			}
		}else if(UserName == null){
			Debug.Log("Getting UserName Failed");
			if(failed != null){
				Fsm.Event(failed);
			}
		}else if(success != null && UserID != null && UserName != null) {
			storeUserName.Value = UserName;
			storeUserID.Value = UserID;
			// The token is read when the callback runs, not when the request was sent.
			storeTokenKey.Value = FB.AccessToken;
			// The preview shows the name and the id on two lines.
			infoPreview = UserName +"\n"+ UserID;
			Fsm.Event(success);

		}
		else if(failed != null){
			Fsm.Event(failed);
		}
		
		//No event specified = end
		if(success == null && failed == null) {
			
			Finish();
		}
	}
}
}
