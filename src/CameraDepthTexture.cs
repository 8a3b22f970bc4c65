/*
 * Makes the attached camera render a depth texture that shaders can sample.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraDepthTexture : MonoBehaviour
{
    void Awake()
    {
        Camera depthCamera = gameObject.GetComponent<Camera>();
        depthCamera.depthTextureMode = DepthTextureMode.Depth;
    }
}
