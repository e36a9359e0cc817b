using System.Collections.Generic;
using UnityEngine;

public class Gameboard : MonoBehaviour
{
	private static Gameboard _instance;
	public static Gameboard instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<Gameboard>();
			}
			return _instance;
		}
	}

	public const int COLUMNS = 8;
	public const int ROWS = 16;

	private List<GameboardItem> items = new List<GameboardItem>();

	// Cells are read from the items' current positions, since viruses move.
	public bool IsAvailable(int x, int y)
	{
		if (x < 0 || x >= COLUMNS || y < 0 || y >= ROWS)
		{
			return false;
		}
		foreach (GameboardItem item in items)
		{
			if (item != null && item.getColumn() == x && item.getRow() == y)
			{
				return false;
			}
		}
		return true;
	}

	public void Add(GameboardItem item)
	{
		items.Add(item);
	}

	// Takes the item off the board and runs its destroy function.
	public void Remove(GameboardItem item)
	{
		items.Remove(item);
		item.DestroyItem();
	}

	// The half leaves its pill and stays on the board alone.
	public void AddSplitPill(PillHalf half)
	{
		half.transform.parent = transform;
		half.setGameboardItemHolder(null);
		half.setDestroyFunction(() => Destroy(half.gameObject));
		if (!items.Contains(half))
		{
			items.Add(half);
		}
	}
}
