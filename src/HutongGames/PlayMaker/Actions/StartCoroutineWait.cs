/*
 * PlayMaker action that starts a named coroutine on a component found by type name on the target
 * object. It passes one argument, picked by the FunctionCall's parameter type. With waitForFinish,
 * it runs a wrapper on that component that yields on the started coroutine and then calls Finish;
 * without it, Finish is called at once. The component found in OnEnter is kept so that OnExit can
 * stop the coroutine by name.
 */
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	
	[ActionCategory(ActionCategory.ScriptControl)]
	[Tooltip("Start a Coroutine in a Behaviour on a Game Object with the option to wait until it is finished. See Unity StartCoroutine docs.")]
	public class StartCoroutineWait : FsmStateAction
	{
		[Tooltip("The game object that owns the Behaviour.")]
		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[Tooltip("The Behaviour that contains the method to start as a coroutine.")]
		[RequiredField]
		[UIHint(UIHint.Behaviour)]
		public FsmString behaviour;
		
		[Tooltip("The name of the coroutine method.")]
		[RequiredField]
		[UIHint(UIHint.Coroutine)]
		public FunctionCall functionCall;
		
		[Tooltip("Stop the coroutine when the state is exited.")]
		public bool stopOnExit;

		[Tooltip("Don't trigger FINISH until the Coroutine is completed.")]
		public bool waitForFinish;

		private MonoBehaviour component;
		
		public override void Reset()
		{
			gameObject = null;
			behaviour = null;
			functionCall = null;
			stopOnExit = false;
			// By default the state does not finish until the coroutine completes.
			waitForFinish = true;
		}
		
		public override void OnEnter()
		{
			var go = Fsm.GetOwnerDefaultTarget(gameObject);
			// With no target, nothing starts and Finish is not called.
			if (go == null)
				return;
			
			// Looked up by type-name string; a component that is not a MonoBehaviour becomes null
			// through the as cast.
			component = go.GetComponent(behaviour.Value) as MonoBehaviour;
			
			if (component == null)
			{
				LogWarning("StartCoroutine: " + go.name + " missing behaviour: " + behaviour.Value);
				return;
			}

			if (waitForFinish)
			{
				// start a wrapper that calls Finish() once the coroutine is done
				component.StartCoroutine(CoroutineWrapper());
			}
			else
			{
				// call Coroutine method without waiting for it to finish
				DoStartCoroutine();
				Finish();				
			}

			
		}

		IEnumerator CoroutineWrapper()
		{
			// Yielding a Coroutine resumes the wrapper only once that coroutine has ended. If
			// DoStartCoroutine returned null, Unity waits one frame and Finish runs then.
			yield return DoStartCoroutine();
			Finish();
		}

		Coroutine DoStartCoroutine()
		{
			// ParameterType is matched as a plain string, and the matching parameter's value is
			// passed as the single argument to the string overload of StartCoroutine.
			switch (functionCall.ParameterType)
			{
			case "None":
				return component.StartCoroutine(functionCall.FunctionName);
				
			case "int":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.IntParameter.Value);
				
			case "float":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.FloatParameter.Value);
				
			case "string":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.StringParameter.Value);
				
			case "bool":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.BoolParameter.Value);
				
			case "Vector2":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.Vector2Parameter.Value);
				
			case "Vector3":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.Vector3Parameter.Value);
				
			case "Rect":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.RectParamater.Value);
				
			case "GameObject":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.GameObjectParameter.Value);
				
			case "Material":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.MaterialParameter.Value);
				
			case "Texture":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.TextureParameter.Value);
				
			case "Quaternion":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.QuaternionParameter.Value);
				
			case "Object":
				return component.StartCoroutine(functionCall.FunctionName, functionCall.ObjectParameter.Value);
	
			}
			// An unlisted parameter type starts nothing.
			return null;
		}

		public override void OnExit()
		{
			if (component == null)
				return;
			
			if (stopOnExit)
			{
				// Stops every coroutine with that name on the component.
				component.StopCoroutine(functionCall.FunctionName);
			}
		}
	}
}
