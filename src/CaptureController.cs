/*
 * Captures photos and videos of the AR view, previews them and passes the latest file to the
 * native share sheet. TakePhoto hides the overlay, reads the rendered frame into a texture, writes
 * it as a PNG under persistentDataPath and to the gallery, then restores the overlay in the
 * sharing menu. Video recording is toggled through NatCorder, and OnVideoFinished plays the result
 * in the preview and saves it to the gallery. isPhoto and currentFile describe the latest capture,
 * so Share can pick the matching share call and path.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GoogleARCore;

public class CaptureController : MonoBehaviour
{
    public bool isRecording;

    [SerializeField] private Camera recordCamera;
    [SerializeField] private RawImage preview;
    [SerializeField] private UnityEngine.Video.VideoPlayer videoPlayer;

    private string currentFile = string.Empty;
    private string videoPath = string.Empty;
    private bool everPlayReady;
    /// <summary>
    /// TakePhoto sets this and OnVideoFinished clears it. Share uses it to choose between
    /// screenshot and video sharing.
    /// </summary>
    private bool isPhoto;

    private int framesRecorded;

    [SerializeField] private ARCoreSession ar;

    public void PhotoCaptureButtonPressed()
    {
        StartCoroutine(TakePhoto());
    }

    void Start()
    {
    }

    string fileName(int width, int height)
    {
        // For example, a 1080x1920 screen gives "screen_1080x1920_" followed by the local time in
        // year-month-day_hour-minute-second form and ".png".
        return string.Format("screen_{0}x{1}_{2}.png",
                            width, height,
                            System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    string videoFileName(int width, int height)
    {
        return string.Format("screen_{0}x{1}_{2}.mp4",
                            width, height,
                            System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    IEnumerator TakePhoto()
    {
        // Hide the overlay so it does not appear in the photo
        isPhoto = true;
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.overlayUIGroup.alpha = 0;
        }

        // Waiting for the end of the frame lets it render with the overlay hidden before
        // ReadPixels copies the screen.
        yield return new WaitForEndOfFrame();

        Texture2D photo = new Texture2D(Screen.width, Screen.height);

        Rect captureRect = new Rect(0, 0, Screen.width, Screen.height);

        photo.ReadPixels(captureRect, 0, 0);
        photo.Apply();

        // Only the latest photo is previewed; the one before it is released.
        if (preview.texture is Texture2D)
            Destroy(preview.texture);
        preview.texture = photo;
        preview.gameObject.SetActive(true);
        
        System.Guid guid = System.Guid.NewGuid();
        byte[] bytes = photo.EncodeToPNG();
        // The PNG copy gets a new GUID name, so captures made in the same second get distinct
        // files. This is the path Share later sends.
        File.WriteAllBytes(Application.persistentDataPath + "/" + guid.ToString() + ".png", bytes);
        NativeGallery.SaveImageToGallery(photo, "GOW", fileName(Screen.width, Screen.height));

        currentFile = Application.persistentDataPath + "/" + guid.ToString() + ".png";

        // Restore the overlay and return to the pre record menu state
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.overlayUIGroup.alpha = 1;
            OverlayUI_Controller.instance.SetPreRecordState();
            OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.sharing);
        }
    }

    public void VideoRecordingButtonPressed()
    {
        // Each press switches between starting and stopping. On stop, the menu moves to sharing
        // before the recorder stops, and the file arrives later through OnVideoFinished.
        if (isRecording)
        {
            if(OverlayUI_Controller.instance)
            {
                OverlayUI_Controller.instance.SetPreRecordState();
                OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.sharing);
            }

            EndVideoRecording();
            isRecording = false;
        }
        else
        {
            StartVideoRecording();
            isRecording = true;
        }
    }

    void StartVideoRecording()
    {
        Debug.Log("Start Recording");
        // Records what recordCamera renders, with audio from that camera's AudioListener. When
        // recording ends, OnVideoFinished is called with the file path.
        NatCorderU.Core.Replay.StartRecording(recordCamera, NatCorderU.Core.Configuration.Screen, new NatCorderU.Core.VideoCallback(OnVideoFinished), recordCamera.GetComponent<AudioListener>());
    }

    void EndVideoRecording()
    {
        Debug.Log("End Recording");
        NatCorderU.Core.Replay.StopRecording();
        OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.sharing);
    }

    void OnReplay(string path)
    {
        Handheld.PlayFullScreenMovie(path);
    }

    void OnVideoFinished(string path)
    {
        isPhoto = false;
        Debug.Log("Video done! Saved to: " + path);
        videoPlayer.url = path;
        currentFile = path.Replace("file://", string.Empty);
        videoPlayer.gameObject.SetActive(true);

        // The preview render texture is sized to the screen before playback. The preview then
        // shows the playing video in place of the last photo.
        videoPlayer.targetTexture.width = Screen.width;
        videoPlayer.targetTexture.height = Screen.height;

        videoPlayer.Play();

        preview.texture = videoPlayer.targetTexture;

        NativeGallery.SaveVideoToGallery(File.ReadAllBytes(currentFile), "GOW", videoFileName(Screen.width, Screen.height), null);
    }

    public void Share()
    {
        Debug.Log(currentFile);
        NativeShare nativeShare = new NativeShare();

        if (isPhoto)
        {
            nativeShare.ShareScreenshotWithText("", "", false, currentFile);
        }
        else
        {
            nativeShare.ShareVideoWithText("", "", false, currentFile);
        }
        // Sharing stops the video player in both cases, including after a photo.
        StopPreview();
    }

    public void StopPreview()
    {
        videoPlayer.Stop();
    }
}
