/*
 * Links a UI slider to the AudioMixer parameter named by ExposedParameterName and mirrors its
 * level in the GameConfiguration singleton. AdjustVolume pushes the slider value to the mixer and
 * the config, then plays an optional click. InitVolume works the other way, loading the stored
 * level into the slider and the mixer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class VolumeSliderControl : MonoBehaviour
{
    public string ExposedParameterName;
    public Slider SliderObject;

    public AudioMixer CentralMixer;

    public AudioSource MenuSelectSound;


    public void AdjustVolume()
    {
        float newLevel = SliderObject.value;
        CentralMixer.SetFloat(ExposedParameterName, newLevel);

        GameConfiguration config = GameConfiguration.Instance;
        // Only these three names are saved; any other name still reaches the mixer but is not
        // stored.
        if (ExposedParameterName == "MasterVolume")
        {
            config.MasterVolume = newLevel;
        }
        else if (ExposedParameterName == "MusicVolume")
        {
            config.MusicVolume = newLevel;
        }
        else if (ExposedParameterName == "EffectsVolume")
        {
            config.EffectsVolume = newLevel;
        }

        if (MenuSelectSound == null) { return; }
        MenuSelectSound.Play();
    }

    /// <summary>
    /// A name that matches none of the three changes nothing here, leaving the slider and the mixer
    /// as they were.
    /// </summary>
    public void InitVolume()
    {
        GameConfiguration config = GameConfiguration.Instance;
        if (ExposedParameterName == "MasterVolume")
        {
            SliderObject.value = config.MasterVolume;
            CentralMixer.SetFloat(ExposedParameterName, config.MasterVolume);
        }
        else if (ExposedParameterName == "MusicVolume")
        {
            SliderObject.value = config.MusicVolume;
            CentralMixer.SetFloat(ExposedParameterName, config.MusicVolume);
        }
        else if (ExposedParameterName == "EffectsVolume")
        {
            SliderObject.value = config.EffectsVolume;
            CentralMixer.SetFloat(ExposedParameterName, config.EffectsVolume);
        }
    }
}
