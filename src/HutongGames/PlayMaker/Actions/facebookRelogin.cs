/*
 * Logs the user into Facebook again with the public_profile permission when its PlayMaker state is
 * entered, and reports the outcome as an FSM event. OnEnter starts the login, and the asynchronous
 * LoginCallback picks success or failure from the result.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Facebook Actions")]
    public class facebookRelogin : FsmStateAction
    {
        [ActionSection("EVENT")]
        [RequiredField]
        public FsmEvent LogginSuccess;
        [RequiredField]
        public FsmEvent LogginFailed;

        [UIHint(UIHint.Description)]
        public string des1 = "Reloggin user, not working if First Time using App";

        public override void OnEnter()
        {
            CallFBLogin();
        }

        // Actual Function
        public void CallFBLogin()
        {
            FB.Login("public_profile", LoginCallback);
        }

        /// <summary>
        /// An error, or no error while FB.IsLoggedIn is still false, sends LogginFailed; only a
        /// logged-in result sends LogginSuccess.
        /// </summary>
        void LoginCallback(FBResult result)
        {
            if (result.Error != null)
            {
                Debug.Log("Error Response:\n" + result.Error);
                if(LogginFailed != null)
                {
                    Fsm.Event(LogginFailed);
                }
            }
            else if (!FB.IsLoggedIn)
            {
                Debug.Log("Login cancelled by Player");
                if (LogginFailed != null)
                {
                    Fsm.Event(LogginFailed);
                }
            }
            else
            {
                Debug.Log("Login was successful!");
                if (LogginSuccess != null)
                {
                    Fsm.Event(LogginSuccess);
                }

            }
            // The action finishes itself only when neither event is assigned, so otherwise the
            // state stays active until the sent event moves the FSM on.
            if(LogginSuccess == null && LogginFailed == null)
            {
                Finish();
            }

        }
    }
}
