/*
 * Makes a Toggle a mute switch for the ambient and/or effects channels of the shared UI audio
 * controller; ambient is also silenced while a video is flagged as playing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class Audio_MuteToggle : MonoBehaviour 
{
    public bool controlsAMB;
    public bool controlsEFX;

    Toggle toggle;

    bool videoPlaying = false;
    bool ambMuted = false;
    bool efxMuted = false;

    void Awake()
    {
        toggle = gameObject.GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((bool a) => 
        {
            OnValueChanged();
        });
    }

    public void OnValueChanged()
    {
        if (UI_AudioController.instance)
        {
            if (controlsAMB)
            {
                // An off toggle means muted.
                ambMuted = !toggle.isOn;
            }

            if (controlsEFX)
            {
                efxMuted = !toggle.isOn;
            }
        }

        SetAudioLevels();
    }

    public void SetVideoState(bool state)
    {
        // Levels are re-applied at once so a video start or stop takes effect without a toggle
        // change.
        videoPlaying = state;
        SetAudioLevels();
    }

    void SetAudioLevels()
    {
        if (UI_AudioController.instance)
        {
            if(controlsAMB)
            {
                // Ambient stays silent while either muted or a video plays; effects below ignore
                // the video flag.
                UI_AudioController.instance.MuteAmbient(ambMuted || videoPlaying);
                UI_AudioController.instance.SetAmbientVolume(ambMuted || videoPlaying ? 0 : 1);
            }

            if(controlsEFX)
            {
                UI_AudioController.instance.MuteEfx(efxMuted);
                UI_AudioController.instance.SetEffectsVolume(efxMuted ? 0 : 1);
            }
        }
    }
}
