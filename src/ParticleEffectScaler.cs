/*
 * Keeps this particle object aligned with a target transform and passes the target's position and
 * scale, plus the rendering camera's view matrices, to a copy of the assigned material; while no
 * target is set, Update and OnWillRenderObject do nothing.
 */
using UnityEngine;

public class ParticleEffectScaler : MonoBehaviour {

    public Vector3 m_Rotation;
    public Material m_Material;
    public Transform m_ParticleObjectLocation;

    // Use this for initialization
    public void Start()
    {
        if (m_Material != null)
        {
            m_Material = Object.Instantiate(m_Material);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (m_ParticleObjectLocation == null)
        {
            return;
        }
        transform.position = m_ParticleObjectLocation.position;
        transform.rotation = m_ParticleObjectLocation.rotation;
        // Rotate runs after the copied rotation, so m_Rotation acts as an offset in degrees around
        // this object's own axes.
        transform.Rotate(m_Rotation);
    }

    public void OnWillRenderObject()
    {
        if (m_ParticleObjectLocation == null)
        {
            return;
        }
        Vector3 projectorPosition;
        projectorPosition = m_ParticleObjectLocation.position;
        projectorPosition.x /= m_ParticleObjectLocation.lossyScale.x;
        projectorPosition.y /= m_ParticleObjectLocation.lossyScale.y;
        projectorPosition.z /= m_ParticleObjectLocation.lossyScale.z;
        // Divides the position by the target's world scale per axis, then subtracts the position:
        // position (2,4,6) with scale (2,2,2) gives (1,2,3) minus (2,4,6), that is (-1,-2,-3).
        projectorPosition = projectorPosition - m_ParticleObjectLocation.position;

        ParticleSystem ps = GetComponent<ParticleSystem>();
        ParticleSystemRenderer psr = (ParticleSystemRenderer) ps.GetComponent<Renderer>() ;

        if (m_Material != null)
        {
            psr.material = m_Material;


            psr.sharedMaterial.SetVector("_Center", projectorPosition);
            psr.sharedMaterial.SetVector("_Scaling", m_ParticleObjectLocation.lossyScale);
            psr.sharedMaterial.SetMatrix("_Camera", Camera.current.worldToCameraMatrix);
            psr.sharedMaterial.SetMatrix("_CameraInv", Camera.current.worldToCameraMatrix.inverse);
        }
    }
}
