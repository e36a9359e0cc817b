/*
 * Holds the player object, found lazily through instance. Pausing disables the component, which
 * stops its per-frame updates.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
	private static Player _instance;
	public static Player instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<Player>();
			}
			return _instance;
		}
	}

	// Stops the player's control.
	public void SetPaused()
	{
		enabled = false;
	}
}
