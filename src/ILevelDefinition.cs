/*
 * Hooks for each step of a level, from setting up the board before fade-in to the coroutine run
 * once the level is completed.
 */
using System.Collections;

public interface ILevelDefinition
{
	int LevelNum { get; }
	void BeforeFadeIn();
	void AfterFadeIn();
	void AfterGo();
	void AfterPillAdded(Pill pill);
	void AfterGameboardChanged();
	void AfterGameboardCompletionSequence();
	IEnumerator AfterLevelCompletionSequence();
}
