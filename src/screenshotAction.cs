/*
 * Captures the screen as a PNG and uploads it to the user's Facebook photos, exposing progress and
 * outcome through public fields. doTakeScreenshot sets isWorking and starts the coroutine, and
 * Callback clears isWorking and sets isSuccess.
 */
using UnityEngine;
using System.Collections;

public class screenshotAction : MonoBehaviour
{
    public bool isSuccess;
    public Texture2D picture;

    string ApiQuery = string.Empty;

    public bool isWorking = true;
    public string title = "my Game";
    public string message = "is so cool";



    void Start()
    {

    }

    public void doTakeScreenshot()
    {
        isWorking = true;
        StartCoroutine(TakeScreenshot());
    }

    IEnumerator TakeScreenshot()
    {
        // Pixels are read only after the frame has finished rendering, so the whole screen is
        // captured.
        yield return new WaitForEndOfFrame();

        var width = Screen.width;
        var height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        // Encode texture into PNG
        var screenshot = tex.EncodeToPNG();
        picture = tex;
        var wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "myScreenshot.png");
        // The title value is used as the form field name and message as its value.
        wwwForm.AddField(title, message);
        FB.API("me/photos", Facebook.HttpMethod.POST, Callback, wwwForm);
    }

    void Callback(FBResult result)
    {
        isWorking = false;
        // A null or empty Error counts as success; ApiQuery stays empty, so its /picture check
        // never stops isSuccess from becoming true.
        if (!string.IsNullOrEmpty(result.Error))
        {
            isSuccess = false;
        }
        else if (!ApiQuery.Contains("/picture"))
        {
            isSuccess = true;
        }
    }






}
