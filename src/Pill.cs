/*
 * Drives a two-block pill piece. It tracks rotation as one of four orientations and mirrors it in
 * a 2x2 color grid used for collision checks. Awake links both PillHalf children back to this
 * holder with destroy callbacks, so Init, which sets colors and resets rotation, must run after
 * Awake. When either half is destroyed, the other half goes to the gameboard as a split piece
 * unless it is already scored, and the whole pill object is destroyed.
 */
using UnityEngine;
using System;

public class Pill : GameboardItemHolder 
{
	private Animator anim;
	private Transform blocksGameObject;
	public enum Orientation
	{
		West = 0,  // the first half is to the left of the second half
		North = 1,
		East = 2,
		South = 3
	}
	public Orientation orientation;

	private MyEnums.BlockColor color1;
	private MyEnums.BlockColor color2;

	/// <summary>
	/// First index is column and second is row, with [0,1] above [0,0]; each orientation fills
	/// exactly two cells and leaves the others None.
	/// </summary>
	private MyEnums.BlockColor[,] colors;
	/// <summary>
	/// Scratch grid so CanRotate can test the next layout without changing colors.
	/// </summary>
	private MyEnums.BlockColor[,] colorsTmp;

	private PillHalf block1;
	private PillHalf block2;
	
	private int MAX_PIECE_SIZE = 2;

	void Awake()
	{
		anim = GetComponentInChildren<Animator>();
		blocksGameObject = transform.Find("Blocks");
		colors = new MyEnums.BlockColor[MAX_PIECE_SIZE, MAX_PIECE_SIZE];
		colorsTmp = new MyEnums.BlockColor[MAX_PIECE_SIZE, MAX_PIECE_SIZE];
		block1 = blocksGameObject.Find("Block1").GetComponent<PillHalf>();
		block2 = blocksGameObject.Find("Block2").GetComponent<PillHalf>();
		block1.setGameboardItemHolder(this);
		block2.setGameboardItemHolder(this);
		block1.setDestroyFunction(Block1DestroyFunction);
		block2.setDestroyFunction(Block2DestroyFunction);
	}

	public void Init(MyEnums.BlockColor color1, MyEnums.BlockColor color2)
	{
		orientation = Orientation.West;  // start horizontal with color1 on left
		this.color1 = color1;
		this.color2 = color2;

		colors[0, 0] = color1;
		colors[1, 0] = color2;
		colors[0, 1] = MyEnums.BlockColor.None;
		colors[1, 1] = MyEnums.BlockColor.None;

		blocksGameObject.rotation = Quaternion.identity;
		blocksGameObject.localPosition = Vector3.zero;

		block1.setColor(color1);
		block2.setColor(color2);
	}

	public MyEnums.BlockColor[,] getColors()
	{
		return colors;
	}

	public PillHalf GetBlock1()
	{
		return block1;
	}

	public PillHalf GetBlock2()
	{
		return block2;
	}

	// West = 0, then North, East, South
	public void DoRotation()
	{
		MasterAudio.PlaySoundAndForget("Pill Rotate");

		// Wraps South back to West, so the cycle repeats: East (2) becomes South (3), and South
		// becomes West (0).
		if (orientation >= Orientation.South)
		{
			orientation = Orientation.West;
		}
		else
		{
			orientation ++;
		}

		// Update pill array:  color1 on left or top, color2 on right or bottom
		colors[0,0] = MyEnums.BlockColor.None;
		colors[0,1] = MyEnums.BlockColor.None;
		colors[1,0] = MyEnums.BlockColor.None;
		colors[1,1] = MyEnums.BlockColor.None;
		if (orientation == Orientation.West)
		{
			colors[0,0] = color1;
			colors[1,0] = color2;
		}
		else if (orientation == Orientation.North)
		{
			colors[0,1] = color1;
			colors[0,0] = color2;
		}
		else if (orientation == Orientation.East)
		{
			colors[1,0] = color1;
			colors[0,0] = color2;
		}
		else if (orientation == Orientation.South)
		{
			colors[0,0] = color1;
			colors[0,1] = color2;
		}

		RunAnimation();  
	}	

	private void RunAnimation()
	{
		anim.SetTrigger(orientation.ToString());
	}

	public void SetLanded()
	{
		anim.SetTrigger("Landed");
	}

	public bool CanRotate(int columnOfLeft)
	{
		colorsTmp[0,0] = colors[0,0];
		colorsTmp[0,1] = colors[0,1];
		colorsTmp[1,0] = colors[1,0];
		colorsTmp[1,1] = colors[1,1];

		// Builds the layout DoRotation would produce. A horizontal pill moves its left half up to
		// [0,1] and its right half to [0,0]; a vertical pill moves its top half to [1,0]. For
		// example, West with color1 at [0,0] and color2 at [1,0] becomes color2 at [0,0] and
		// color1 at [0,1], the North layout.
		if (colorsTmp[1,0] != MyEnums.BlockColor.None)	
		{
			colorsTmp[0,1] = colorsTmp[0,0];
			colorsTmp[0,0] = colorsTmp[1,0];
			colorsTmp[1,0] = MyEnums.BlockColor.None;
		}
		else
		{
			colorsTmp[1,0] = colorsTmp[0,1];
			colorsTmp[0,1] = MyEnums.BlockColor.None;
		}

		// Checks the predicted grid at the pill's world y and the caller's left column; a
		// collision blocks the rotation.
		if (CollisionChecker.checkCollision(transform.position.y, columnOfLeft, colorsTmp))
		{
			return false;
		}

		return true;
	}

	public void SetVisible(bool isVisible)
	{
		if (block1 != null)
		{
			block1.SetVisible(isVisible);
		}

		if (block2 != null)
		{
			block2.SetVisible(isVisible);
		}
	}

	// callback function to destroy the other block also
	// called by Block1 or Block2
	private void Block1DestroyFunction()
	{
		// Check score flag first: a half that is already scored is not split off.
		if (!block2.IsScoreFlag())
		{
			Gameboard.instance.AddSplitPill(block2);
		}
		Destroy(gameObject);
	}
	private void Block2DestroyFunction()
	{
		if (!block1.IsScoreFlag())
		{
			Gameboard.instance.AddSplitPill(block1);
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// Unlike the per-half callbacks, this destroys the pill without splitting off either half.
	/// </summary>
	public Action getDestroyFunction()
	{
		return () =>
		{
			Destroy(gameObject);
		};
	}
}
