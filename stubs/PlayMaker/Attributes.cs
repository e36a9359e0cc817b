// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker): the editor's attributes on actions.
// They only describe fields for the editor, so they keep nothing.
using System;

namespace HutongGames.PlayMaker
{
	public enum ActionCategory
	{
		GameObject,
		ScriptControl,
		UnityGUI
	}

	public enum UIHint
	{
		Behaviour,
		Coroutine,
		Description,
		Variable
	}

	public class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(ActionCategory category)
		{
		}

		public ActionCategoryAttribute(string category)
		{
		}
	}

	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
		}
	}

	/// <summary>
	/// Not an attribute. facebookSetScore aliases Tooltip to TooltipAttribute, and the compiler calls
	/// [Tooltip] ambiguous when both names find that attribute; this type is found before the alias,
	/// so TooltipAttribute alone answers [Tooltip] in every action.
	/// </summary>
	internal static class Tooltip
	{
	}

	public class RequiredFieldAttribute : Attribute
	{
	}

	public class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint)
		{
		}
	}

	public class ActionSectionAttribute : Attribute
	{
		public ActionSectionAttribute(string section)
		{
		}
	}

	public class HasFloatSliderAttribute : Attribute
	{
		public HasFloatSliderAttribute(float min, float max)
		{
		}
	}

	public class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type)
		{
		}
	}
}
