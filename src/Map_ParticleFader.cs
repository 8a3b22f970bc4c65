/*
 * Pushes fadeValue into the mist material's fade and the fog tint's alpha every frame, in the
 * editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Map_ParticleFader : MonoBehaviour
{
    [SerializeField]
    private Material mistMaterial;
    [SerializeField]
    private Material fogMaterial;
    [Range(0.0f, 1.0f)]
    public float fadeValue = 1;
    private void Update()
    {
        mistMaterial.SetFloat("_Fade", fadeValue);
        fogMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, fadeValue));
    }
}
