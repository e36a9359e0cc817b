/*
 * Tracks a combo bonus value from 0 to maxValue and animates a slider, a label and ten particle
 * slots toward it. AddCombo raises the value, and RefreshUI clamps it, cancels running coroutines
 * and restarts AnimateCo. AnimateCo steps the slider in small increments and, in non-fixed mode,
 * starts DepleteCo, which drops one point after 30 seconds and refreshes again.
 * GetComboBonusMultiplier returns the clamped value. In the editor, a non-negative debugValue
 * overrides the value.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ComboMeter : MonoBehaviour
{
    /// <summary>
    /// The wait in seconds before DepleteCo removes one point. Every refresh restarts this wait, so
    /// new combos postpone depletion.
    /// </summary>
    private static float DEPLETION_RATE_SECONDS = 30f;

    public UILabel label;
    public UISlider meterBar;
    public ParticleSystem[] particleList;
	
	private ObscuredInt currentValue;
    [Range( -1, 5 )]
    [SerializeField] private int debugValue;
    [Range( 1, 5 )]
    [SerializeField] private int maxValue;
	private bool hasMaxed;
	private bool fixedComboCount;
	/// <summary>
	/// Starts at -1 so that the first non-fixed label update always writes text, even at 0%.
	/// </summary>
	private int prevPercent = -1;


    private void Start()
    {
        // Keeps maxValue positive for the divisions by maxValue below.
        if ( maxValue <= 0 )
            maxValue = 1;

        if ( Application.isEditor && debugValue > -1 )
        {
            currentValue = debugValue;
            meterBar.value = 1f * debugValue / maxValue;
            RefreshUI();
        }
        else
        {
            currentValue = 0;
            meterBar.value = 0;
            UpdateActiveParticle();
        }
    }

    private void Update()
    {
        if ( Application.isEditor && debugValue != currentValue && debugValue > -1 )
        {
            currentValue = debugValue;
            RefreshUI();
        }
    }

    public void Initialize( int maxValue, bool isFixed )
    {
        this.maxValue = maxValue;
        fixedComboCount = isFixed;
        hasMaxed = false;
        UpdateLabel();
    }

    public int GetComboBonusMultiplier()
    {
        return currentValue;
    }

    public void AddCombo( int comboSize )
    {
        if ( comboSize < 1 )
            return;

        currentValue += comboSize;
        // hasMaxed lets the PlayerGameData count rise only once per Initialize, even when later
        // combos reach the cap again.
        if ( !hasMaxed && currentValue >= maxValue )
		{
			hasMaxed = true;
			PlayerGameData.instance.IncrementComboMeterMaxCount();
		}
        
        RefreshUI();
    }
    
    // ======================================================================
    // Private Methods
    // ======================================================================

    private void RefreshUI()
    {
        // After this clamp, currentValue stays within 0..maxValue, so adding past the cap leaves
        // it at the cap and the fixed label reads, for example, "5 of 5".
        if ( currentValue > maxValue )
            currentValue = maxValue;
		else if ( currentValue < 0 )
            currentValue = 0;

		// Stopping all coroutines also cancels a pending DepleteCo, so the depletion countdown
		// starts over from each refresh.
		StopAllCoroutines();
        StartCoroutine( AnimateCo() );
    }

    private IEnumerator AnimateCo()
    {
        float secondsToUpdate = 2f;
        float updateInterval = 0.06f;

        var size = 1f * currentValue / maxValue;
        // One slider step depends on the target. With maxValue 5 and value 2, size is 0.4 and diff
        // is 0.4*0.06/2 = 0.012, so a climb from 0 takes about 33 steps of 0.06 s each.
        float diff = 1f * size * updateInterval / secondsToUpdate;

        float particleUpdateTime = 0;
        // While draining, particles are updated once before stepping, then again whenever the
        // accumulated frame deltaTime passes 0.3.
        if ( meterBar.value > 1f * currentValue / maxValue + diff )
        {
            UpdateActiveParticle();
            while ( meterBar.value > 1f * currentValue / maxValue + diff )
            {
                meterBar.value -= diff;
                UpdateLabel();

                if ( particleUpdateTime > .3 )
                {
                    UpdateActiveParticle();
                    particleUpdateTime = 0;
                }
                else
                    particleUpdateTime += Time.deltaTime;

                yield return new WaitForSeconds( updateInterval );
            }
        }
        while ( meterBar.value < 1f * currentValue / maxValue - diff )
        {
            meterBar.value += diff;
            UpdateLabel();

            if ( particleUpdateTime > .3 )
            {
                UpdateActiveParticle();
                particleUpdateTime = 0;
            }
            else
                particleUpdateTime += Time.deltaTime;

            yield return new WaitForSeconds( updateInterval );
        }
        // Snaps to the exact target, because both loops stop within one step of it.
        meterBar.value = 1f * currentValue / maxValue;
        UpdateLabel();
        UpdateActiveParticle();

		// In non-fixed mode, values of 0 or 1 are not depleted further. Fixed mode never depletes.
		if ( !fixedComboCount && currentValue > 1 )
        {
            StartCoroutine( DepleteCo() );
        }
    }

    private void UpdateLabel()
    {
		if ( fixedComboCount )
			label.text = "Combo Boost: " + currentValue + " of " + maxValue;
		else
		{
			// The percentage comes from the animated slider, not from the value, so the label
			// counts along with the bar. prevPercent skips rewriting identical text.
			int percent = Mathf.RoundToInt( meterBar.value * 100 );
			if ( prevPercent != percent )
			{
				label.text = "Combo Boost " + percent + "%";
				prevPercent = percent;
			}
		}
    }

    private void UpdateActiveParticle()
    {
        // Maps the fill to one of ten slots, so particleList needs at least ten entries. Value 3
        // of 5 gives floor(6)-1 = 5. The two neighbours of the active slot are only stopped, which
        // lets their particles fade, and the rest are deactivated. At value 0 the index is -1, so
        // slot 0 is stopped.
        int particleIndex = Mathf.FloorToInt( 10f * currentValue / maxValue ) - 1;

        for ( int i = 0; i < 10; i++ )
        {
            if ( i == particleIndex && particleIndex > -1 )
            {
                particleList[ i ].gameObject.SetActive( true );
                particleList[ i ].Play();
            }
            else if ( i == particleIndex + 1 || i == particleIndex - 1 )
                particleList[ i ].Stop();
            else
                particleList[ i ].gameObject.SetActive( false );
        }
    }

    private IEnumerator DepleteCo()
    {
        yield return new WaitForSeconds( DEPLETION_RATE_SECONDS );
        // Clearing debugValue stops the editor override in Update from restoring the old value
        // after a point is depleted.
        debugValue = -1;
        currentValue--;
        RefreshUI();
    }
}
