using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static MyEnums.BlockColor;

public class BoardTests : GameTest
{
	[Fact]
	public void PillTurnsThroughItsLayoutsBackToWestAndRefusesABlockedTurn()
	{
		StartLevel(1);
		Pill pill = NewPill(Red, Blue, 3, 12);
		// AssertGrid reads [0,0], [1,0], [0,1], [1,1]: West puts Red and Blue side by side, and
		// the next turn stacks them in [0,0] and [0,1], Blue first.
		AssertGrid(pill, Red, Blue, None, None);
		pill.DoRotation();
		AssertGrid(pill, Blue, None, Red, None);
		pill.DoRotation();
		AssertGrid(pill, Blue, Red, None, None);
		pill.DoRotation();
		AssertGrid(pill, Red, None, Blue, None);
		pill.DoRotation();
		Assert.Equal(Pill.Orientation.West, pill.orientation);
		AssertGrid(pill, Red, Blue, None, None);
		Assert.Equal(new[] { "North", "East", "South", "West" }, pill.GetComponentInChildren<Animator>().triggers);
		Assert.True(pill.CanRotate(3));
		// A virus at (3,13) fills a square the turn needs, so the turn is refused and the layout
		// kept.
		VirusManager.instance.AddVirus(Green, 3, 13);
		Assert.False(pill.CanRotate(3));
		AssertGrid(pill, Red, Blue, None, None);
	}

