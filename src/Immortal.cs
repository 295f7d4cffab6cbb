/*
 * Keeps one object alive across scene loads that turns the game's sound on or off by setting the
 * AudioMixer parameter "isSound" either to an unmuted level or to -80 dB. Each enable resets the
 * sound to unmuted.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class Immortal : MonoBehaviour {

    [SerializeField]
    private AudioMixer _audioMixed;

    public static Immortal instance = null;

    /// <summary>
    /// Never assigned, so it keeps the float default of 0, which means no attenuation.
    /// </summary>
    private float unmute; // mặc định khi mở lên
    private float mute = -80f;// mặt định khi mute âm thanh

    private string sound = "isSound";

    private void OnEnable() {
        _audioMixed.SetFloat(sound, unmute);
        instance = this;
        DontDestroyOnLoad(gameObject);

    }

    public void MuteSound() {
        _audioMixed.SetFloat(sound, mute);

    }

    public void UnmuteSound() {
        _audioMixed.SetFloat(sound, unmute);
    }
}
