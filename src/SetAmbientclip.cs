using UnityEngine;

public class SetAmbientclip : MonoBehaviour
{

    [SerializeField]
    AudioClip clip;
    // Start is called before the first frame update
    void Start()
    {
        // With no audio controller the ambient clip is silently skipped.
        if (UI_AudioController.instance)
        {
            UI_AudioController.instance.SetAmbient(clip);
        }
    }
}
