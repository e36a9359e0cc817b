using System;
using UnityEngine;

/// <summary>
/// Anything that takes a cell on the board. Its cell is its rounded position: x is the column and
/// y is the row.
/// </summary>
public class GameboardItem : MonoBehaviour
{
	public MyEnums.BlockColor color;
	private bool scoreFlag;
	private GameboardItemHolder gameboardItemHolder;
	private Action destroyFunction;

	public int getColumn()
	{
		return Mathf.RoundToInt(transform.position.x);
	}

	public int getRow()
	{
		return Mathf.RoundToInt(transform.position.y);
	}

	// True only when the flag was not yet set.
	public virtual bool SetScoreFlag()
	{
		if (scoreFlag)
		{
			return false;
		}
		scoreFlag = true;
		return true;
	}

	public void ClearScoreFlag()
	{
		scoreFlag = false;
	}

	public bool IsScoreFlag()
	{
		return scoreFlag;
	}

	public void setGameboardItemHolder(GameboardItemHolder holder)
	{
		gameboardItemHolder = holder;
	}

	public void setDestroyFunction(Action destroyFunction)
	{
		this.destroyFunction = destroyFunction;
	}

	public void SetVisible(bool isVisible)
	{
		GetComponent<SpriteRenderer>().enabled = isVisible;
	}

	// Runs the destroy function, or destroys this object when none is set.
	public void DestroyItem()
	{
		if (destroyFunction != null)
		{
			destroyFunction();
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
