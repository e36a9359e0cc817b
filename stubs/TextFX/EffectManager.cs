// Stand-in for the TextFX plug-in: EffectManager, a text animation. Nothing is drawn: PlayAnimation
// waits its delay, "plays" for one second by Time.time, then calls its onFinish.
using System;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	private const float ANIMATION_SECONDS = 1f;

	private float endTime;
	private Action onFinish;

	public string Text { get; set; }

	/// <summary>
	/// True from PlayAnimation, its delay included, until the animation ends or is reset.
	/// </summary>
	public bool Playing { get; private set; }

	public void ResetAnimation()
	{
		Playing = false;
		onFinish = null;
	}

	public void PlayAnimation(float delay = 0f, Action onFinish = null)
	{
		Playing = true;
		endTime = Time.time + delay + ANIMATION_SECONDS;
		this.onFinish = onFinish;
	}

	private void Update()
	{
		if (!Playing || Time.time < endTime)
			return;
		Playing = false;
		Action finished = onFinish;
		onFinish = null;
		if (finished != null)
			finished();
	}
}
