/*
 * Maps chapters to ranges of ten levels. Chapter n starts at level 1 + (n − 1) × 10 and ends nine
 * levels later, capped at level 40. GetChapterForLevel uses integer division, so levels 1–10 are
 * chapter 1 and level 11 is chapter 2.
 */
using System;

public static class ChapterDefinitions
{
	public const int FIRST_CHAPTER = 1;
	private const int LEVELS_PER_CHAPTER = 10;

	public class Chapter
	{
		public int ChapterNum;
		public int FirstLevel;
		public int LastLevel;
	}

	public static Chapter GetChapter(int chapterNum)
	{
		Chapter chapter = new Chapter();
		chapter.ChapterNum = chapterNum;
		chapter.FirstLevel = LevelDefinitions.FIRST_LEVEL + (chapterNum - FIRST_CHAPTER) * LEVELS_PER_CHAPTER;
		chapter.LastLevel = Math.Min(chapter.FirstLevel + LEVELS_PER_CHAPTER - 1, LevelDefinitions.LAST_LEVEL);
		return chapter;
	}

	public static Chapter GetChapterForLevel(int level)
	{
		return GetChapter(FIRST_CHAPTER + (level - LevelDefinitions.FIRST_LEVEL) / LEVELS_PER_CHAPTER);
	}
}
