/*
 * Sound and display options panel: the sliders and the edge-blur buttons write each change
 * straight into the profile manager, and on each OnToggle the controls are refreshed from the
 * current profile so they show its stored values. Start caches the child controls by path,
 * subscribes the refresh handler and then deactivates the panel. The refresh handler needs those
 * references already set.
 */
using UnityEngine;
using UnityEngine.UI;

public class INTERFACE_OPTION_SOUND : INTERFACE_BASE
{
    Slider MusicSlider;
    Slider EffectSlider;
    Slider VoiceSlider;
    GameObject BlurOn;
    GameObject BlurOff;

    /// <summary>
    /// Pressing the visible "on" button turns blur off and swaps which button is shown, so the
    /// visible button matches the new setting.
    /// </summary>
    public void OnBlurOnButtonPressed() {
        this.BlurOff.SetActive(true);
        this.BlurOn.SetActive(false);

        GAMEOBJECT_MANAGER.ProfileManager.ChangeEdgeBlur(false);
    }

    public void OnBlurOffButtonPressed() {
        this.BlurOff.SetActive(false);
        this.BlurOn.SetActive(true);

        GAMEOBJECT_MANAGER.ProfileManager.ChangeEdgeBlur(true);
    }

    public void OnAudioEffectSliderChanged(float new_value)
    {
        GAMEOBJECT_MANAGER.ProfileManager.ChangeEffectVolume(new_value);
    }

    public void OnMusicSliderChanged(float new_value)
    {
        GAMEOBJECT_MANAGER.ProfileManager.ChangeMusicVolume(new_value);
    }

    public void OnVoiceSliderChanged(float new_value)
    {
        GAMEOBJECT_MANAGER.ProfileManager.ChangeVoiceVolume(new_value);
    }

    private void INTERFACE_OPTION_SOUND_OnToggle() {
        // Setting Slider.value can raise the slider's onValueChanged, which, if it is wired to the
        // handlers above, writes the same value back to the profile.
        MusicSlider.value = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().MusicVolume;
        EffectSlider.value = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume;
        VoiceSlider.value = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().VoiceVolume;
        if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EdgeBlurEnabled) {
            this.BlurOff.SetActive(false);
            this.BlurOn.SetActive(true);
        } else {
            this.BlurOff.SetActive(true);
            this.BlurOn.SetActive(false);
        }
    }

    private void Start ()
    {
        this.BlurOff = this.transform.FindChild("EdgeBlur/off").gameObject;
        this.BlurOn = this.transform.FindChild("EdgeBlur/on").gameObject;
        this.MusicSlider = this.transform.Find("SliderMusic").GetComponent<Slider>();
        this.EffectSlider = this.transform.Find("SliderFX").GetComponent<Slider>();
        this.VoiceSlider = this.transform.Find("SliderVoice").GetComponent<Slider>();
        OnToggle += INTERFACE_OPTION_SOUND_OnToggle;
        this.gameObject.SetActive(false);
	}
}
