/*
 * PlayMaker action that plays a TextFX EffectManager animation on a target object and finishes the
 * state from the animation's completion callback. The object is activated, the animation is reset
 * and then played after startDelay. When it ends, the object is deactivated if disableOnFinish is
 * set, and Finish is called.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.UnityGUI)]
	[Tooltip("Manages the TextFX Unity Plugin")]
	public class TextFX : FsmStateAction
	{

		[RequiredField]
		[Tooltip("The GameObject containing a TextFX EffectManager.")]
		public FsmOwnerDefault gameObject;

		[Tooltip("Time to delay start of animation.")]
		[HasFloatSlider(0, 5)]
		public FsmFloat startDelay;

		[Tooltip("Should the object be set to inactive when finished?")]
		public FsmBool disableOnFinish;
		
		public override void Reset ()
		{
		   gameObject = null;
		   startDelay = 0f;
		   disableOnFinish = true;
		}

		public override void OnEnter ()
		{
			RunTextFX();
		}
		
		private void RunTextFX(){
			GameObject gameObject = this.gameObject.OwnerOption == OwnerDefaultOption.UseOwner ? Owner : this.gameObject.GameObject.Value;
			if (gameObject == null) {
				// With no target or no EffectManager, Finish is never called and the state stays
				// in this action.
				return;
			}
			EffectManager effectManager = gameObject.GetComponent<EffectManager>();
			if (effectManager == null) {
				return;
			}
			// Activated before playing, so an object left inactive by an earlier finish can run
			// again.
			gameObject.SetActive(true);
			effectManager.ResetAnimation();
			effectManager.PlayAnimation(startDelay.Value, OnFinishedAnimation);
		}
		
		void OnFinishedAnimation() {
			// The target is resolved again here rather than stored, so it follows the field's
			// current value.
			GameObject gameObject = this.gameObject.OwnerOption == OwnerDefaultOption.UseOwner ? Owner : this.gameObject.GameObject.Value;
			if (gameObject == null) {
				return;
			}
			if (disableOnFinish.Value) {
				gameObject.SetActive(false);
			}
			Finish();
		}

	}
}
