/*
 * Plays a random entry of clips through the shared UI audio controller when this object's Button
 * is clicked or its Toggle changes value.
 */
using UnityEngine;
using UnityEngine.UI;

public class Audio_BtnEFX : MonoBehaviour 
{
    public AudioClip[] clips;

    void Awake() 
    {
        // A Button wins over a Toggle; with neither, only a warning is logged.
        if (gameObject.GetComponent<Button> ()) 
        {
            gameObject.GetComponent<Button> ().onClick.AddListener (() => 
            {
                PlayClip ();
            });
        } 
        else if (gameObject.GetComponent<Toggle> ()) 
        {
            gameObject.GetComponent<Toggle> ().onValueChanged.AddListener ((bool a) => 
            {
                PlayClip ();
            });
        } 
        else
        {
			Debug.LogWarning(gameObject.name + " contains no button/toggle.");
        }
    }

    public void PlayClip()
    {
        // Does nothing while no controller instance exists.
        if(UI_AudioController.instance)
        {
            UI_AudioController.instance.PlayRandom(clips);
        }
    }
}
