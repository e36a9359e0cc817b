/*
 * Takes a screenshot through a screenshotAction component added to the owner, then sends success
 * or failed. OnEnter gets the owner and calls screenshotHelper, which adds the component by name
 * and starts doTakeScreenshot. OnUpdate polls the component each frame until isWorking is false.
 * On success it copies the picture into storeScreenshot and previewTexture; otherwise it sends
 * failed.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookPostScreenshot : FsmStateAction{
	
	[RequiredField]
	public FsmOwnerDefault gameObject;
	
	[UIHint(UIHint.Description)]
	public string des1 = "Use this only when user is Logged-In successfully";
	[UIHint(UIHint.Description)]
	public string des2 = "Post only Screenshot automatically to TimeLine";
	
	[ActionSection("RESULT")]
	[UIHint(UIHint.Variable)]
	public FsmTexture storeScreenshot;
	
	[ActionSection("PREVIEW")]
	public Texture2D previewTexture;
	[UIHint(UIHint.Description)]
	public string des3 = "Just for previewing the captured Screenshot";
	
	[ActionSection("EVENTS")]
	[RequiredField]
	public FsmEvent success;
	[RequiredField]
	public FsmEvent failed;
	
	
	private GameObject go;
	private Component addedComponent;

	/// <summary>
	/// A null owner, or no login, leaves the action running with nothing to do.
	/// </summary>
	public override void OnEnter(){
		go = null;
		if(FB.IsLoggedIn){
			go = Fsm.GetOwnerDefaultTarget(gameObject);
			
			if (go == null)
			{
				return;
			}
			screenshotHelper();
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}
	public override void OnUpdate(){
		// Null when OnEnter found no owner or no login, so polling does nothing.
		if (go == null)
		{
			return;
		}
		// Nothing happens until the component exists and reports that it has stopped working.
		if(go.GetComponent<screenshotAction>() != null &&go.GetComponent<screenshotAction>().isWorking == false){
			if( go.GetComponent<screenshotAction>().isSuccess == true){
				storeScreenshot.Value = go.GetComponent<screenshotAction>().picture;
				previewTexture =  go.GetComponent<screenshotAction>().picture;
				Fsm.Event(success);
			}else{
				Fsm.Event(failed);
			}
		}
	}

	private void screenshotHelper()
	{
		// The component is added by its type name and fetched again by type on the next line.
		addedComponent = go.AddComponent("screenshotAction");
		go.GetComponent<screenshotAction>().doTakeScreenshot();
		if (addedComponent == null)
		{
			LogError("Can't add component: " );
			return;
		}
	}
}
}
