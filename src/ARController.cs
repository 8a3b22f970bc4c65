/*
 * Runs the AR placement loop for a map model with ARCore. After StartExperience sets
 * runExperience, Update waits for tracking and spawns a plane visualizer for each newly detected
 * plane. While ARStateController is in Placement, Update also calls TapToCheckTrackablePlane,
 * which raycasts from the screen centre and, on a tap, anchors the map at the hit and switches to
 * Scale. A pinch gesture registered in Start then rescales the map within minScale and maxScale
 * while ScaleController allows it. LateUpdate handles lost tracking outside the intro and splash
 * menus: it unlocks the map, drops Scale back to Placement and reloads the scene after five
 * seconds of continuous loss.
 */
using UnityEngine;
using System.Collections.Generic;
using GoogleARCore;


public class ARController : MonoBehaviour
{
    [SerializeField] public Camera firstPersonCamera;
    [SerializeField] public GameObject TrackedPlanePrefab;

    [SerializeField] public GameObject MapPrefabToPlace;
    [SerializeField] public Animator mapAnimator;
    /// <summary>
    /// Map instance that gets anchored, scaled and moved. It stays null until the first successful
    /// tap in TapToCheckTrackablePlane, and ScaleGestureCallback and HoldTrackingPos check for null
    /// before touching it.
    /// </summary>
    private GameObject ActiveMapPrefab;

    /// <summary>
    /// Mirrors the UI lock toggle. StartExperience and LateUpdate clear it together with
    /// lockToggle.isOn so the two agree.
    /// </summary>
    public bool locked;

    private DigitalRubyShared.ScaleGestureRecognizer scaleGesture;

    /// <summary>
    /// Bounds that ScaleGestureCallback enforces. initialScale is the uniform local scale the map
    /// gets when it is first anchored.
    /// </summary>
    public float minScale;
    public float initialScale;
    public float maxScale;

    /// <summary>
    /// Gate for all of Update. It is false until StartExperience runs and is set back to false by
    /// PauseExperience.
    /// </summary>
    bool runExperience;
    Vector3 initialMapPlacement;

    [SerializeField] GameObject TrackingIndicator;
    [SerializeField] GameObject FlatSurfaceDetectionIndicator;
    /// <summary>
    /// Seconds of lost tracking accumulated by LateUpdate. It returns to zero whenever tracking is
    /// back or the menu is intro or splash.
    /// </summary>
    float timer;

    /// <summary>
    /// Reused buffer. GetTrackables with the New filter fills it only with planes first seen this
    /// frame, so a plane does not get a second visualizer on later frames.
    /// </summary>
    List<TrackedPlane> m_NewPlanes = new List<TrackedPlane>();

    void Start()
    {
        initialMapPlacement = MapPrefabToPlace.transform.position;

        TrackingIndicator.SetActive(false);
        
        // The gesture is registered once here, and its callback does nothing until a map has been
        // placed.
        CreateScaleGesture();
    }

    public void StartExperience()
    {
        // Starting always clears the lock, both in this field and on the UI toggle. It also stores
        // a restarted flag of 0, which ReloadExperience sets to 1.
        locked = false;
        
        OverlayUI_Controller.instance.lockToggle.isOn = false;
        PlayerPrefs.SetInt("restarted", 0);

        runExperience = true;
    }

    public void PauseExperience()
    {
        runExperience = false;

        ActiveMapPrefab.transform.position = MapPrefabToPlace.transform.position;
    }

    /// <summary>
    /// Snaps the placed map back to the position of MapPrefabToPlace. Before any placement the null
    /// check makes it do nothing.
    /// </summary>
    public void HoldTrackingPos()
    {
        if (ActiveMapPrefab != null)
            ActiveMapPrefab.transform.position = MapPrefabToPlace.transform.position;
    }

