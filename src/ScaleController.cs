/*
 * Scales one object by pinching: Start registers a ScaleGestureRecognizer with FingersScript, and
 * each executing update multiplies scaleObject's scale and clamps it between minScale and maxScale
 * while shouldScale is true.
 */
using UnityEngine;
using DigitalRubyShared;
using GoogleARCore;
using Input = GoogleARCore.InstantPreviewInput;


public class ScaleController : MonoBehaviour
{
    [SerializeField]
    GameObject scaleObject;
    ScaleGestureRecognizer scaleGesture;
    
    static ScaleController instance;
    public static ScaleController Instance { get { return instance; } }
    public float minScale = 1f, maxScale = 10f;
    public bool shouldScale = true;
    

    /// <summary>
    /// Only the first instance stays; later ones are destroyed at the end of the frame.
    /// </summary>
    private void Awake()
    {
        if(instance != null)
        {            
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        CreateScaleGesture();
    }

    private void Update()
    {
    }

    void ScaleGestureCallback(GestureRecognizer gesture)
    {
        if (gesture.State == GestureRecognizerState.Executing)
        {
            if (shouldScale)
            {
                // Clamping checks x only and then sets all three axes, so the scale stays uniform
                // at the bound; 9 times 1.2 gives 10.8, which becomes 10 with maxScale 10.
                scaleObject.transform.localScale *= scaleGesture.ScaleMultiplier;
                if (scaleObject.transform.localScale.x < minScale)
                {
                    scaleObject.transform.localScale = new Vector3(minScale, minScale, minScale);
                }
                else if (scaleObject.transform.localScale.x > maxScale)
                {
                    scaleObject.transform.localScale = new Vector3(maxScale, maxScale, maxScale);
                }
            }
        }
    }

    private void CreateScaleGesture()
    {
        scaleGesture = new ScaleGestureRecognizer();
        scaleGesture.StateUpdated += ScaleGestureCallback;
        FingersScript.Instance.AddGesture(scaleGesture);
    }
}
