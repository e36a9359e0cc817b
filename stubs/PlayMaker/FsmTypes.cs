// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): the Fsm variable types, each holding
// a Value and made implicitly from a plain value (FsmString s = "x";), and what actions point at.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class NamedVariable<T>
	{
		public T Value { get; set; }
	}

	public class FsmBool : NamedVariable<bool>
	{
		public static implicit operator FsmBool(bool value)
		{
			return new FsmBool { Value = value };
		}
	}

	public class FsmString : NamedVariable<string>
	{
		public static implicit operator FsmString(string value)
		{
			return new FsmString { Value = value };
		}
	}

	public class FsmInt : NamedVariable<int>
	{
		public static implicit operator FsmInt(int value)
		{
			return new FsmInt { Value = value };
		}
	}

	public class FsmFloat : NamedVariable<float>
	{
		public static implicit operator FsmFloat(float value)
		{
			return new FsmFloat { Value = value };
		}
	}

	public class FsmTexture : NamedVariable<Texture>
	{
		public static implicit operator FsmTexture(Texture value)
		{
			return new FsmTexture { Value = value };
		}
	}

	public class FsmGameObject : NamedVariable<GameObject>
	{
		public static implicit operator FsmGameObject(GameObject value)
		{
			return new FsmGameObject { Value = value };
		}
	}

	public class FsmVector2 : NamedVariable<Vector2>
	{
		public static implicit operator FsmVector2(Vector2 value)
		{
			return new FsmVector2 { Value = value };
		}
	}

	public class FsmVector3 : NamedVariable<Vector3>
	{
		public static implicit operator FsmVector3(Vector3 value)
		{
			return new FsmVector3 { Value = value };
		}
	}

	public class FsmRect : NamedVariable<Rect>
	{
		public static implicit operator FsmRect(Rect value)
		{
			return new FsmRect { Value = value };
		}
	}

	public class FsmMaterial : NamedVariable<Material>
	{
		public static implicit operator FsmMaterial(Material value)
		{
			return new FsmMaterial { Value = value };
		}
	}

	public class FsmQuaternion : NamedVariable<Quaternion>
	{
		public static implicit operator FsmQuaternion(Quaternion value)
		{
			return new FsmQuaternion { Value = value };
		}
	}

	public class FsmObject : NamedVariable<Object>
	{
		public static implicit operator FsmObject(Object value)
		{
			return new FsmObject { Value = value };
		}
	}

	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	/// <summary>
	/// The action's target: the FSM's own object, or GameObject when SpecifyGameObject.
	/// </summary>
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption;
		public FsmGameObject GameObject;
	}

	/// <summary>
	/// A method named on a behaviour; ParameterType ("None", "int", "float", "string", ...) picks
	/// which parameter is passed.
	/// </summary>
	public class FunctionCall
	{
		public string FunctionName;
		public string ParameterType = "None";
		public FsmInt IntParameter;
		public FsmFloat FloatParameter;
		public FsmString StringParameter;
		public FsmBool BoolParameter;
		public FsmVector2 Vector2Parameter;
		public FsmVector3 Vector3Parameter;
		public FsmRect RectParamater;
		public FsmGameObject GameObjectParameter;
		public FsmMaterial MaterialParameter;
		public FsmTexture TextureParameter;
		public FsmQuaternion QuaternionParameter;
		public FsmObject ObjectParameter;
	}
}
