using UnityEngine;

public static class CollisionChecker
{
	// colors is indexed [column, row] from the piece's lower left cell.
	public static bool checkCollision(float y, int columnOfLeft, MyEnums.BlockColor[,] colors)
	{
		int row = Mathf.RoundToInt(y);
		for (int c = 0; c < colors.GetLength(0); c++)
		{
			for (int r = 0; r < colors.GetLength(1); r++)
			{
				if (colors[c, r] != MyEnums.BlockColor.None && !Gameboard.instance.IsAvailable(columnOfLeft + c, row + r))
				{
					return true;
				}
			}
		}
		return false;
	}
}