    public void ReloadExperience()
    {
        // The flag goes into PlayerPrefs before LoadScene(0) because this component's fields are
        // rebuilt when the scene reloads.
        PlayerPrefs.SetInt("restarted", 1);
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    void LateUpdate()
    {
        // Lost-tracking handling is skipped on the intro and splash menus. The else branch then
        // keeps the timer at zero, so a reload cannot begin before the experience starts.
        if(Session.Status == SessionStatus.LostTracking 
            && OverlayUI_Controller.instance.menuState != OverlayUI_Controller.MenuStates.intro
            && OverlayUI_Controller.instance.menuState != OverlayUI_Controller.MenuStates.splash)
        {
            // If we are in a lorecard state don't reset the lock toggle or state
            if (!OverlayUI_Controller.instance.InLorecardState() && locked)
            {
                OverlayUI_Controller.instance.lockToggle.isOn = false;
                locked = false;
            }

            // Unlike the check above, this one applies even in a lorecard state: a map still being
            // scaled falls back to Placement and the lock is cleared.
            if(ARStateController.Instance.currentState == ARStateController.ARMapState.Scale)
            {
                ARStateController.Instance.SetCurrentMapState(ARStateController.ARMapState.Placement);
                OverlayUI_Controller.instance.lockToggle.isOn = false;
                locked = false;
            }


            // Only consecutive lost frames add up. For example, at 60 fps about 300 lost frames in
            // a row reach 5 seconds and reload the scene.
            timer += Time.deltaTime;

            if(timer >= 5f)
            {
                ReloadExperience();
                timer = 0f;
            }
            

        } else
        {
            timer = 0f;
        }
    }

    void Update()
    {
        if (runExperience)
        {
            // Without tracking, the screen may sleep after 30 seconds and nothing else in the loop
            // runs, so no planes, indicators or taps are processed.
            if (Session.Status != SessionStatus.Tracking)
            {
                Screen.sleepTimeout = 30;
                return;
            }

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Session.GetTrackables<TrackedPlane>(m_NewPlanes, TrackableQueryFilter.New);
            for (int i = 0; i < m_NewPlanes.Count; i++)
            {
                // Instantiate a plane visualization prefab and set it to track the new plane. The transform
                // is set to the origin with an identity rotation since the mesh for our prefab is updated
                // in Unity World coordinates.
                GameObject planeObject = Instantiate(TrackedPlanePrefab, Vector3.zero, Quaternion.identity,
                    transform);
                // The visualizer follows the given plane from then on and is parented under this
                // object.
                planeObject.GetComponent<GoogleARCore.HelloAR.TrackedPlaneVisualizer>().Initialize(m_NewPlanes[i]);
            }

            // Every state first shows the flat-surface indicator. In Placement,
            // TapToCheckTrackablePlane runs afterwards and can switch to the tracking indicator in
            // the same frame when the centre ray hits, so these lines must stay before that call.
            if (ARStateController.Instance.currentState == ARStateController.ARMapState.Scale)
            {
                TrackingIndicator.SetActive(false);
                FlatSurfaceDetectionIndicator.SetActive(true);
            }
            if (ARStateController.Instance.currentState == ARStateController.ARMapState.Locked)
            {
                TrackingIndicator.SetActive(false);
                FlatSurfaceDetectionIndicator.SetActive(true);
            }
            if (ARStateController.Instance.currentState == ARStateController.ARMapState.Placement)
            {
                TrackingIndicator.SetActive(false);
                FlatSurfaceDetectionIndicator.SetActive(true);
                TapToCheckTrackablePlane();
            }
            
        }
    }

    public void TapToCheckTrackablePlane()
    {
        // Raycast against the centre of the screen to search for planes.
        TrackableHit hit;
        // Accepts hits on detected plane polygons or on feature points that carry a surface
        // normal.
        TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.FeaturePointWithSurfaceNormal;
        // This first raycast only drives the indicators, and it runs every Placement frame whether
        // or not there is a tap.
        if (Frame.Raycast(Screen.width / 2, Screen.height / 2, raycastFilter, out hit))
        {
            TrackingIndicator.SetActive(true);
            FlatSurfaceDetectionIndicator.SetActive(false);
        }

        // Touch detection
        if (Input.touchCount < 1 || Input.GetTouch(0).phase != TouchPhase.Began)
        {
            // Only the frame in which the first touch begins gets past here, so holding a finger
            // down does not re-place the map each frame.
            return;
        }



        // The hit is queried again at the tap. With no hit the tap is ignored and the state stays
        // Placement.
        if (Frame.Raycast(Screen.width / 2, Screen.height / 2, raycastFilter, out hit))
        {
            // Create an anchor to allow ARCore to track the hitpoint as understanding of the physical
            // world evolves.
            var anchor = hit.Trackable.CreateAnchor(hit.Pose);

            ActiveMapPrefab = MapPrefabToPlace;

            if (ActiveMapPrefab == null)
            {
                ActiveMapPrefab = Instantiate(MapPrefabToPlace, hit.Pose.position, hit.Pose.rotation);
            }

            ActiveMapPrefab.transform.position = anchor.transform.position;
            // The position is copied first so the map sits exactly on the hit. Parenting to the
            // anchor then makes the map follow ARCore's refinements of the anchor pose.
            ActiveMapPrefab.transform.parent = anchor.transform;

            // Apply initial scale
            ActiveMapPrefab.transform.localScale = new Vector3(initialScale, initialScale, initialScale);
            // Switching to Scale enables the pinch callback below through
            // ScaleController.shouldScale. For example, an initialScale of 0.5 leaves the map at
            // local scale (0.5, 0.5, 0.5) under the anchor.
            ARStateController.Instance.SetCurrentMapState(ARStateController.ARMapState.Scale);
        }
    }

    // Not currently used. Shows an Android toast message.
    void _ShowAndroidToastMessage(string message)
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        if (unityActivity != null)
        {
            AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject toastObject = toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity,
                    message, 0);
                toastObject.Call("show");
            }));
        }
    }

    private void ScaleGestureCallback(DigitalRubyShared.GestureRecognizer gesture)
    {
        // Scaling happens only while the pinch is executing, scaling is allowed and a map exists.
        // Other gesture states leave the scale unchanged.
        if (gesture.State == DigitalRubyShared.GestureRecognizerState.Executing && ScaleController.Instance.shouldScale && ActiveMapPrefab != null)
        {
            // The multiplier is applied to the current scale on each callback, so the effects
            // compound. For example, 1 times 1.1 gives 1.1, and a following 0.9 gives 0.99.
            ActiveMapPrefab.transform.localScale = ActiveMapPrefab.transform.localScale * scaleGesture.ScaleMultiplier;

            // Only the x component is compared, which assumes a uniform scale. For example, with
            // minScale 0.2, a result of 0.15 resets all three axes to 0.2.
            if (ActiveMapPrefab.transform.localScale.x < minScale)
            {
                ActiveMapPrefab.transform.localScale = new Vector3(minScale, minScale, minScale);
            }
            else if (MapPrefabToPlace.transform.localScale.x > maxScale)
            {
                ActiveMapPrefab.transform.localScale = new Vector3(maxScale, maxScale, maxScale);
            }
        }
    }

    private void CreateScaleGesture()
    {
        scaleGesture = new DigitalRubyShared.ScaleGestureRecognizer();
        scaleGesture.StateUpdated += ScaleGestureCallback;
        // Adding the recognizer to FingersScript's instance lets it receive touches, and
        // StateUpdated then calls ScaleGestureCallback.
        DigitalRubyShared.FingersScript.Instance.AddGesture(scaleGesture);
    }
}
