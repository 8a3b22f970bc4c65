/*
 * Fires the VRTrigger actions after the camera has looked at this object for delay seconds. Each
 * frame it measures how far the object lies from the camera's forward line and counts it as looked
 * at when that distance is within radius. Each time the look state changes, it switches
 * objectsToActivateWhileLooking on or off and starts or drops the countdown.
 */
using UnityEngine;

public class VRTriggerByLooking : VRTrigger
{
    public GameObject[] objectsToActivateWhileLooking;

    [HideInInspector]
    public ScriptLib.SoftTimer timer;
    public float radius;
    public bool raycast;
    public bool repeat;
    private bool wasLookedAt;

    [HideInInspector]
    public bool isLookedAt {get;protected set;}
    public bool restartAnimation = true;
    public float delay = 5.0f;

    private double GetCountdown()
    {
        return timer != null ? timer.countDown : delay;
    }

    void Start()
    {
        wasLookedAt = false;
        isLookedAt = false;

        // A zero radius is derived from the mesh as the scaled bounds diagonal times 0.35: a 2×2×2
        // mesh at unit scale gives about 3.46 × 0.35 ≈ 1.21. Without a MeshFilter the radius stays
        // 0, and no distance is below it.
        if (radius == 0.0f) {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter!=null) {
                radius = Vector3.Scale(meshFilter.sharedMesh.bounds.size,transform.lossyScale).magnitude * 0.35f;
            }
        }
    }

    /// <summary>
    /// Gives the perpendicular distance from the object to the camera's forward line: d is the
    /// projection length along forward, and what remains after subtracting that point is the
    /// offset. Without a camera the distance is infinite, so the object is never looked at.
    /// </summary>
    private float GetLookDistance()
    {
        if (camera != null) {
            Vector3 pos = transform.position - camera.transform.position;
            float d=Vector3.Dot(pos, camera.transform.forward)/Vector3.Dot(camera.transform.forward, camera.transform.forward);
            Vector3 looksPosAtZero =  transform.position - (camera.transform.forward * d + camera.transform.position);
            return looksPosAtZero.magnitude;
        }
        return float.PositiveInfinity;
    }

    void Update()
    {
        float dist = GetLookDistance();
        isLookedAt = dist < radius;

        if (wasLookedAt != isLookedAt)
        {
            wasLookedAt = isLookedAt;
            int i = 0;
            int n = objectsToActivateWhileLooking.Length;
            while (n-- != 0)
            {
                // With restartAnimation, an Animation is rewound on look-away. Particle objects
                // are activated and played when looked at, but on look-away they are only stopped,
                // not deactivated; other objects simply follow the look state.
                if (restartAnimation && !isLookedAt && objectsToActivateWhileLooking[i].GetComponent<Animation>()!=null) {
                    objectsToActivateWhileLooking[i].GetComponent<Animation>().Rewind();
                }
                if (objectsToActivateWhileLooking[i].GetComponent<ParticleSystem>()!=null) {
                    if (isLookedAt) {
                        objectsToActivateWhileLooking[i].SetActive(isLookedAt);
                    }
                    if (isLookedAt) {
                        objectsToActivateWhileLooking[i].GetComponent<ParticleSystem>().Play();
                    } else {
                        objectsToActivateWhileLooking[i].GetComponent<ParticleSystem>().Stop();
                    }
                } else {
                    objectsToActivateWhileLooking[i].SetActive(isLookedAt);
                }

                i++;
            }
            if (isLookedAt) 
            {                        
                // A zero delay fires at once; otherwise a countdown starts, and looking away drops
                // it.
                if (delay != 0.0f) {
                    timer = new ScriptLib.SoftTimer(delay);    
                } else {
                    timer = null;
                    InvokeTriggerDelegates();
                }
            } 
            else
            {
                timer = null;
            }
        }
        if (timer!=null && timer.Process()) {
            InvokeTriggerDelegates();    
            // With repeat set, the timer is kept and processed again on later frames.
            if (!repeat) {
                timer = null;
            }
        }
    }
}
