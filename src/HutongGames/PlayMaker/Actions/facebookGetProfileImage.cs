/*
 * Downloads a user's large profile picture into a texture variable. OnEnter builds the Graph
 * picture url from userID and starts a WWW download. OnUpdate polls it each frame, copying the
 * error and progress, and once progress reaches 1 it stores the texture and sends isDone or
 * isError. A null userID returns early, so the first update reports "WWW Object is Null!" and
 * finishes without an event.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
public class facebookGetProfileImage : FsmStateAction
{
	
	[RequiredField]
	public FsmString userID ;
	[UIHint(UIHint.Description)]
	public string url = "Require user ID";
	string scheme = "https";
	string graphHost = "://graph.facebook.com/";
	string pictureQuery = "/picture?type=large";

	
	[Tooltip("Gets a Texture from the url.")]
	[ActionSection("Results")]
	[UIHint(UIHint.Variable)]
	public FsmTexture storeTexture;
	
	[Tooltip("Error message if there was an error during the download.")]
	[UIHint(UIHint.Variable)]
	public FsmString errorString;

	[Tooltip("How far the download progressed (0-1).")]
	[UIHint(UIHint.Variable)]
	public FsmFloat progress;
	
	[Tooltip("Event to send when the data has finished loading (progress = 1).")]
	[ActionSection("Events")]
	public FsmEvent isDone;
	
	[Tooltip("Event to send if there was an error.")]
	public FsmEvent isError;

	
	private WWW wwwObject;
	
	
	public override void OnEnter()
	{
		wwwObject = null;
		if(userID.Value == null){
			return;
		}
		url = scheme + graphHost+ userID.Value + pictureQuery;
		
		if (string.IsNullOrEmpty(url))
		{
			Finish();
			return;
		}
		
		wwwObject = new WWW(url);
	}
	
	public override void OnUpdate()
	{
		if (wwwObject == null)
		{
			errorString.Value = "WWW Object is Null!";
			Finish();
			return;
		}
		
		errorString.Value = wwwObject.error;
		
		// The error is checked before progress, so a failed download stops here and sends isError.
		if(!string.IsNullOrEmpty( wwwObject.error))
		{
			Finish ();
			Fsm.Event(isError);
			return;
		
		}
		progress.Value = wwwObject.progress;
		
		// Exact float equality, so the texture is read only when progress is exactly 1.
		if (progress.Value.Equals(1f))
		{
			storeTexture.Value = wwwObject.texture;
			errorString.Value = wwwObject.error;
			
			Fsm.Event(string.IsNullOrEmpty(errorString.Value) ? isDone : isError);
			
			Finish();
		}
	}
	
}
}
