/*
 * Switches the scene backdrop between a default sprite and an alternate sprite, with an optional
 * fade overlay, through a single instance that is found lazily. SetDefaultBackground shows the
 * overlay only for a positive alpha. SetAltBackground always shows the overlay at whatever alpha
 * it last had.
 */
using UnityEngine;

public class BackgroundPanel : MonoBehaviour
{
    private static BackgroundPanel _instance;

    public static BackgroundPanel instance
    {
        get {
			// The scene is searched on first access, and again whenever the cached reference
			// compares equal to null, for example after the object is destroyed.
			if (_instance == null)
				_instance = FindObjectOfType<BackgroundPanel> ();
			return _instance;
        }
    }

    public UISprite defaultBackground;
    public UISprite altBackground1;
    public UISprite fadeOverlay;

	
    // ======================================================================
    // Public Methods
    // ======================================================================
    
    public void SetDefaultBackground( float fadeOverlayAlpha )
	{
		defaultBackground.gameObject.SetActive( true );
		altBackground1.gameObject.SetActive( false );
		// An alpha of zero or less hides the overlay rather than drawing it fully transparent.
		if ( fadeOverlayAlpha <= 0 )
			fadeOverlay.gameObject.SetActive( false );
		else
		{
			fadeOverlay.gameObject.SetActive( true );
			fadeOverlay.alpha = fadeOverlayAlpha;
		}
    }
	
    public void SetAltBackground()
	{
		defaultBackground.gameObject.SetActive( false );
		altBackground1.gameObject.SetActive( true );
		fadeOverlay.gameObject.SetActive( true );
    }
}
