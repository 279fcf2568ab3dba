/*
 * Drives the options screen's toggles for background music, sound effects and the RE setting, each
 * shown as an on/off pair of buttons of which only one is active. Start syncs the pairs with
 * stored PlayerPrefsX flags and wires click handlers. Each handler swaps the visible button and
 * saves the flag, and the music handlers also ask the audio controller to reapply muting. Start
 * also hides the Facebook button once a token is stored and shows the RE row only when support is
 * flagged.
 */
using UnityEngine;

public class OptionsControl : MonoBehaviour {


	public GameObject bgmButtonOn;
	public GameObject bgmButtonOff;
	public GameObject seButtonOn;
	public GameObject seButtonOff;

    public GameObject reButtonOn;
    public GameObject reButtonOff;


    public GameObject fbButton;
    public GameObject resetButton;
    
    private void Start()
	{
        // Each pair reads its flag twice with the same default (true for music and effects, false
        // for RE); the two defaults must stay matched, or both buttons could show at once.
        bgmButtonOn.SetActive(PlayerPrefsX.GetBool("isBGMOn", true));
        bgmButtonOff.SetActive(!PlayerPrefsX.GetBool("isBGMOn", true));

        seButtonOn.SetActive(PlayerPrefsX.GetBool("isSEOn", true));
        seButtonOff.SetActive(!PlayerPrefsX.GetBool("isSEOn", true));

        reButtonOn.SetActive(PlayerPrefsX.GetBool("isREOn", false));
        reButtonOff.SetActive(!PlayerPrefsX.GetBool("isREOn", false));

        ButtonControl.AddEventListenerComponent(bgmButtonOff, OnBGMButtonOffClick);
        ButtonControl.AddEventListenerComponent(bgmButtonOn, OnBGMButtonOnClick);

        ButtonControl.AddEventListenerComponent(seButtonOff, OnSEButtonOffClick);
        ButtonControl.AddEventListenerComponent(seButtonOn, OnSEButtonOnClick);

        ButtonControl.AddEventListenerComponent(reButtonOff, OnREButtonOffClick);
        ButtonControl.AddEventListenerComponent(reButtonOn, OnREButtonOnClick);

        if (PlayerPrefs.GetString ("FBToken", string.Empty) != string.Empty)
        {
            fbButton.gameObject.SetActive (false);
        }

        bool isReSupport = PlayerPrefsX.GetBool("IsSuppportRecord", false);
        ShowRecordSettingButton (isReSupport);

    }



    private void Update()
    {
    }

	/// <summary>
	/// Clicking the Off button turns the setting on, and clicking the On button turns it off.
	/// </summary>
	void OnBGMButtonOffClick(GameObject button)
	{
		bgmButtonOn.SetActive(true);
		bgmButtonOff.SetActive(false);
        PlayerPrefsX.SetBool("isBGMOn", true);

        // When no audio controller exists, the mute update is skipped.
        if (NewAudioController.GetInstance() != null)
        {
            NewAudioController.GetInstance().BGMMuteUpdate();
        }
	}

	void OnBGMButtonOnClick(GameObject button)
	{
		bgmButtonOn.SetActive(false);
		bgmButtonOff.SetActive(true);
        PlayerPrefsX.SetBool("isBGMOn", false);

        if (NewAudioController.GetInstance() != null)
        {
            NewAudioController.GetInstance().BGMMuteUpdate();
        }
    }

	void OnSEButtonOffClick(GameObject button)
	{
        seButtonOn.SetActive(true);
		seButtonOff.SetActive(false);
        PlayerPrefsX.SetBool("isSEOn", true);
	}

	void OnSEButtonOnClick(GameObject button)
	{
		seButtonOn.SetActive(false);
		seButtonOff.SetActive(true);
        PlayerPrefsX.SetBool("isSEOn", false);
	
	}
    void OnREButtonOffClick(GameObject button)
    {
        reButtonOn.SetActive(true);
        reButtonOff.SetActive(false);
        PlayerPrefsX.SetBool("isREOn", true);
    }

    void OnREButtonOnClick(GameObject button)
    {
        reButtonOn.SetActive (false);
        reButtonOff.SetActive (true);
        PlayerPrefsX.SetBool ("isREOn", false);

    }

    void ShowRecordSettingButton(bool isShow)
    {
        // Toggles the parent of the RE On button rather than the buttons themselves.
        reButtonOn.transform.parent.gameObject.SetActive (isShow);
    }

}
