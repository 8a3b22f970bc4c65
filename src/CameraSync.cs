/*
 * Keeps a UI camera matched to the AR camera, copying the projection matrix once on the first
 * Update and the field of view every frame.
 */
using UnityEngine;

public class CameraSync : MonoBehaviour
{
    [SerializeField] private Camera uiCamera;
    [SerializeField] private Camera arCamera;

    bool sync;

    void Start() {
    }

    void Update()
    {
        if (!sync)
        {
            uiCamera.projectionMatrix = arCamera.projectionMatrix;
            sync = true;
        }

        uiCamera.fieldOfView = arCamera.fieldOfView;
    }
}
