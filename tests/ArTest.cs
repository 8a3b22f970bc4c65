using System.Globalization;
using UnityEngine;

/// <summary>Scene 0 on its returning path (straight to placement), with steps shared by the AR jobs.</summary>
public abstract class ArTest : SceneTest
{
    protected ArTest() : base(0, () => PlayerPrefs.SetInt("restarted", 1)) { }

    protected static OverlayUI_Controller.MenuStates Menu { get { return OverlayUI_Controller.instance.menuState; } }
    protected static ARStateController.ARMapState MapState { get { return ARStateController.Instance.currentState; } }

    /// <summary>A surface under the screen centre, and a tap that places the map on it.</summary>
    protected void Place()
    {
        Run("plane 0 0 0 2 2", "frames 1", "touch 540 960");
    }

    protected void PlaceAndLock()
    {
        Place();
        Run("click LockToggle", "frames 61");
    }

    /// <summary>Taps the screen where the object is seen.</summary>
    protected void Tap(string name)
    {
        var p = Camera.main.WorldToScreenPoint(Obj(name).transform.position);
        Run(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", p.x, p.y));
    }
}
