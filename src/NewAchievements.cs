/*
 * Grants trophies and plays a banner animation for each new one. CheckAchievementsCo tests this
 * game's kill, combo, colour and meter counts in a fixed order, waiting for each banner before the
 * next test. Chapter trophies take two steps: CheckChapterAchievements grants and queues them,
 * then ShowChapterAchievementsCo plays the queue, and ClearPendingChapterTrophies empties it.
 * RunTrophyAnimation shows the panel, sets the banner text, triggers the Animator and plays sounds
 * on a fixed timeline.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class NewAchievements : MonoBehaviour {
	private static NewAchievements _instance;
	public static NewAchievements instance {
		get {
			if(_instance == null) {
				// Found by a scene search and cached; it stays unset while none exists.
				_instance = FindObjectOfType<NewAchievements>();
			}
			return _instance;
		}
	}

	public Animator anim;
	public EffectManager effectManager;
	public GameObject panel;

	void Awake() {
		// The panel starts hidden; RunTrophyAnimation shows it and hides it again at the end.
		panel.SetActive(false);
	}

	public void RunTest() {
		StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill3));
	}

	public IEnumerator CheckAchievementsCo() {
		LevelDataObscured levelData = PlayerGameData.instance.GetCurrentLevelData();
		TrophyCollection trophyData = PlayerGameData.instance.GetTrophyCollection();
		ScoreManager scoreManager = ScoreManager.instance;
		// GiveTrophy runs only when the count matches, and the banner plays only if it returns
		// true. Kill counts use ==, so 5 kills can earn Kill5 but not Kill3 or Kill4.
		if (scoreManager.GetKillCount() == 3 && trophyData.GiveTrophy(MyEnums.Trophy.Kill3)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill3));
		}
		if (scoreManager.GetKillCount() == 4 && trophyData.GiveTrophy(MyEnums.Trophy.Kill4)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill4));
		}
		if (scoreManager.GetKillCount() == 5 && trophyData.GiveTrophy(MyEnums.Trophy.Kill5)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill5));
		}
		if (scoreManager.GetKillCount() == 6 && trophyData.GiveTrophy(MyEnums.Trophy.Kill6)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill6));
		}
		if (scoreManager.GetKillCount() == 7 && trophyData.GiveTrophy(MyEnums.Trophy.Kill7)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill7));
		}
		if (scoreManager.GetKillCount() == 8 && trophyData.GiveTrophy(MyEnums.Trophy.Kill8)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Kill8));
		}
		if (scoreManager.GetComboSize() == 2 && trophyData.GiveTrophy(MyEnums.Trophy.Combo2x)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Combo2x));
		}
		if (scoreManager.GetComboSize() == 3 && trophyData.GiveTrophy(MyEnums.Trophy.Combo3x)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Combo3x));
		}
		// Combo4x uses >=, so any combo of 4 or more qualifies, while 2x and 3x need exact sizes.
		if (scoreManager.GetComboSize() >= 4 && trophyData.GiveTrophy(MyEnums.Trophy.Combo4x)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Combo4x));
		}
		if ((int)levelData.consecutiveCombos == 2 && trophyData.GiveTrophy(MyEnums.Trophy.RepeatCombo2)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.RepeatCombo2));
		}
		if ((int)levelData.consecutiveCombos >= 3 && trophyData.GiveTrophy(MyEnums.Trophy.RepeatCombo3)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.RepeatCombo3));
		}
		// This count comes from PlayerGameData, not from this game's ScoreManager.
		if (PlayerGameData.instance.GetTotalComboMeterMaxCount() >= 10 && trophyData.GiveTrophy(MyEnums.Trophy.FillErUp)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.FillErUp));
		}
		if (scoreManager.GetColorKillCount(MyEnums.BlockColor.Blue) >= 5 && trophyData.GiveTrophy(MyEnums.Trophy.KillBlue)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.KillBlue));
		}
		if (scoreManager.GetColorKillCount(MyEnums.BlockColor.Green) >= 6 && trophyData.GiveTrophy(MyEnums.Trophy.KillGreen)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.KillGreen));
		}
		if (scoreManager.GetNumColorsKilled() >= 3 && trophyData.GiveTrophy(MyEnums.Trophy.Rainbow)) {
			yield return StartCoroutine(RunTrophyAnimation(MyEnums.Trophy.Rainbow));
		}
	}

	private List<MyEnums.Trophy> pendingChapterTrophies;
	public void CheckChapterAchievements() {
		// Recreated on each check, which drops any queued trophy not yet shown.
		pendingChapterTrophies = new List<MyEnums.Trophy>();

		LevelDataList levelDataList = PlayerGameData.instance.GetLevelDataList();
		TrophyCollection trophyData = PlayerGameData.instance.GetTrophyCollection();
		int unlockedLevel = levelDataList.GetUnlockedLevel();
		int maxChapterNum = ChapterDefinitions.GetChapterForLevel(unlockedLevel).ChapterNum;

		// Example: if the highest unlocked level lies in chapter 3, chapters from FIRST_CHAPTER to
		// 3 are checked. HasTrophy is tested first, so IsAllThreeStars is only evaluated while
		// ChapterStars is not held.
		for (int chapterNum = ChapterDefinitions.FIRST_CHAPTER; chapterNum <= maxChapterNum; chapterNum++) {
			if (!trophyData.HasTrophy(MyEnums.Trophy.ChapterStars) && IsAllThreeStars(chapterNum)) {
				pendingChapterTrophies.Add(MyEnums.Trophy.ChapterStars);
				trophyData.GiveTrophy(MyEnums.Trophy.ChapterStars);
			}
		}
	}

	private bool IsAllThreeStars(int chapterNum) {
		LevelDataList levelDataList = PlayerGameData.instance.GetLevelDataList();
		ChapterDefinitions.Chapter chapter = ChapterDefinitions.GetChapter(chapterNum);

		for (int levelNum = chapter.FirstLevel; levelNum <= chapter.LastLevel; levelNum++) {
			// Missing level data counts as fewer than three stars, so one such level fails the
			// whole chapter.
			LevelData levelData = levelDataList.GetLevelData(levelNum, false);
			if (levelData == null || levelData.stars < 3) {
				return false;
			}
		}

		return true;
	}

	public IEnumerator ShowChapterAchievementsCo() {
		// CheckChapterAchievements or ClearPendingChapterTrophies must have run first; before that
		// the list is null.
		foreach (MyEnums.Trophy trophy in pendingChapterTrophies) {
			yield return StartCoroutine(RunTrophyAnimation(trophy));
		}
	}

	public void ClearPendingChapterTrophies() {
		pendingChapterTrophies = new List<MyEnums.Trophy>();
	}

	public IEnumerator RunTrophyAnimation(MyEnums.Trophy trophy) {
		panel.SetActive(true);
		// Example: for Kill3 the banner reads "New Trophy" on one line and GetTitle's text on the
		// next.
		effectManager.Text = "New Trophy\n" + MyEnums.MyExtensions.GetTitle(trophy);
		effectManager.ResetAnimation();
		anim.SetTrigger("Run");
		MasterAudio.PlaySoundAndForget("Wipe");
		// Timeline: wipe sound, then 0.4 s to the text effect, 0.2 s to the unlock-sound check,
		// 2.1 s to a second wipe and 0.7 s until the panel hides, 3.4 s per trophy in all.
		yield return new WaitForSeconds(0.4f);
		effectManager.PlayAnimation(0);
		yield return new WaitForSeconds(0.2f);
		// The unlock sound plays only while pendingChapterTrophies is null, that is, before
		// CheckChapterAchievements or ClearPendingChapterTrophies has ever run on this object.
		if (pendingChapterTrophies == null) {
			MasterAudio.PlaySoundAndForget("Unlock Trophy");
		}
		yield return new WaitForSeconds(2.1f);
		MasterAudio.PlaySoundAndForget("Wipe");
		yield return new WaitForSeconds(0.7f);
		panel.SetActive(false);
	}
}
