/*
 * Holds the current map state (Placement, Scale or Locked) as a scene singleton. On every change
 * it notifies the overlay UI and switches the hotspot and scaling systems to match. The lock and
 * unlock buttons both go through SetCurrentMapState, so their side effects follow the state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARStateController : MonoBehaviour
{
    [SerializeField] UINavController navController;

    public ARMapState currentState;
    public enum ARMapState { Placement, Scale, Locked };
    static ARStateController instance;
    public static ARStateController Instance { get { return instance; } }

    void Awake()
    {
        // A second instance destroys its own GameObject, leaving the first one as Instance.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public void LockButtonPressed()
    {
        SetCurrentMapState(ARMapState.Locked);
    }

    public void UnlockButtonPressed()
    {
        SetCurrentMapState(ARMapState.Placement);
        MapPlacementControl.Instance.ToggleMapLock(true);
    }

    public void SetCurrentMapState(ARMapState state)
    {
        // The field is set before the UI is notified, so anything reading currentState during
        // MatchCurrentMapState sees the new value.
        currentState = state;

        // Match the current map state for UI interaction
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.MatchCurrentMapState(state);
        }

        // Update other specific systems
        switch (currentState)
        {
            // Placement makes every hotspot unclickable, and Scale turns scaling on but leaves
            // hotspots as they are. Locked turns scaling off and re-enables only hotspots whose
            // animator has Active set.
            case ARMapState.Placement:
                HotspotController.Instance.DisableHotspots();
                break;
            case ARMapState.Scale:
                ScaleController.Instance.shouldScale = true;
                if (MapPlacementControl.Instance)
                {
                    MapPlacementControl.Instance.ToggleAnimationState(true);
                }
                break;
            case ARMapState.Locked:
                ScaleController.Instance.shouldScale = false;
                HotspotController.Instance.EnableHotspots();
                break;
        }
    }
}
