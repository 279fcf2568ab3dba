/*
 * Nickname entry screen. Start loads a word filter from a Resources JSON array and prefills the
 * field with a saved FB name. On confirm the name is validated and stored in a static along with a
 * cleaned invite id, an analytics event is tracked, and EndAnimation loads any cached mission data
 * before the transition and the SelectCard scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleJSON;

public class NicknameControl : MonoBehaviour {

    public GameObject nameConfirmButton;
    public GameObject nameInputPanel;
	
	public UIGrid inputGrid;
	
	public UIInput nameInput;
	public UIInput inviteIDInput;

    /// <summary>
    /// Static, so the accepted values are still available after the scene changes.
    /// </summary>
    public static string nickname;
    public static string inviteID;

    List<string> stringFilterList = new List<string>();
    
    string uuid;
    
	
	void Awake()
	{
        ButtonControl.AddEventListenerComponent(nameConfirmButton, OnNameConfirm);
	}
	
	// Use this for initialization
	void Start () 
	{

		StartCoroutine(StartAnimation());

		TransitionMaskController.TransitionEnd();

        // The chart must be a JSON array of strings, and each element becomes one entry that
        // IsStringLegal rejects as a substring.
        JSONNode json = JSON.Parse(((TextAsset)Resources.Load("StringFilterChart", typeof(TextAsset))).text);

        for (int i = 0; i < json.Count; i++)
        {
            stringFilterList.Add((string)json[i]);
        }

		string defaultName = string.Empty;
		string loadFBName = PlayerPrefs.GetString("FBName", string.Empty);

		if (loadFBName != string.Empty)
		{
			defaultName = loadFBName;
			nameInput.value = defaultName;
		}
    }

    void OnNameConfirm(GameObject go)
    {	
		if (nameInput.value != string.Empty)
		{		
			if (IsStringLegal(nameInput.value))
			{
                nickname = nameInput.value;
                inviteID = inviteIDInput.value;
                // Commas and spaces are removed, so "12, 345" becomes "12345". Any other character
                // is kept.
                inviteID = System.Text.RegularExpressions.Regex.Replace(inviteID, ",", string.Empty);
                inviteID = System.Text.RegularExpressions.Regex.Replace(inviteID, " ", string.Empty);
                StartCoroutine(EndAnimation());


                EventProperties properties = new EventProperties();
                properties.AddProperty("time", DateTimeUtil.GetNowTimestamp().ToString());
                AnalyticsManager.TrackEvent("new_naming", properties);
            }
            else
            {
                GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "此暱稱無法使用", "確定");
            }
        }
    }



    #region BasicFunc

    bool IsStringLegal(string str)
    {
        // Rejects an empty name, any double quote or backslash, and any name containing a filter
        // entry, matched as a case-sensitive substring.
        if (str.Length <= 0)
        {
            return false;
        }

        if (str.IndexOf("\"") != -1)
        {
            return false;
        }

        if (str.IndexOf(@"\") != -1)
        {
            return false;
        }

        for (int i = 0; i < stringFilterList.Count; i++)
        {
            if (str.IndexOf(stringFilterList[i]) != -1)
            {
                return false;
            }
        }

        return true;
    }

    #endregion
	
	IEnumerator StartAnimation()
	{
        yield return new WaitForSeconds(TransitionMaskController.TransitionEnd());
    }
	
	IEnumerator EndAnimation()
	{	
		// Waits for LoadMissionData to finish, so battleRelatedData reflects the cache before the
		// scene changes.
		yield return StartCoroutine(GlobalObjects.LoadMissionData());
		
        yield return new WaitForSeconds(1f);
		
		yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));

        Application.LoadLevel("SelectCard");
	}
}
