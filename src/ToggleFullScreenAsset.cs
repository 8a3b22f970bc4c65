using UnityEngine;

public class ToggleFullScreenAsset : MonoBehaviour
{
    [SerializeField]
    GameObject asset;

    [Tooltip("THIS IS A HACK GOTTA BACK IT BETTER!")]
    [SerializeField]
    GameObject closeButton;

    bool isAssetOn = false;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The close button is hidden while the asset is shown, so only one of the two is ever active.
    /// </summary>
    public void ToggleAsset()
    {
        isAssetOn = !isAssetOn;
        asset.SetActive(isAssetOn);
        closeButton.SetActive(!isAssetOn);
    }

    /// <summary>
    /// Resets to hidden on disable, so the asset never reopens already shown.
    /// </summary>
    public void OnDisable()
    {
        isAssetOn = false;
        asset.SetActive(isAssetOn);
        closeButton.SetActive(!isAssetOn);
    }
}
