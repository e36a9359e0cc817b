using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Sets or toggle the visibility on a game object and its children.")]
	public class SetChildVisibility : FsmStateAction
	{

		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[Tooltip("Should the object visibility be toggled?\nHas priority over the 'visible' setting")]
		public FsmBool toggle;

		[Tooltip("Should the object be set to visible or invisible?")]
		public FsmBool visible;
		
		[Tooltip("Resets to the initial visibility once\nit leaves the state")]
		public bool resetOnExit;
		public bool recursive;

		private bool initialVisibility;
		public override void Reset()
		{
			gameObject = null;
			toggle = false;
			visible = false;
			// reset activation once it leaves the state
			resetOnExit = true;
			initialVisibility = false;
			recursive = true;
		}
		
		public override void OnEnter()
		{
			// get the game object
			if(gameObject.OwnerOption == OwnerDefaultOption.UseOwner)
				DoSetVisibility(Owner);
			else
				DoSetVisibility(gameObject.GameObject.Value);
			
			Finish();
		}
		
		/// <summary>
		/// A null target does nothing, and the action has still finished because OnEnter calls
		/// Finish regardless.
		/// </summary>
		private void DoSetVisibility(GameObject go)
		{

			if (go == null) {
				return;
			}

		
			// GetComponentsInChildren includes the object's own Renderer, so with recursive set
			// the parent gets the same value a second time; a toggle skips it there.
			var allChildrenRenderer = go.GetComponentsInChildren<Renderer>();
			var shouldChangeParent = go.GetComponent<Renderer>() != null;

			// The value saved here is the one OnExit restores, and it is read before any change is
			// made.
			if (shouldChangeParent) {
				// The enabled flag, not whether a camera draws it, so an enabled renderer that is
				// off-screen is saved as true.
				initialVisibility = go.renderer.enabled;
			}else{
				initialVisibility = false;
			}
			

			if (!toggle.Value) {
				// NOT Toggle, set visibility
				if (shouldChangeParent) {
					go.renderer.enabled = visible.Value;
				}
				
				if (recursive) {
					foreach (Renderer rend in allChildrenRenderer) {
						rend.enabled = visible.Value;
					}
				}

				return;
			}

			// Toggle
			if (shouldChangeParent) {
				// Toggling flips the parent only; children are still set from 'visible', not
				// flipped.
				go.renderer.enabled = !go.renderer.enabled;
			}
			if (recursive) {
				foreach (Renderer rend in allChildrenRenderer) {
					if (rend.gameObject != go) rend.enabled = visible.Value;
				}
			}
		}
		
		public override void OnExit()
		{
			if (resetOnExit)
			{
				ResetVisibility();
			}
		}
		
		
		/// <summary>
		/// Only the root renderer is restored; children keep what this action gave them.
		/// </summary>
		private void ResetVisibility()
		{
			// get the game object
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null && go.renderer != null) {
				go.renderer.enabled = initialVisibility;
			}
		}
	}
}
