/*
 * Routes the camera menu's three buttons to OverlayUI_Controller's capture controller and sets the
 * menu's Animator flags; every action is skipped while no OverlayUI_Controller instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using GoogleARCore;
using Input = GoogleARCore.InstantPreviewInput;

public class CameraButtons : MonoBehaviour
{
    [SerializeField] Animator animator;
    [SerializeField] Toggle stateToggle;
    [SerializeField] Button photoButton;
    [SerializeField] Button videoButton;
    [SerializeField] Animator videoButtonAnimator;
    [SerializeField] CaptureController capture;
    
    //reference the button
    public void StateButtonPressed()
    {
        // While isShare is false the button only opens or shuts the menu; once it is true the same
        // press confirms sharing instead.
        if (!animator.GetBool("isShare"))
        {   
            animator.SetBool("Active", !animator.GetBool("Active"));
        }
        else if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.ShareButtonPressed();
            
        }
        
    }

    public void PhotoButtonPressed()
    {
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.captureController.PhotoCaptureButtonPressed();
            animator.SetBool("Active", false);
        }
    }
    
    public void VideoButtonPressed()
    {
        if (OverlayUI_Controller.instance)
        {
            // isRecording is read before the recording call, so the UI is set for the state being
            // entered: starting locks the photo button and lights the video button, and stopping
            // reverses both.
            if (!OverlayUI_Controller.instance.captureController.isRecording)
            {
                animator.SetBool("Active", true);
                photoButton.interactable = false;
                videoButtonAnimator.SetBool("Active", true);
            }
            else
            {
                animator.SetBool("Active", false);
                photoButton.interactable = true;
                animator.SetBool("Active", false);
                videoButtonAnimator.SetBool("Active", false);
            }
            OverlayUI_Controller.instance.captureController.VideoRecordingButtonPressed();
        }
    }
}
