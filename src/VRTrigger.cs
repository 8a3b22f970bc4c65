/*
 * Fires a trigger: activates every object in one list, then sends the named message to every
 * object in another.
 */
using UnityEngine;

public class VRTrigger : MonoBehaviour
{
    public GameObject[] objectsToMessageOnTrigger;

    public GameObject[] objectsToActivateOnTrigger;

    public string messageName = "OnTrigger";

    [HideInInspector]
    public Camera camera;

    /// <summary>
    /// An empty messageName skips the messages but not the activations; camera is set by
    /// VRTriggerActivator for subclasses to use.
    /// </summary>
    protected void InvokeTriggerDelegates()
    {
        int j=0;
        int n = objectsToActivateOnTrigger.Length;
        while (n-- != 0) {
            objectsToActivateOnTrigger[j].SetActive(true);
            j++;
        }

        if (messageName.Length>0) {
            j=0;
            n = objectsToMessageOnTrigger.Length;
            while (n-- != 0) {
                objectsToMessageOnTrigger[j].SendMessage(messageName);
                j++;
            }
        }
    }
}
