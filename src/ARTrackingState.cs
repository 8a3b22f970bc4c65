/*
 * Turns the ARCore session status into a debounced bool and raises onValueChanged with it.
 * Regaining tracking counts at once, but a loss must last longer than lostTrackingDelay seconds
 * before hasTracking becomes false.
 */
using UnityEngine;
using UnityEngine.Events;
using GoogleARCore;

public class ARTrackingState : MonoBehaviour
{
    [System.Serializable]
    public class OnValueChangedEvent : UnityEvent<bool>
    { }

    [SerializeField] float lostTrackingDelay = 1f;

    bool hitCheckCalled;
    bool _hasTracking;
    bool inLostCount;
    float lostCount;

    public OnValueChangedEvent onValueChanged;

    public bool hasTracking
    {
        get
        {
            return _hasTracking;
        }
        set
        {
            _hasTracking = value;
            // The event fires on every assignment, not only on change, and LateUpdate assigns true
            // on every tracked frame.
            onValueChanged.Invoke(value);
        }
    }

    void LateUpdate()
    {
        if (Session.Status == SessionStatus.Tracking)
        {
            hasTracking = true;
            inLostCount = false;
        }
        else if (!inLostCount && hasTracking)
        {
            // The first untracked frame after tracking only records the time. For example, a loss
            // at 10.0 s with the 1 s delay sets hasTracking false on the first frame after 11.0 s.
            inLostCount = true;
            lostCount = Time.timeSinceLevelLoad;
        }
        else if (Time.timeSinceLevelLoad - lostCount > lostTrackingDelay)
        {
            inLostCount = false;
            hasTracking = false;
        }
    }
}
