/*
 * Shows a full-screen toggle only in the web player and keeps its sprite matched to the screen
 * mode. Awake calls ShowIcon, which hides the object on other platforms. ToggleFullScreen flips
 * Screen.fullScreen, sets the sprite from the value it just assigned, and reports the click to
 * analytics.
 */
using UnityEngine;

public class FullScreen : MonoBehaviour {
    public UISprite sprite;
    
    private bool fullScreenIcon;
    private bool fullScreenOffIcon;
    
    void Awake(){
        ShowIcon();
    }
    
    public void ShowIcon(){
        if(Application.isWebPlayer){
            UpdateIcon(Screen.fullScreen);
            this.gameObject.SetActive(true);
        }
        else{
            this.gameObject.SetActive(false);
        }
    }
    
    public void ToggleFullScreen(){
        // The switch applies only at the end of the frame, so the icon follows the new value.
        bool isFullScreen = !Screen.fullScreen;
        Screen.fullScreen = isFullScreen;
        UpdateIcon(isFullScreen);
        
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Game, MyEnums.TrackedButton.FullScreen);
    }
    
    void UpdateIcon(bool isFullScreen){
        if(isFullScreen){
            sprite.spriteName = "Fullscreen Off Icon";
            fullScreenIcon = false;
            fullScreenOffIcon = true;
        }
        else{
            sprite.spriteName = "Fullscreen Icon";
            fullScreenIcon = true;
            fullScreenOffIcon = false;
        }
    }
}
