/*
 * Keeps one instance that controls the placed AR map: locking turns off the animator's Active flag
 * and the hotspots, and turning animation back on forces the dragon active once
 * allExplorationPointsFound is set.
 */
using UnityEngine;

public class MapPlacementControl : MonoBehaviour
{
    [SerializeField]
    private GameObject arRoot;
    [SerializeField]
    private Animator mapAnimator;

    private static MapPlacementControl instance;
    public static MapPlacementControl Instance
    {
        get { return instance; }
    }

    private void Awake()
    {
        // Any later copy destroys its whole GameObject, so the first instance stays.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    public void ToggleMapLock(bool isLocked)
    {
        // Unlocking does nothing here.
        if (isLocked)
        {
            // Disable animations and hotspots
            ToggleAnimationState(false);
            HotspotController.Instance.DisableHotspots();
        }
    }

    public void ToggleAnimationState(bool active)
    {
        mapAnimator.SetBool("Active", active);

        if (active && HotspotController.Instance.allExplorationPointsFound)
        {
            OverlayUI_Controller.instance.ForceDragonActive();
        }
    }

    // Disable AR without disabling script completely
    public void DisableRoot()
    {
        arRoot.SetActive(false);
    }
}
