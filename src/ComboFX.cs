/*
 * Plays a one-shot combo banner as a coroutine. It activates the object, sets the text from the
 * combo size, fires the Animator's Run trigger and every child particle system, plays the combo
 * sound after 0.3 s, and hides the object again after about 1.4 s in total.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class ComboFX : MonoBehaviour
{
    private Animator anim;
    private void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public IEnumerator RunAnimation( int comboBasePoints, int comboSize )
    {
		gameObject.SetActive(true);

		var textMesh = GetComponentInChildren<TextMesh>();
		// Sizes 1 to 3 get word labels. Any other value, including 0 or a negative one, gets the
		// numeric form, for example "5x COMBO".
		if ( comboSize == 1 )
			textMesh.text = "COMBO";
		else if ( comboSize == 2 )
			textMesh.text = "DOUBLE COMBO";
		else if ( comboSize == 3 )
			textMesh.text = "TRIPLE COMBO";
		else
			textMesh.text = comboSize + "x COMBO";

        anim.SetTrigger( "Run" );

        var particles = GetComponentsInChildren<ParticleSystem>();
        foreach ( var p in particles )
        {
            p.Play();
        }

        yield return new WaitForSeconds( .3f );
        MasterAudio.PlaySoundAndForget( "Combo" );

        yield return new WaitForSeconds( 1.1f );

        gameObject.SetActive( false );
    }
}