	[Fact]
	public void UprightPillAtTheRightWallCannotTurnFlat()
	{
		StartLevel(1);
		Pill pill = NewPill(Red, Blue, 7, 12);
		Assert.True(pill.CanRotate(7));
		pill.DoRotation();
		// Once upright at column 7, turning flat is expected to fail against the right wall but to
		// fit from column 6.
		Assert.False(pill.CanRotate(7));
		Assert.True(pill.CanRotate(6));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ClearedHalfLeavesItsPartnerOnTheBoardAlone(bool clearFirstHalf)
	{
		StartLevel(1);
		Pill pill = LandPill(Red, Blue, 3, 12);
		PillHalf cleared = clearFirstHalf ? pill.GetBlock1() : pill.GetBlock2();
		PillHalf kept = clearFirstHalf ? pill.GetBlock2() : pill.GetBlock1();
		Gameboard.instance.Remove(cleared);
		// The cleared half's destruction is queued, so one step is needed before it and its pill
		// compare equal to null; the kept half stays on the board in its own square.
		EngineHost.Step();
		Assert.True(pill == null && cleared == null);
		Assert.Same(Gameboard.instance.transform, kept.transform.parent);
		Assert.False(Gameboard.instance.IsAvailable(kept.getColumn(), kept.getRow()));
		Assert.True(Gameboard.instance.IsAvailable(clearFirstHalf ? 3 : 4, 12));
		Gameboard.instance.Remove(kept);
		EngineHost.Step();
		Assert.True(kept == null);
		Assert.True(Gameboard.instance.IsAvailable(clearFirstHalf ? 4 : 3, 12));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ScoredPillIsClearedWholeWithoutASplit(bool clearFirstHalfFirst)
	{
		StartLevel(1);
		Pill pill = LandPill(Red, Red, 3, 12);
		PillHalf first = clearFirstHalfFirst ? pill.GetBlock1() : pill.GetBlock2();
		PillHalf second = clearFirstHalfFirst ? pill.GetBlock2() : pill.GetBlock1();
		// Both halves of a one-colour pill are score-flagged, so whichever goes first the pill is
		// cleared whole and both squares are free after one step.
		first.SetScoreFlag();
		second.SetScoreFlag();
		Gameboard.instance.Remove(first);
		Gameboard.instance.Remove(second);
		EngineHost.Step();
		Assert.True(first == null && second == null);
		Assert.True(Gameboard.instance.IsAvailable(3, 12) && Gameboard.instance.IsAvailable(4, 12));
	}

	[Fact]
	public void ArmouredVirusLosesArmourThenDiesAndIsCountedByColour()
	{
		StartLevel(1);
		int viruses = VirusManager.instance.GetVirusCount();
		Virus virus = VirusManager.instance.AddVirus(Blue, 2, 14);
		// One armour point turns the first score into armour damage: the flag is set but the virus
		// survives, and ApplyArmorDamage clears the flag and shows the first damaged sprite.
		virus.armor = 1;
		Assert.True(virus.SetScoreFlag());
		Assert.False(virus.IsKilled());
		virus.ApplyArmorDamage();
		Assert.False(virus.IsScoreFlag());
		Assert.Same(virus.altHealthSprites[0], virus.GetComponent<SpriteRenderer>().sprite);
		Assert.False(Gameboard.instance.IsAvailable(2, 14));
		// The second score kills it; after the step its square is free, the count is back to its
		// value before AddVirus, and the one kill counts for Blue only.
		Assert.True(virus.SetScoreFlag());
		Assert.True(virus.IsKilled());
		EngineHost.Step();
		Assert.True(virus == null);
		Assert.True(Gameboard.instance.IsAvailable(2, 14));
		Assert.Equal(viruses, VirusManager.instance.GetVirusCount());
		Assert.Equal(1, ScoreManager.instance.GetKillCount());
		Assert.Equal(1, ScoreManager.instance.GetColorKillCount(Blue));
		Assert.Equal(0, ScoreManager.instance.GetColorKillCount(Red));
	}

	[Fact]
	public void VirusScoredTwiceIsKilledOnceAndKillsCountTheirColours()
	{
		StartLevel(1);
		Virus red = VirusManager.instance.AddVirus(Red, 0, 15);
		Assert.True(red.SetScoreFlag());
		// The repeated flag is refused and SetKilled adds no second kill, so red plus green give 2
		// kills in 2 colours.
		Assert.False(red.SetScoreFlag());
		VirusManager.instance.SetKilled(red, true);
		VirusManager.instance.AddVirus(Green, 1, 15).SetScoreFlag();
		Assert.Equal(2, ScoreManager.instance.GetKillCount());
		Assert.Equal(1, ScoreManager.instance.GetColorKillCount(Red));
		Assert.Equal(2, ScoreManager.instance.GetNumColorsKilled());
	}

	[Fact]
	public void ThreatenedVirusChargesThenMovesToAFreeNeighbour()
	{
		StartLevel(1);
		Virus virus = VirusManager.instance.AddVirus(Red, 3, 12);
		virus.isMotile = true;
		EngineHost.Step();
		// The pill's Red half at (3,13) sits beside the Red motile virus, which starts its counter
		// action; it has not triggered after one more pill, and has moved within a second after
		// the next.
		LandPill(Red, Blue, 3, 13);
		Assert.True(virus.CounterActionStarted());
		LandPill(Green, Green, 0, 15);
		Assert.False(virus.CounterActionTriggered());
		LandPill(Green, Green, 6, 15);
		EngineHost.Run(1f);
		int column = virus.getColumn();
		int row = virus.getRow();
		// Distance 1 by the larger axis difference means any of the eight neighbours, diagonals
		// included.
		Assert.Equal(1, Math.Max(Math.Abs(column - 3), Math.Abs(row - 12)));
		Assert.Equal(new Vector3(column, row, 0), virus.transform.position);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<GameboardItem>(), item => item.getColumn() == column && item.getRow() == row);
		Assert.False(virus.CounterActionStarted());
		Assert.Same(Scenes.virusPrefab.GetComponent<SpriteRenderer>().sprite, virus.GetComponent<SpriteRenderer>().sprite);
	}

	[Fact]
	public void DuplicatingVirusLeavesACopyInItsOldSquare()
	{
		StartLevel(1);
		int viruses = VirusManager.instance.GetVirusCount();
		Virus virus = VirusManager.instance.AddVirus(Red, 3, 12);
		virus.canDuplicate = true;
		LandPill(Red, Blue, 3, 13);
		LandPill(Green, Green, 0, 15);
		LandPill(Green, Green, 6, 15);
		EngineHost.Run(1f);
		// Two more viruses: the one added here and the copy left in (3,12), which keeps that
		// square taken.
		Assert.Equal(viruses + 2, VirusManager.instance.GetVirusCount());
		Assert.False(Gameboard.instance.IsAvailable(3, 12));
		Assert.NotEqual(new Vector3(3, 12, 0), virus.transform.position);
	}

	[Fact]
	public void BoxedInVirusResetsItsCounterActionWithoutMoving()
	{
		StartLevel(1);
		Virus virus = VirusManager.instance.AddVirus(Red, 0, 15);
		virus.canDuplicate = true;
		VirusManager.instance.AddVirus(Green, 1, 15);
		int viruses = VirusManager.instance.GetVirusCount();
		// The Red half at (0,14) threatens the corner virus, and with the green virus at (1,15) no
		// neighbour is free, so it neither moves nor copies itself and its action resets.
		LandPill(Red, Blue, 0, 14);
		Assert.True(virus.CounterActionStarted());
		LandPill(Green, Green, 4, 15);
		LandPill(Green, Green, 4, 14);
		EngineHost.Run(1f);
		Assert.Equal(new Vector3(0, 15, 0), virus.transform.position);
		Assert.Equal(viruses, VirusManager.instance.GetVirusCount());
		Assert.False(virus.CounterActionStarted());
	}

	/// <summary>
	/// Red-Red at column 4 is only diagonal; Blue-Red at 3 puts Blue beside the virus and Red
	/// diagonal; Blue-Red at 2 puts Red beside it, but the virus is not motile.
	/// </summary>
	[Theory]
	[InlineData(Red, Red, 4, true)]
	[InlineData(Blue, Red, 3, true)]
	[InlineData(Blue, Red, 2, false)]
	public void VirusIgnoresDiagonalOtherColourPillsAndCannotActUnlessMotile(MyEnums.BlockColor left, MyEnums.BlockColor right, int column, bool isMotile)
	{
		StartLevel(1);
		Virus virus = VirusManager.instance.AddVirus(Red, 3, 12);
		virus.isMotile = isMotile;
		LandPill(left, right, column, 13);
		Assert.False(virus.CounterActionStarted());
	}

	[Fact]
	public void ComboMeterFillsShowsParticlesAndDrainsOneStepAfterThirtySeconds()
	{
		StartLevel(1);
		ComboMeter meter = Find<ComboMeter>();
		meter.Initialize(5, false);
		// With a maximum of 5, two combos fill 2/5 = 0.4 (40%) and light only particle 3; at 0.2
		// only particle 1 is lit, so the lit index is the fill times 10 minus 1.
		meter.AddCombo(2);
		EngineHost.Run(3f);
		Assert.Equal(0.4f, meter.meterBar.value, 3);
		Assert.Equal("Combo Boost 40%", meter.label.text);
		Assert.Equal(new[] { 3 }, PlayingParticles(meter));
		// Still 0.4 at 31 s, one step lower at 36 s, then no further drain over the next 40 s.
		EngineHost.Run(28f);
		Assert.Equal(0.4f, meter.meterBar.value, 3);
		EngineHost.Run(5f);
		Assert.Equal(0.2f, meter.meterBar.value, 3);
		Assert.Equal("Combo Boost 20%", meter.label.text);
		Assert.Equal(new[] { 1 }, PlayingParticles(meter));
		EngineHost.Run(40f);
		Assert.Equal(0.2f, meter.meterBar.value, 3);
		Assert.Equal(new[] { 1 }, PlayingParticles(meter));
	}

	[Fact]
	public void ComboMeterMaxIsCountedOncePerInitialize()
	{
		StartLevel(1);
		ComboMeter meter = Find<ComboMeter>();
		meter.Initialize(5, false);
		// 7 + 1 overshoots 5: the bar stops at 1 with particle 9 lit and counts one max; after a
		// new Initialize, reaching 5 counts again.
		meter.AddCombo(7);
		meter.AddCombo(1);
		EngineHost.Run(3f);
		Assert.Equal(1f, meter.meterBar.value, 3);
		Assert.Equal(new[] { 9 }, PlayingParticles(meter));
		Assert.Equal(1, PlayerGameData.instance.GetTotalComboMeterMaxCount());
		meter.Initialize(5, false);
		meter.AddCombo(5);
		Assert.Equal(2, PlayerGameData.instance.GetTotalComboMeterMaxCount());
	}

	[Fact]
	public void FixedComboMeterCountsItsValueAndNeverDrains()
	{
		StartLevel(1);
		ComboMeter meter = Find<ComboMeter>();
		meter.Initialize(5, true);
		meter.AddCombo(2);
		// A fixed meter labels the count as 2 of 5 and keeps 0.4 through 40 s.
		EngineHost.Run(40f);
		Assert.Equal(0.4f, meter.meterBar.value, 3);
		Assert.Equal("Combo Boost: 2 of 5", meter.label.text);
	}

	[Theory]
	[InlineData(1, "COMBO")]
	[InlineData(2, "DOUBLE COMBO")]
	[InlineData(3, "TRIPLE COMBO")]
	[InlineData(4, "4x COMBO")]
	public void ComboBannerShowsItsSizeThenHidesAfterOnePointFourSeconds(int comboSize, string text)
	{
		StartLevel(1);
		ComboFX fx = Find<ComboFX>();
		fx.StartCoroutine(fx.RunAnimation(100, comboSize));
		Assert.Equal(text, fx.GetComponentInChildren<TextMesh>().text);
		Assert.Contains("Run", fx.GetComponentInChildren<Animator>().triggers);
		Assert.All(fx.GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.isPlaying));
		// The Combo sound has played by 0.35 s; the banner is still shown at 1.35 s and hidden by
		// 1.45 s.
		EngineHost.Run(0.35f);
		Assert.Equal("Combo", MasterAudio.PlayedSounds.Last());
		EngineHost.Run(1f);
		Assert.True(fx.gameObject.activeSelf);
		EngineHost.Run(0.1f);
		Assert.False(fx.gameObject.activeSelf);
	}

