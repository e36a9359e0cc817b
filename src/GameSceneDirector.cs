/*
 * Coordinates one game scene. It forwards lifecycle callbacks from a PlayMaker state machine to
 * the current level definition, sends named events to that machine from buttons and game code, and
 * binds three volume sliders to MasterAudio. The level is chosen through static properties set
 * before the scene loads. Start either takes the ILevelDefinition from an object tagged
 * LevelDefinition or creates one from TrainingLevel and LevelNum. BeforeFadeIn must run before the
 * game-over, scoring and logging methods, because it sets the start time and fetches the per-game
 * data they read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using UnityEngine;

public class GameSceneDirector : MonoBehaviour
{
    private static GameSceneDirector _instance;
    public static GameSceneDirector instance {
        get {
			if (_instance == null)
				_instance = FindObjectOfType<GameSceneDirector>();
			return _instance;
        }
    }

	/// <summary>
	/// These are static, so values set before this scene loads are still there when Start reads
	/// TrainingLevel and LevelNum.
	/// </summary>
	public static bool IsTraining { get; set; }
	public static string TrainingLevel { get; set; }
	public static int LevelNum { get; set; }
    public static ILevelDefinition CurrentLevel { get; set; }

    private PlayMakerFSM fsm;
    public UISlider musicSlider;
    public UISlider critterFxSlider;
    public UISlider soundFxSlider;
	public UILabel levelUI;
	public UILabel gameOverReasonUI;
	public UILabel constraintNormal;
	public GameObject touchControls;
	public EffectManager constraintStartNotification;
	public EffectManager constraintWarning;
	public EffectManager constraintWarningShadow;

	private LevelDataObscured currentLevelData;
	private DateTime gameStartTime;
	private bool incrementedGameCount;
    /// <summary>
    /// In the editor, a non-negative value replaces LevelNum when no level was chosen, that is,
    /// when LevelNum is 0.
    /// </summary>
    [Range (-1, 40)] [SerializeField] private int debugLevel;

    // ======================================================================
    // MonoBehaviour
    // ======================================================================

	private void Awake()
	{
		// Caps rendering at 45 frames per second. vSync is switched off because a non-zero
		// vSyncCount makes Unity ignore targetFrameRate.
		Application.targetFrameRate = 45;
		QualitySettings.vSyncCount = 0;
        fsm = GetComponent<PlayMakerFSM>();

		levelUI.text = "Level: 0";
		// Passing null hides the start notification and all three constraint labels.
		SetLevelConstraint( null );
        gameOverReasonUI.gameObject.SetActive( false );

		if ( Application.isEditor && debugLevel >= 0 && LevelNum == 0 )
			LevelNum = debugLevel;
	}

	private void Start()
	{
        musicSlider.value = MasterAudio.PlaylistMasterVolume;
        soundFxSlider.value = MasterAudio.MasterVolumeLevel;
        critterFxSlider.value = MasterAudio.GrabBusByName( "Critters" ).volume;

        EventDelegate.Add( musicSlider.onChange, OnMusicVolumeChanged );
        EventDelegate.Add( soundFxSlider.onChange, OnFxVolumeChanged );
        EventDelegate.Add( critterFxSlider.onChange, OnCritterVolumeChanged );

        GameObject levelDefinitionObj = GameObject.FindGameObjectWithTag( "LevelDefinition" );
        // With no tagged object in the scene, the level is built from the static selection. With
        // one, its own LevelNum overwrites the static value.
        if ( levelDefinitionObj == null )
            CurrentLevel = LevelDefinitions.CreateInstance( TrainingLevel, LevelNum );
        else
        {
            CurrentLevel = levelDefinitionObj.GetComponent( typeof ( ILevelDefinition ) ) as ILevelDefinition;
            LevelNum = CurrentLevel.LevelNum;
        }
    }
    
    // ======================================================================
    // Public Methods
    // ======================================================================

    public void SetLevelText(string levelTxt)
	{
		levelUI.text = levelTxt;
	}

    public void SetLevelText(int level)
    {
        levelUI.text = "Level: " + level;
    }

    public void SetLevelConstraint(string constraintTxt, bool isCritical = false)
    {
		// A warning that is still playing, or any critical call, is reset first so that a new
		// warning restarts its animation.
		if ( constraintWarning.Playing || isCritical ) {
			constraintWarning.ResetAnimation();
			constraintWarningShadow.ResetAnimation();
		}

		if ( !string.IsNullOrEmpty( constraintTxt ) ) {
            constraintStartNotification.gameObject.SetActive( true );
            constraintStartNotification.Text = constraintTxt;
        }
        else {
            constraintStartNotification.gameObject.SetActive( false );
            constraintStartNotification.Text = string.Empty;
        }

		// Three outcomes: critical text shows the animated warning and its shadow, normal text
		// shows the plain label, and null or empty text hides all three.
		if ( isCritical && !string.IsNullOrEmpty( constraintTxt ) )
		{
			constraintWarning.gameObject.SetActive( true );
			constraintWarningShadow.gameObject.SetActive( true );
			constraintNormal.gameObject.SetActive( false );
			constraintWarning.Text = constraintTxt;
			constraintWarningShadow.Text = constraintTxt;
			constraintWarning.PlayAnimation();
			constraintWarningShadow.PlayAnimation();
		}
		else if ( !isCritical && !string.IsNullOrEmpty( constraintTxt ) )
		{
			constraintWarning.gameObject.SetActive( false );
			constraintWarningShadow.gameObject.SetActive( false );
			constraintNormal.gameObject.SetActive( true );
			constraintNormal.text = constraintTxt;
		}
		else
		{
			constraintWarning.gameObject.SetActive( false );
			constraintWarningShadow.gameObject.SetActive( false );
			constraintNormal.gameObject.SetActive( false );
		}
    }

    public void BeforeFadeIn()
    {
		// Reset for each game so that AfterScoreSequence raises the play count at most once per
		// game.
		incrementedGameCount = false;
        gameStartTime = DateTime.Now;
		// This per-game data is read later by GameOver, TriggerGameOver and AfterScoreSequence.
		currentLevelData = PlayerGameData.instance.StartNewGame( LevelNum );
		ScoreManager.instance.BeforeFadeIn( currentLevelData );

		// Numbered levels are reported by number. Below FIRST_LEVEL the training name is reported
		// instead, and nothing is reported when that name is null.
		if ( CurrentLevel.LevelNum >= LevelDefinitions.FIRST_LEVEL )
			AnalyticsManager.instance.PlayLevel( CurrentLevel.LevelNum.ToString() );
		else if ( TrainingLevel != null )
			AnalyticsManager.instance.PlayLevel( TrainingLevel );

		CurrentLevel.BeforeFadeIn();
	}

	public void AfterFadeIn()
    {
        CurrentLevel.AfterFadeIn();
    }

    public void AfterGoSequence()
    {
        CurrentLevel.AfterGo();
    }

    public void AfterPillAdded( Pill pill )
    {
        CurrentLevel.AfterPillAdded( pill );
    }

    public void AfterGameboardChanged()
    {
        CurrentLevel.AfterGameboardChanged();
    }

    public void AfterGameboardCompletionSequence()
    {
        CurrentLevel.AfterGameboardCompletionSequence();
    }

    public IEnumerator AfterLevelCompletionSequence()
    {
        // Logging waits until the level's own completion coroutine has finished.
        yield return StartCoroutine( CurrentLevel.AfterLevelCompletionSequence() );

		LogGame();
    }

    public void GameOver()
	{
		// The reason shown here is the one TriggerGameOver stored before sending the Game Over
		// event.
		if ( !string.IsNullOrEmpty( currentLevelData.gameOverReason ) )
		{
			gameOverReasonUI.text = currentLevelData.gameOverReason;
			gameOverReasonUI.gameObject.SetActive( true );
		}

		LogGame( true );
    }

    public void LogGame( bool isGameOver = false )
    {
        int newStarCount = PlayerGameData.instance.GetCurrentLevelData().newStarCount;
        // Elapsed ticks divided by TicksPerSecond (10,000,000) give whole seconds, so 95,000,000
        // ticks are logged as 9.
        var gameSpan = DateTime.Now.Ticks - gameStartTime.Ticks;
        long gameSeconds = gameSpan / TimeSpan.TicksPerSecond;
        AnalyticsManager.instance.GameFinished( gameSeconds, LevelNum, newStarCount, isGameOver );
    }

    public void StartPlaylist( string name = "Main Playlist", bool isShuffle = false, float fadeTime = 3f )
    {
        PlaylistController.InstanceByName( "PlaylistController" ).isShuffle = isShuffle;
        MasterAudio.ChangePlaylistByName( name, true );
        // With a positive fade time, the playlists are first set silent and then faded up to full
        // volume over fadeTime. With 0 they jump straight to full volume.
        if ( fadeTime > 0 )
            MasterAudio.FadeAllPlaylistsToVolume( 0, 0f );
        MasterAudio.FadeAllPlaylistsToVolume( 1, fadeTime );
    }

    // ======================================================================
    // Trigger Methods
    // ======================================================================

    public void TriggerGoSequence()
    {
        fsm.SendEvent( "Go" );
    }

    public void TriggerSpawn()
    {
        fsm.SendEvent( "Spawn" );
    }

    public void TriggerGameboardCompleted()
    {
        fsm.SendEvent( "Gameboard Completed" );
    }

    public void TriggerLevelCompleted()
	{
		fsm.SendEvent( "Level Completed" );
    }

    public void TriggerGameOver( string reason )
    {
        // Pauses the player and stores the reason that GameOver displays later.
        Player.instance.SetPaused();
		currentLevelData.gameOverReason = reason;
		fsm.SendEvent( "Game Over" );
    }

	public IEnumerator AfterScoreSequence()
	{
		if ( !IsTraining )
		{
			yield return StartCoroutine( NewAchievements.instance.CheckAchievementsCo() );

			// The play count rises only after more than three kills or at least one new trophy,
			// and only once per game. Training games skip both this and the achievement check.
			if ( !incrementedGameCount && ( currentLevelData.killCount > 3 || PlayerGameData.instance.GetTrophyCollection().GetNewTrophyCount() > 0 ) )
			{
				PlayerGameData.instance.IncrementPlayCount();
				incrementedGameCount = true;
			}
		}
    }

    // ======================================================================
    public void QuitButtonPressed()
    {
        fsm.SendEvent("Quit");
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Game, MyEnums.TrackedButton.Exit);
    }

    public void ConfirmQuitPressed()
    {
        fsm.SendEvent("Confirm Quit");
    }

    public void CancelQuitPressed()
    {
        fsm.SendEvent("Cancel Quit");
    }

    public void TogglePause()
    {
        musicSlider.value = MasterAudio.PlaylistMasterVolume;
        soundFxSlider.value = MasterAudio.MasterVolumeLevel;
        // The critter bus holds the square of the slider value, so the square root restores the
        // slider position: a bus volume of 0.25 shows as 0.5.
        critterFxSlider.value = Mathf.Sqrt(MasterAudio.GrabBusByName("Critters").volume);

        fsm.SendEvent("Toggle Pause");
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Game, MyEnums.TrackedButton.Pause);
    }

    // ======================================================================
    // Private Methods
    // ======================================================================

    private void OnMusicVolumeChanged()
    {
        MasterAudio.PlaylistMasterVolume = musicSlider.value;
    }

    private void OnFxVolumeChanged()
    {
        MasterAudio.MasterVolumeLevel = soundFxSlider.value;
    }

    private void OnCritterVolumeChanged()
    {
        // Squaring gives finer control at low volumes: slider 0.5 sets the bus to 0.25.
        MasterAudio.SetBusVolumeByName("Critters", Mathf.Pow(critterFxSlider.value, 2));
    }
}
