/*
 * Holds a map point's lore card content and turns its rotation group to face the main camera every
 * frame, keeping the camera's up direction.
 */
using UnityEngine;

public class Hotspot : MonoBehaviour
{
    public LoreCardContent cardContent;
    
    [SerializeField] public Animator animator;

    [SerializeField] private Transform rotationGrp;
    
    private void LateUpdate()
    {
        rotationGrp.rotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position, Camera.main.transform.up);
    }
}
