using UnityEngine;
using System;
using System.Collections;
/// <summary>
/// Enemy cell that loses armour when scored and, once its counter action is charged, can move to a
/// free neighbouring square and, if canDuplicate is set, leave a copy in its old square.
/// </summary>
public class Virus : GameboardItem 
{
	public Sprite[] altHealthSprites;
	public Sprite sporeSprite;
	private Sprite defaultSprite;
	public int armor;
	private bool killFlag;
	private static float MOVE_TIME = 0.4f;

	// Counter-measures
	private int counterActionLevel;  // 0 = not started, 1 .. counterActionTrigger
	private int counterActionTrigger;  // 0 = no counterAction
	public bool isMotile;
	public bool canDuplicate;
	public enum CounterDirection
	{
		/// <summary>
		/// North, East, South and West come first, then the diagonals, so (start + i) % 8 walks
		/// through all eight.
		/// </summary>
		North = 0,  // Nice trick to let us compute vector for a direction!  
		East = 1,
		South = 2,
		West = 3,
		NorthEast = 4,
		SouthEast = 5,
		SouthWest = 6,
		NorthWest = 7,
	}

	// Use this for initialization
	void Start () 
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();   
		defaultSprite = spriteRenderer.sprite;
	}

	public bool IsKilled()
	{
		return killFlag;
	}

	public bool CounterActionStarted()
	{
		return counterActionTrigger > 0 && counterActionLevel > 0;
	}

	public bool CounterActionTriggered()
	{
		return counterActionTrigger > 0 && counterActionLevel == counterActionTrigger;
	}

	public void StartCounterAction(int counterActionTrigger)
	{
		// Only viruses that can move or copy themselves ever start charging; other viruses keep
		// trigger 0 and never act.
		if (isMotile || canDuplicate)
		{
			MasterAudio.PlaySoundAndForget("Virus Appear");
			counterActionLevel = 1;
			this.counterActionTrigger = counterActionTrigger;
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			spriteRenderer.sprite = sporeSprite;
			SetSporePulse();
		}
	}

	public void ResetCounterAction()
	{
		counterActionLevel = 0;
		counterActionTrigger = 0;
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if (canDuplicate)
		{
			// A virus that can copy keeps the spore look even when idle.
			spriteRenderer.sprite = sporeSprite;
		}
		else
		{
			spriteRenderer.sprite = defaultSprite;
		}
		SetSporePulse();
	}

	public void ShowSpore()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = sporeSprite;
	}
		
	public override bool SetScoreFlag()
	{
		bool isVirusScored = base.SetScoreFlag();

		if (isVirusScored)  // Got him!  (target virus damaged)
		{
			// Kills only once armour has already reached 0; armour above 0 leaves the virus alive
			// with its score flag set.
			if (armor <= 0)  // Got him right!   (target virus destroyed)
			{
				killFlag = true;
				VirusManager.instance.SetKilled(this, true);  // removes from gameEndConditions and Gameboard
			}
		}

		return isVirusScored;
	}

	// Called when we know a target pill virus has been scored.  Removes the
	// virus ScoreFlag and deals damage.
	public void ApplyArmorDamage()
	{
		ClearScoreFlag();
		// Armour can go below zero; the sprite then stays at the last valid image.
		armor--;
		if (armor >= 0 && armor < altHealthSprites.Length)
		{
			// Show the current armor value.
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			spriteRenderer.sprite = altHealthSprites[armor];
		}
	}

	public void IncreaseCounterAction()
	{
		if (CounterActionStarted())
		{
			counterActionLevel++;
			SetSporePulse();
		}
	}

	private void SetSporePulse()
	{
		Animator animator = GetComponent<Animator>();
		if (counterActionTrigger > 0)
		{
			// counterActionLevel can be 0..counterActionTrigger
			// Pulse scales counterActionLevel to 0..5
			animator.SetInteger("Pulse", Mathf.RoundToInt(5f * counterActionLevel / counterActionTrigger));
		}
		else
		{
			animator.SetInteger("Pulse", 0);
		}
	}

	public bool IsThreatened(Pill pill)
	{
		if (pill == null)
		{
			return false;
		}

		PillHalf[] pillHalf = new PillHalf[] { pill.GetBlock1(), pill.GetBlock2() };

		// Quick exit when neither half shares this virus's colour.
		if (color != pillHalf[0].color && color != pillHalf[1].color)
		{
			return false;
		}

		foreach (PillHalf half in pillHalf)
		{
			int columnDiff = Math.Abs(getColumn() - half.getColumn());
			int rowDiff = Math.Abs(getRow() - half.getRow());

			// rowDiff + columnDiff == 1 means orthogonal neighbours only; diagonal halves do not
			// count.
			if (color == half.color && columnDiff <= 1 && rowDiff <= 1 && rowDiff + columnDiff == 1)
			{
				return true;
			}
		}
		
		return false;
	}

	public IEnumerator ExecuteCounterActionCo()
	{
		if (!CounterActionTriggered())
		{
			yield break;
		}

		DebugUtils.Log("ExecuteCounterActionCo(): Triggered");

		// Select a random 45-degree direction (8 possibilities)
		// Then we'll try to move virus to adjacent square in that direction
		// If not available, try next direction (up to direction+7, a complete circle)
		// If no directions are available, the counter action ends
		bool targetFound = false;
		Vector3 targetPosition = transform.position;  // assume no target at first
		// The random starting direction spreads movement evenly instead of always trying North
		// first.
		int randomDirection = UnityEngine.Random.Range(0, 8);  // upper bound excluded
		for (int i = 0; i <= 7; i++)  // <- this range clocks through all 8 cases
		{
			Vector3 selectedPosition = GetRelativePosition((CounterDirection) ((randomDirection + i) % 8));
			int x = Mathf.RoundToInt(selectedPosition.x);
			int y = Mathf.RoundToInt(selectedPosition.y);
			if (Gameboard.instance.IsAvailable(x, y))
			{
				targetPosition = selectedPosition;
				targetFound = true;
				break;
			}
		}

		if (!targetFound)  // i.e. no position was available or on edge
		{
			ResetCounterAction();
			MasterAudio.PlaySoundAndForget("Virus Appear");
			DebugUtils.Log("ExecuteCounterActionCo(): Did not find target");
			yield break;
		}

		DebugUtils.Log("ExecuteCounterActionCo(): Moving to x={0}, y={1}", targetPosition.x, targetPosition.y);

		// Any claim requires at least one frame to work:
		// https://forum.unity3d.com/threads/solved-two-problems-coroutine-shit-about-waitforseconds-sorry-to-scream.200885/
		yield return 0;

		// The copy is placed at the old square before the move, so that square stays occupied.
		if (canDuplicate)
		{
			MasterAudio.PlaySoundAndForget("Virus Appear");
			Virus newVirus = VirusManager.instance.AddVirus(color, getColumn(), getRow());
			newVirus.ShowSpore();

			yield return new WaitForSeconds(0.2f);
		}

		float elapsedTime = 0f;
		Vector3 startPos = transform.position;

		MasterAudio.PlaySoundAndForget("Virus Move");

		// Lerp over MOVE_TIME seconds; the final assignment below snaps to the exact target
		// because elapsed time rarely lands on MOVE_TIME.
		while (elapsedTime < MOVE_TIME)
		{
			transform.position = Vector3.Lerp(startPos, targetPosition, (elapsedTime / MOVE_TIME));

			elapsedTime += Time.deltaTime;

			yield return null;  // transform.position will be recomputed at next Update
		}

		transform.position = targetPosition;
		MasterAudio.PlaySoundAndForget("Virus Appear", 1f, 1.1f);
		ResetCounterAction();
	}

	private Vector3 GetRelativePosition(CounterDirection direction)
	{
		int vertDisplacement = 0;
		int horizDisplacement = 0;

		// Jeez, is there a more efficient way to say this?
		if (direction == CounterDirection.North || direction == CounterDirection.NorthEast || direction == CounterDirection.NorthWest)
		{
			vertDisplacement = 1;
		}
		else if (direction == CounterDirection.East || direction == CounterDirection.West)
		{
			vertDisplacement = 0;
		}
		else  // direction in (CounterDirection.South, CounterDirection.SouthEast, CounterDirection.SouthWest))
		{
			vertDisplacement = -1;
		}

		if (direction == CounterDirection.West || direction == CounterDirection.NorthWest || direction == CounterDirection.SouthWest)
		{
			horizDisplacement = -1;
		}
		else if (direction == CounterDirection.North || direction == CounterDirection.South)
		{
			horizDisplacement = 0;
		}
		else
		{
			horizDisplacement = 1;
		}

		// Board coordinates: x is the column and y is the row, with rows increasing upward.
		return new Vector3(getColumn() + horizDisplacement, getRow() + vertDisplacement, 0);
	}
}
