using UnityEngine;

/// <summary>
/// A title screen bug, killed when its button is pressed.
/// </summary>
public class BugAnimations : MonoBehaviour
{
	public void KillAnimation()
	{
		GetComponent<Animator>().SetTrigger("Kill");
	}

	public void Resurrect()
	{
		GetComponent<Animator>().SetTrigger("Resurrect");
	}
}
