/*
 * Turns the label pivot about Y each late frame to match the main camera's ground-plane heading.
 */
using UnityEngine;

public class MapMarker : MonoBehaviour
{
    [SerializeField]
    private Transform LabelPivot;

    private void LateUpdate()
    {
        if (LabelPivot != null)
        {
            var cameraAngle = new Vector2(Camera.main.transform.up.x, Camera.main.transform.up.z).normalized;
            // Camera up along +Z gives 180 degrees.
            LabelPivot.localRotation = Quaternion.Euler(new Vector3(0, Mathf.Atan2(-cameraAngle.x, -cameraAngle.y) * Mathf.Rad2Deg, 0));
        }
    }
}
