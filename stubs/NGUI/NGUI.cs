// Stand-in for the NGUI plug-in: the widgets the scripts set (labels, sprites, sliders) keep their
// values; a slider runs its onChange delegates when its value changes. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text;
}

public class UISprite : MonoBehaviour
{
	public float alpha = 1f;
	public string spriteName;
}

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	private float current;

	/// <summary>
	/// Kept within 0..1; a different value runs every onChange delegate.
	/// </summary>
	public float value
	{
		get { return current; }
		set
		{
			float clamped = Math.Clamp(value, 0f, 1f);
			if (clamped == current)
				return;
			current = clamped;
			foreach (EventDelegate callback in onChange.ToArray())
				callback.Execute();
		}
	}
}

public class EventDelegate
{
	private Action callback;

	public EventDelegate(Action callback)
	{
		this.callback = callback;
	}

	public static void Add(List<EventDelegate> list, Action callback)
	{
		list.Add(new EventDelegate(callback));
	}

	public void Execute()
	{
		callback();
	}
}

/// <summary>
/// Plays a UI animation when clicked; here only enabled is used.
/// </summary>
public class UIPlayAnimation : MonoBehaviour
{
}
