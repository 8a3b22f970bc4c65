/*
 * Manages the map's hotspots as a scene singleton. While the map is Locked and the pointer is not
 * over UI, a click raycast opens a hotspot's lore card; otherwise a ray from the screen centre
 * marks the hotspot under the reticle as Viewed on its animator. Colliders make hotspots hittable:
 * DisableHotspots turns them all off, EnableHotspots turns back on those whose animator has Active
 * set, and UpdateHotspotDisplay sets Active and the colliders from two toggles.
 * explorationFoundCheck flags the dragon once every exploration hotspot is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HotspotController : MonoBehaviour
{
    public Hotspot[] hotspots;

    [SerializeField] private Animator reticle;

    public DeployStageOnce mapPlacementObject;

    /// <summary>
    /// Pointer id used for the over-UI check. Awake sets it to 0, the id of the first touch.
    /// </summary>
    private int fingerId = -1;

    bool isUIOpen;

    public static HotspotController Instance { get { return instance; } }
    static HotspotController instance;

    bool viewedHotspot;
    bool hotSpotMapLockToggle;

    /// <summary>
    /// This starts true while the map-lock toggle starts false, so UpdateHotspotDisplay keeps every
    /// hotspot inactive until SetHotspotsMapLockedToggle(true) is called.
    /// </summary>
    private bool hotSpotUIToggle = true;

    [HideInInspector] public bool allExplorationPointsFound;
    /// <summary>
    /// Start fills this with hotspots whose card type is exploration and resets their found flags,
    /// so each run begins with none found.
    /// </summary>
    private List<Hotspot> explorationPoints = new List<Hotspot>();

    void Awake()
    {
        fingerId = 0;
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        foreach (Hotspot hotspot in hotspots)
        {
            if(hotspot.cardContent.type == LoreCardContent.LoreType.exploration)
            {
                explorationPoints.Add(hotspot);
                hotspot.cardContent.found = false;
            }
        }

        // Hotspots start unclickable until the map is Locked, and the reticle allows tooltips
        // until a card opens.
        DisableHotspots();
        reticle.SetBool("AllowToolTips", true);
    }

    void Update()
    {
        // Both branches need the Locked state and a pointer that is not over UI, so taps on
        // buttons never reach hotspots.
        if (!EventSystem.current.IsPointerOverGameObject(fingerId) && ARStateController.Instance.currentState == ARStateController.ARMapState.Locked)
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out hit))
                {
                    var hitObject = hit.collider;
                    // A hotspot whose card is of type none opens nothing, so nothing changes.
                    if (hitObject != null && hitObject.gameObject.GetComponent<Hotspot>()
                        && hitObject.gameObject.GetComponent<Hotspot>().cardContent.type != LoreCardContent.LoreType.none)
                    {
                        reticle.SetBool("AllowToolTips", false);
                        LoreCard_Controller.instance.ShowCard(hitObject.gameObject.GetComponent<Hotspot>().cardContent);

                        isUIOpen = true;
                        // Opening a card turns off every collider, so neither taps nor the centre
                        // ray reach hotspots until CloseUI turns the Active ones back on.
                        DisableHotspots();
                    }
                }
            }
            else
            {
                RaycastHit hit;
                var ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2));

                // The centre ray reaches up to 20000 units. The hotspot it hits gets Viewed true
                // and every other animator gets false, so at most one hotspot is highlighted.
                if (Physics.Raycast(ray, out hit, 20000))
                {
                    var hitObject = hit.collider;
                    if (hitObject != null && hitObject.gameObject.GetComponent<Hotspot>() != null)
                    {
                        viewedHotspot = true;
                        var hs = hitObject.gameObject.GetComponent<Hotspot>();
                        

                        reticle.SetBool("SubStateActive", true);
                        foreach (Hotspot _hs in hotspots)
                        {
                            if(_hs.animator != null)
                            {
                                _hs.animator.SetBool("Viewed", _hs == hs);
                            }
                            
                        }
                    }
                    else
                    {
                        viewedHotspot = false;
                        reticle.SetBool("SubStateActive", false);
                        foreach (Hotspot _hs in hotspots)
                        {
                            if(_hs.animator != null)
                            {
                                _hs.animator.SetBool("Viewed", false);
                            }

                        }
                    }
                }
                else if (viewedHotspot)
                {
                    // On a complete miss, the highlight is cleared once after a view instead of on
                    // every frame with no hit.
                    viewedHotspot = false;
                    reticle.SetBool("SubStateActive", false);
                    foreach (Hotspot _hs in hotspots)
                    {
                        if(_hs.animator != null)
                        {
                            _hs.animator.SetBool("Viewed", false);
                        }
                        
                    }
                }
            }
            
        }
    }

    public void CloseUI()
    {
        LoreCard_Controller.instance.HideCard();

        // Only hotspots marked "Active" become clickable again.
        EnableHotspots();

        isUIOpen = false;
    }

    public void EnableHotspots()
    {
        foreach (Hotspot hotspot in hotspots)
        {
            // This reads the Active bool set by UpdateHotspotDisplay, so hotspots turned off by
            // either toggle stay unclickable.
            if (hotspot.animator.GetBool("Active"))
            {
                hotspot.GetComponent<Collider>().enabled = true;
            }
        }
    }

    public void DisableHotspots()
    {
        foreach (Hotspot hotspot in hotspots)
        {
            hotspot.GetComponent<Collider>().enabled = false;
        }
    }

    public void explorationFoundCheck()
    {
        // With no exploration points the loop never runs and allFound stays true, so the dragon is
        // flagged on the first call.
        bool allFound = true;

        foreach(Hotspot ep in explorationPoints)
        {
            if(ep.cardContent.found == false)
            {
                allFound = false;
                break;
            }
        }

        if(allFound)
        {
            allExplorationPointsFound = true;
            OverlayUI_Controller.instance.showDragon = true;
        }

    }



    public void SetHotspotsUIToggle(bool state)
    {
        hotSpotUIToggle = state;
        UpdateHotspotDisplay();
    }

    public void SetHotspotsMapLockedToggle(bool state)
    {
        hotSpotMapLockToggle = state;
        UpdateHotspotDisplay();
    }

    public void UpdateHotspotDisplay()
    {
        bool state = false;

        // Both toggles must be true. For example, with the UI toggle on and the map-lock toggle
        // off, Active is false and every collider is disabled.
        if(hotSpotUIToggle && hotSpotMapLockToggle)
        {
            state = true;
        }

        foreach (Hotspot hotspot in hotspots)
        {
            hotspot.animator.SetBool("Active", state);
            hotspot.GetComponent<Collider>().enabled = state;
        }
    }


}
