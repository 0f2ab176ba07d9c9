/*
 * Drives the settings panel. When shown, it reads the saved audio, control, speed and difficulty
 * choices into its toggles and indicators. It updates GlobalCtrl's static settings as the player
 * changes them, and on BackButton writes them to PlayerPrefs and the audio mixer. Awake must run
 * first, because every method uses the controls it finds by fixed child index. Update turns the
 * difficulty arrow toward arrowTarget and fades the music mixer level to match the music toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScript : MonoBehaviour
{
    public Color disabledColor;
    private Toggle musicToggle;
    private Toggle soundsToggle;
    private Toggle touchToggle;
    private Toggle buttonToggle;
    private Transform difficultArrow;

    private GameObject[] speedStick = new GameObject[3];

    /// <summary>
    /// Music fade rate in mixer units per second; at 200, going from 0 to -100 takes half a second.
    /// </summary>
    public float volumeTowSpeed;
    /// <summary>
    /// Z rotation in degrees for each difficulty, indexed by GlobalCtrl.difficultLevel.
    /// </summary>
    public float[] difficultaArrowRots;
    private Quaternion arrowTarget;

    float actVolume;

    /// <summary>
    /// Children by index: 1 is the music toggle, 2 the sound toggle, 3 holds the touch and button
    /// toggles, 4 the three speed sticks, and 5 the difficulty arrow.
    /// </summary>
    void Awake()
    {
        musicToggle = transform.GetChild(1).gameObject.GetComponent<Toggle>();
        soundsToggle = transform.GetChild(2).gameObject.GetComponent<Toggle>();
        difficultArrow = transform.GetChild(5).GetChild(0).GetChild(0).transform;
        touchToggle = transform.GetChild(3).GetChild(0).gameObject.GetComponent<Toggle>();
        buttonToggle = transform.GetChild(3).GetChild(1).gameObject.GetComponent<Toggle>();

        for (int s = 0; s < 3; s++)
        {
            speedStick[s] = transform.GetChild(4).GetChild(s).gameObject;
        }
    }

    void OnEnable()
    {
        // Volumes are saved as 0 or -100, so anything above -80 counts as on. With nothing saved,
        // the default 0 reads as on.
        musicToggle.isOn = PlayerPrefs.GetFloat("MusicVolume", 0) > -80;
        ChangeMusicToggle();
        // Starting actVolume at its target keeps Update from fading when the panel opens.
        actVolume = musicToggle.isOn ? 0 : -100;
        soundsToggle.isOn = PlayerPrefs.GetFloat("SFXVolume", 0) > -80;
        ChangeSFXToggle();
        touchToggle.isOn = GlobalCtrl.controlType == 0;
        buttonToggle.isOn = GlobalCtrl.controlType == 1;
        ChangeControlToggle(touchToggle);
        ChangeControlToggle(buttonToggle);

        DifficultChanged(GlobalCtrl.difficultLevel);

        for (int s = 0; s < 3; s++)
        {
            // Shows sticks up to the current speed, so speed 1 lights sticks 0 and 1.
            speedStick[s].SetActive(s <= GlobalCtrl.platformSpeed);
        }

    }

    #region ToggleActions
    void ChangeMusicToggle()
    {
        musicToggle.transform.GetChild(0).GetComponent<Image>().color = musicToggle.isOn ? Color.white : disabledColor;
        musicToggle.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = musicToggle.isOn ? Color.white : disabledColor;
        musicToggle.transform.GetChild(0).GetChild(1).gameObject.SetActive(musicToggle.isOn);
        musicToggle.transform.GetChild(0).GetChild(2).gameObject.SetActive(!musicToggle.isOn);
    }

    void ChangeSFXToggle()
    {
        soundsToggle.transform.GetChild(0).GetComponent<Image>().color = soundsToggle.isOn ? Color.white : disabledColor;
        soundsToggle.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = soundsToggle.isOn ? Color.white : disabledColor;
        soundsToggle.transform.GetChild(0).GetChild(1).gameObject.SetActive(!soundsToggle.isOn);
    }

    void ChangeControlToggle(Toggle tog)
    {
        tog.transform.GetChild(0).GetComponent<Image>().color = tog.isOn ? Color.white : disabledColor;
        tog.transform.GetChild(1).GetComponent<Text>().color = tog.isOn ? Color.white : disabledColor;
    }
    #endregion

    public void BackButton()
    {
        GlobalCtrl.instance.audioMixer.SetFloat("MusicVolume", musicToggle.isOn ? 0 : -100f);
        PlayerPrefs.SetFloat("MusicVolume", musicToggle.isOn ? 0 : -100f);
        GlobalCtrl.instance.audioMixer.SetFloat("SFXVolume", soundsToggle.isOn ? 0 : -100f);
        PlayerPrefs.SetFloat("SFXVolume", soundsToggle.isOn ? 0 : -100f);
        PlayerPrefs.SetInt("ControlType", GlobalCtrl.controlType);
        PlayerPrefs.SetInt("PlatformSpeed", GlobalCtrl.platformSpeed);
        PlayerPrefs.SetInt("Difficult", GlobalCtrl.difficultLevel);
        // Returns through the MainMenuCtrl on the parent object, which must have one.
        transform.parent.gameObject.GetComponent<MainMenuCtrl>().ShowMain();
    }

    public void SpeedChange(bool dir)
    {
        int speed = GlobalCtrl.platformSpeed;
        speed += dir ? 1 : -1;
        // Clamps to 0..2, so pressing up at speed 2 keeps it at 2.
        if (speed > 2)
            speed = 2;
        if (speed < 0)
            speed = 0;

        GlobalCtrl.platformSpeed = speed;

        for (int s = 0; s < 3; s++)
        {
            speedStick[s].SetActive(s <= speed);
        }

    }

    public void ControlChanged()
    {
        // If both toggles read on, button control wins because it is checked second.
        if (touchToggle.isOn)
            GlobalCtrl.controlType = 0;
        if (buttonToggle.isOn)
            GlobalCtrl.controlType = 1;
        ChangeControlToggle(touchToggle);
        ChangeControlToggle(buttonToggle);
    }

    public void DifficultChanged(int num)
    {
        GlobalCtrl.difficultLevel = num;
        // num must be a valid index into difficultaArrowRots.
        arrowTarget = Quaternion.Euler(0, 0, difficultaArrowRots[num]);
    }
    void Update()
    {
        float targetVolume = musicToggle.isOn ? 0 : -100;

        if(Mathf.Abs(arrowTarget.eulerAngles.z - difficultArrow.rotation.eulerAngles.z) > float.Epsilon)
        {
            // Uses unscaled time, so the arrow turns at 300 degrees per second even while the game
            // is paused.
            difficultArrow.rotation = Quaternion.RotateTowards(difficultArrow.rotation, arrowTarget, Time.unscaledDeltaTime * 300f);
        }

        if(Mathf.Abs(targetVolume - actVolume) > float.Epsilon)
        {
            // Follows scaled delta time, moving volumeTowSpeed units per second.
            actVolume = Mathf.MoveTowards(actVolume, targetVolume, volumeTowSpeed * Time.deltaTime);
            GlobalCtrl.instance.audioMixer.SetFloat("MusicVolume", actVolume);
        }
    }

    public void MusicChanged()
    {
        if (musicToggle.isOn)
        {
            // Only starts or stops playback; Update fades the volume itself.
            GlobalCtrl.instance.PlayMusic();
        }
        else
        {
            GlobalCtrl.instance.StopMusic();
        }
        ChangeMusicToggle();
    }


    public void SfXChanged()
    {
        // Sound effects switch at once, with no fade.
        GlobalCtrl.instance.audioMixer.SetFloat("SFXVolume", soundsToggle.isOn ? 0 : -100f);
        ChangeSFXToggle();
    }

}
