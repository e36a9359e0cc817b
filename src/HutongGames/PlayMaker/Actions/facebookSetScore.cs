/*
 * Posts an integer score for the logged-in Facebook user from a PlayMaker state and reports the
 * result as an FSM event. OnEnter checks FB.IsLoggedIn and sends setScore as the "score" field to
 * /me/scores. An anonymous callback then chooses success or failed from the response.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace HutongGames.PlayMaker.Actions
{
    [Tooltip("Require User Loggin with permissions")]
    [ActionCategory("Facebook Actions")]
    public class facebookSetScore : FsmStateAction
    {
        [ActionSection("INFORMATION")]
        public FsmInt setScore;

        [RequiredField]
        [ActionSection("EVENTS")]
        public FsmEvent success;
        [RequiredField]
        public FsmEvent failed;

        [UIHint(UIHint.Description)]
        public string des1 = "Require Logged-In, public_action, logged user only";

        public override void OnEnter()
        {
            // When the user is not logged in, nothing is posted, no event is sent and Finish is
            // not called, so the state stays where it is.
            if (FB.IsLoggedIn)
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                // The FsmInt is sent as decimal text, e.g. 1500 becomes "1500".
                postData["score"] = setScore.Value.ToString();
                FB.API("/me/scores", Facebook.HttpMethod.POST, delegate (FBResult result)
                {
                    string returnText;
                    if (result.Error != null)
                    {
                        returnText = result.Text;
                        Debug.Log(returnText);
                        Fsm.Event(failed);

                    }
                    else
                    {
                        returnText = result.Text;
                        // Only a response body of exactly "true" counts as success; any other text
                        // without an error, such as "false", sends failed.
                        if (returnText == "true")
                        {
                            Fsm.Event(success);
                            Debug.Log(returnText);
                        }
                        else
                        {
                            Fsm.Event(failed);
                            Debug.Log(returnText);
                        }
                        return;
                    }
                }, postData);
            }
            else
            {
                Debug.LogWarning("This action only can be called after Loggin successfully");
            }
        }
    }
}
