/*
 * Sets the volume of a video player's first audio track from a toggle: on gives full volume and
 * off gives silence.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[RequireComponent(typeof(Toggle))]
public class Lore_VideoMuteOnToggle : MonoBehaviour
{
    [SerializeField] private VideoPlayer player;
    private Toggle toggle;

    private void Awake()
    {
        toggle = gameObject.GetComponent<Toggle>();
        // The listener ignores the value the event passes and reads toggle.isOn itself.
        toggle.onValueChanged.AddListener(delegate { OnValueChanged(); });
    }

    public void OnValueChanged()
    {
        player.SetDirectAudioVolume (0, toggle.isOn ? 1 : 0);
    }
}
