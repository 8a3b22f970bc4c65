/*
 * Decides each frame whether the VRTrigger components on this object are enabled. AlwaysActive and
 * AlwaysInactive fix the result. CameraFrustum and VisibilityRay both recheck, every
 * cameraCheckPeriod, whether the object is near enough and inside the camera's view. Only a change
 * in the result enables or disables the triggers and passes them the camera.
 */
using UnityEngine;

public class VRTriggerActivator : MonoBehaviour
{
    public Camera   cameraOverride;
    public bool activated {get;protected set;}
    public enum ActivationMode {
        AlwaysInactive=0,
        AlwaysActive,
        CameraFrustum,
        VisibilityRay
    };

	private ScriptLib.SoftTimer         cameraCheckTimer;

    public ActivationMode activationMode = ActivationMode.CameraFrustum;
    public float activationDistance = float.PositiveInfinity;
    public float cameraCheckPeriod = 0.1f;
    /// <summary>
    /// -1 matches neither 0 nor 1, so the first Update applies the initial result to the triggers.
    /// </summary>
    private int lastActivationState = -1;

    private Camera GetActivationCamera() {
        return cameraOverride!=null ? cameraOverride : Camera.main;
    }

    private VRTrigger[]         triggers;

    /// <summary>
    /// Read once in Start, so VRTrigger components added later are not switched.
    /// </summary>
    private void GetTriggerList()
    {
        triggers = GetComponents<VRTrigger>();
    }

    private void ActivateTriggers(bool activate = true)
    {
        Camera activationCamera = GetActivationCamera();
        int j = 0;
        int n = triggers.Length;
        while (n-- != 0) {
            triggers[j].enabled = activate;
            triggers[j].camera = activationCamera;
            j++;
        }
    }

    /// <summary>
    /// True only when a camera exists, the object is within activationDistance of it, and its
    /// viewport point is in front (z &gt; 0) and strictly inside the 0 to 1 square; a point exactly
    /// on a screen edge counts as outside.
    /// </summary>
    public bool CheckActivation()
    {
        Camera activationCamera = GetActivationCamera();
        if (activationCamera == null) {
            return false;
        }

        float d = (transform.position - activationCamera.transform.position).magnitude;
        if (d > activationDistance) {
            return false;
        }

        Vector3 ss = activationCamera.WorldToViewportPoint(transform.position);
        return ss.z > 0.0f && ss.x > 0.0f && ss.y > 0.0f && ss.x < 1.0f && ss.y < 1.0f;
    }

    void Start()
    {
		cameraCheckTimer=new ScriptLib.SoftTimer( cameraCheckPeriod );
		lastActivationState = -1;
		GetTriggerList();
    }

    private void Update()
    {
        switch (activationMode) {
        case ActivationMode.AlwaysActive:
            activated = true;
			break;
        case ActivationMode.AlwaysInactive:
            activated = false;
			break;
        case ActivationMode.CameraFrustum:
            if (cameraCheckTimer.Process()) {
                bool newActivation = CheckActivation();
                if (newActivation != activated) {
                    activated = newActivation;
                }
            }
			break;
        case ActivationMode.VisibilityRay:
            if (cameraCheckTimer.Process()) {
                bool newActivation = CheckActivation();
                if (newActivation != activated) {
                    activated = newActivation;
                }
            }
			break;
        }
        
        if (((activated?1:0) != lastActivationState)) {
            lastActivationState = activated ? 1 : 0;
            ActivateTriggers(activated);
        }
    }
}
