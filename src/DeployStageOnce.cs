/*
 * Hides the assigned AnchorStage when the scene starts. If none is assigned, it only logs a
 * message and changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeployStageOnce : MonoBehaviour
{
    public GameObject AnchorStage;
    GameObject _previousAnchor;

    public bool shouldPlace = true;

    public void Start()
    {
        if (AnchorStage == null)
        {
            Debug.Log("AnchorStage must be specified");
            return;
        }

        AnchorStage.SetActive(false);
    }

    public void Awake()
    {
    }

    public void OnDestroy()
    {
    }
}