	private static Pill NewPill(MyEnums.BlockColor left, MyEnums.BlockColor right, int column, int row)
	{
		GameObject obj = UnityEngine.Object.Instantiate(Scenes.pillPrefab);
		obj.transform.position = new Vector3(column, row, 0);
		// Instantiate copies the prefab's own active flag, so the pill is placed first and then
		// activated before Init colours it.
		obj.SetActive(true);
		Pill pill = obj.GetComponent<Pill>();
		pill.Init(left, right);
		return pill;
	}

	private static Pill LandPill(MyEnums.BlockColor left, MyEnums.BlockColor right, int column, int row)
	{
		Pill pill = NewPill(left, right, column, row);
		Gameboard.instance.Add(pill.GetBlock1());
		Gameboard.instance.Add(pill.GetBlock2());
		GameSceneDirector.instance.AfterPillAdded(pill);
		return pill;
	}

	private static void AssertGrid(Pill pill, params MyEnums.BlockColor[] cells)
	{
		MyEnums.BlockColor[,] colors = pill.getColors();
		Assert.Equal(cells, new[] { colors[0, 0], colors[1, 0], colors[0, 1], colors[1, 1] });
	}

	private static int[] PlayingParticles(ComboMeter meter)
	{
		return Enumerable.Range(0, 10).Where(i => meter.particleList[i].gameObject.activeSelf && meter.particleList[i].isPlaying).ToArray();
	}
}
