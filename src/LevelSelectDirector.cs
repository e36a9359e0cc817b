using System.Collections;
using UnityEngine;

public class LevelSelectDirector : MonoBehaviour
{
	public GameObject levelSelectPanel;
	public RateUsDialog rateUsDialog;
	public FollowUsDialog followUsDialog;

	private IEnumerator Start()
	{
		// At most one prompt, rate-us first; otherwise the level select panel.
		if (rateUsDialog.ShouldShow())
		{
			rateUsDialog.Show();
		}
		else if (followUsDialog.ShouldShow())
		{
			followUsDialog.Show();
		}
		else
		{
			ShowLevelSelectPanel();
		}

		NewAchievements.instance.CheckChapterAchievements();
		// Saves the chapter trophy with those given after the last game's score.
		PlayerGameData.instance.GetTrophyCollection().SaveToDisk(true);
		yield return StartCoroutine(NewAchievements.instance.ShowChapterAchievementsCo());
	}

	public void ShowLevelSelectPanel()
	{
		levelSelectPanel.SetActive(true);
		rateUsDialog.gameObject.SetActive(false);
		followUsDialog.gameObject.SetActive(false);
	}

	public void LevelButtonClicked(int levelNum)
	{
		GameSceneDirector.LevelNum = levelNum;
		Application.LoadLevel((int)MyEnums.Scene.Game);
	}
}
