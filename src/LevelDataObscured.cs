/*
 * Holds the results of one level attempt, with gameplay counters and the completion flag kept in
 * obscured types and previous-best values as plain fields.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;  // ObscuredBool, etc.

// Requires plugin https://www.assetstore.unity3d.com/en/#!/content/16532
public class LevelDataObscured
{
	public ObscuredInt level;
	public ObscuredInt score;
	public ObscuredInt comboSize;
	public ObscuredInt comboCount;
	public ObscuredInt consecutiveCombos;
	public ObscuredInt killSize;
	public ObscuredInt killCount;
	public ObscuredBool completed;
	public string gameOverReason;

	public int prevHighScore;
	public int prevStarCount;
	public int newStarCount;
	public bool isSaved;

	public LevelDataObscured(int newLevel)
	{
		// Only level is set here.
		level = newLevel;
	}
}
