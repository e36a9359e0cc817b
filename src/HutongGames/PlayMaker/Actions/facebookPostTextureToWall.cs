/*
 * Encodes inputTexture as PNG and uploads it with a POST to "me/photos", then sends failed or
 * success. OnUpdate does nothing; all work happens in OnEnter and the API callback.
 */
using UnityEngine;
using System;
using System.Linq;
using HutongGames.PlayMaker;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookPostTextureToWall : FsmStateAction{
	
	public FsmTexture inputTexture;
	
	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";
	[UIHint(UIHint.Description)]
	public string des2 = "Post custom Texture automatically to TimeLine";
	
	[ActionSection("EVENTS")]
	public FsmEvent success;
	public FsmEvent failed;
	
	/// <summary>
	/// Only ever empty, so the "/picture" test in Callback is always false and any answer without
	/// an error sends success.
	/// </summary>
	private string ApiQuery = string.Empty;
	
	public override void OnEnter(){
		if(FB.IsLoggedIn){
			doPostToWall();
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}
	
	public override void OnUpdate(){
		
	}

	void doPostToWall()
	{

		// as gives null for a texture that is not a Texture2D.
		Texture2D _areaTexture = inputTexture.Value as Texture2D; // Image to Texture
		byte[] _areaTextureBytes = _areaTexture.EncodeToPNG();

		WWWForm wwwForm = new WWWForm();
		// The PNG bytes are sent as form field "image" with a fixed file name.
		wwwForm.AddBinaryData("image", _areaTextureBytes, "myCustomScreenshot.png");
		
		FB.API("me/photos", Facebook.HttpMethod.POST, Callback, wwwForm);
	}
	
	void Callback(FBResult result)
	{

			// No event specified = end; otherwise one of them is sent.
			if(success == null && failed == null) {
				Finish();
			}

		
		if (!string.IsNullOrEmpty(result.Error))
		{
			
			Fsm.Event(failed);
			
		}else if (!ApiQuery.Contains("/picture"))
		{
			
			Fsm.Event(success);
			
		}
	}
}
}
