using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;
using Facebook;
using Facebook.MiniJSON;


namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookGetUserName : FsmStateAction{
	
	[ActionSection("INFORMATION")]
	[UIHint(UIHint.Description)]
	public string infoPreview;
	
	[UIHint(UIHint.Variable)]
	public FsmString storeUserName;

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
	
	/// <summary>
	/// Same flow as the user ID action but reads "name" from /me.
	/// </summary>
	private void parseUserInfo(FBResult result)
	{
		string UserName = null;
		
		
		// Parsing comes before the error check; an error body without "name" leaves UserName null.
		var dict = Json.Deserialize(result.Text) as IDictionary;
		UserName = dict != null && dict.Contains("name") ? dict["name"].ToString() : null;
		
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
		}else{
			// storeUserName is written before success is sent, so listeners on that event see
			// the new name.
			storeUserName.Value = UserName;
			infoPreview = UserName;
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
