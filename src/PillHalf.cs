/*
 * Sets a pill half's color and shows the sprite at that color's index.
 */
using UnityEngine;

public class PillHalf : GameboardItem 
{
	public Sprite[] blockSprites;

	public void setColor(MyEnums.BlockColor color)
	{
		this.color = color;
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = blockSprites[color.index()];
	}
}
