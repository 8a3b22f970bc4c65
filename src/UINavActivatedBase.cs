/*
 * Base class for components that want lifecycle callbacks from their enclosing UINav. On Start it
 * finds the nearest UINav on this object or an ancestor and registers with AddMe, after which
 * UINav calls the virtual On methods during hard resets and transitions. A subclass that overrides
 * Start must call base.Start, or it is never registered.
 */
using UnityEngine;

public class UINavActivatedBase : MonoBehaviour {

    public UINav GetUINav () {
        GameObject curr = this.gameObject;    
        while (true) {
            UINav nav = curr.GetComponent<UINav> ();
            if (nav != null) {
                return nav;
            }

            Transform trns = curr.transform.parent;
            if (trns == null) {
                return null;
            }
            curr = trns.gameObject;
        }
    }

    virtual public void OnHardReset (UINav uinav) {
    }

    virtual public void OnUITransitionIn (UINav uinav) {
    }

    virtual public void OnUITransitionInDone (UINav uinav) {
    }

    virtual public void OnUITransitionOut (UINav uinav) {
    }

    virtual public void OnUITransitionOutDone (UINav uinav) {
    }

    virtual protected void Awake () {
    }

    virtual protected void Start () {
        UINav nav = GetUINav ();
        if (nav != null) {
            nav.AddMe (this);
        } else {
            Debug.LogError ("No UINav", gameObject);
        }
    }

    virtual protected void Update () {
    }
}
