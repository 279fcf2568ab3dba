/*
 * Fills a UILabel's text from a localisation key and applies per-language font size, spacing and
 * colour, and can place another object beside the label. At runtime Init sets the text and places
 * the follower, and the first Update applies the setting that matches LoadLocalizeData's current
 * language. SaveNowSetting and LoadSetting work on m_nowEditorLanguage instead: the first stores
 * the label's current look into m_setting, and the second applies it back to the label.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleLocaleTextTranslate : MonoBehaviour {
	[System.Serializable]
	public class LanguageSetting{
		public SystemLanguage m_lang;
		public int m_fontSize;
		public int m_spaceX;
		public int m_spaceY;
		public Color m_color;
		public float m_flowLength = 20f;
	}

	public string m_key;
	public string m_exStringAfterKey = string.Empty;
	public bool m_isNoChangeLine = false;
	[SerializeField] public List<LanguageSetting> m_setting;

	public SystemLanguage m_nowEditorLanguage = SystemLanguage.English;
	
	public List<SimpleLocaleTextTranslate> m_refereceWordList;
	public GameObject m_followAfterText;
	public float m_fowllowRelaHeight;
	public bool m_followRightDir = true;
	public float m_flowLength = 20f;


	//private vars
	bool m_init;
	UILabel m_targetLabel;
	bool m_isSet = false;
	
	void Start () {
		if (!m_init)
			Init ();
	}

	void Update(){
		// This check runs every frame, so if other code clears the label, the next frame refills
		// it from the key. An empty or null key leaves the label blank.
		if (m_targetLabel.text == string.Empty && m_key != string.Empty && m_key != null){
			m_targetLabel.text = SimpleTranslate();
		}

		//load all setting to show
		if (!m_isSet) {
			SystemLanguage nowLanguage = LoadLocalizeData.Instance.Language;
			if (m_setting.Count != 0){
				foreach (LanguageSetting ls in m_setting){
					if (nowLanguage == ls.m_lang){
						SetFont(ls);
						SetFollowText();
					}
				}
			}

			// The flag is set even when no entry matches, so settings are applied at most once per
			// component and a later language change is not picked up.
			m_isSet = true;
		}
	}

	public void SaveNowSetting(){
		UILabel targetLabel = GetComponent<UILabel> ();

		bool haveExist = false;
		LanguageSetting newSetting = GetEditorLanguageSetting (targetLabel);

		//setting exist
		for (int i = 0; i < m_setting.Count; ++i) {
			if (m_setting[i].m_lang == m_nowEditorLanguage)
			{
				// Every entry for the editor language is overwritten. If duplicates exist, each
				// one receives the same new setting.
				m_setting[i] = newSetting;
				haveExist = true;
			}
		}

		//setting no exist
		if (!haveExist) {
			m_setting.Add (newSetting);
		}
	}

	public void LoadSetting(){
		UILabel targetLabel = GetComponent<UILabel> ();

		for (int i = 0; i < m_setting.Count; ++i) {
			if (m_setting[i].m_lang == m_nowEditorLanguage)
			{
				SetFont(m_setting[i], targetLabel);
			}
		}

		// Turning the label off and on makes Unity run its disable and enable handlers after the
		// new values are written.
		targetLabel.enabled = false;
		targetLabel.enabled = true;
	}

	/// <summary>
	/// The new setting copies only size, spacing and colour, so its m_flowLength keeps the default
	/// of 20.
	/// </summary>
	private LanguageSetting GetEditorLanguageSetting(UILabel targetLabel){
		LanguageSetting newSetting = new LanguageSetting();
		newSetting.m_lang = m_nowEditorLanguage;
		newSetting.m_fontSize = targetLabel.fontSize;
		newSetting.m_spaceX = targetLabel.spacingX;
		newSetting.m_spaceY = targetLabel.spacingY;
		newSetting.m_color = targetLabel.color;

		return newSetting;
	}

	void Init(){
		m_init = true;
		m_targetLabel = GetComponent<UILabel> ();
		if (m_key != string.Empty && m_key != null)
			m_targetLabel.text = SimpleTranslate();

		SetFollowText ();
	}

	/// <summary>
	/// The cached runtime label takes priority over the argument. The editor path passes its own
	/// label because m_targetLabel is set only by Init.
	/// </summary>
	void SetFont(LanguageSetting ls, UILabel label = null){
		UILabel target = null;
		if (m_targetLabel != null)
			target = m_targetLabel;
		else if (label != null)
			target = label;
		else
			LogUtil.Error ("You Dont have target label");

		target.fontSize = ls.m_fontSize;
		target.spacingX = ls.m_spaceX;
		target.spacingY = ls.m_spaceY;
		target.color = ls.m_color;
	}

	void SetFollowText(){
		// Init also calls this method. Init sets m_init before that call, so the two methods don't
		// recurse into each other.
		if (!m_init)
			Init ();
		
		if (m_followAfterText != null) {
			int dir = m_followRightDir ? 1 : -1;
			if(m_targetLabel.pivot == UIWidget.Pivot.Center){
				// Centre pivot: width 100, flow 20 gives x = 70 to the right and -70 to the left of the label's x.
				// The integer halving turns width 101 into 50.
				m_followAfterText.transform.localPosition = new Vector3 (m_targetLabel.transform.localPosition.x + (m_flowLength + m_targetLabel.width / 2) * dir, m_targetLabel.transform.localPosition.y + m_fowllowRelaHeight, 0);
			}else{
				m_followAfterText.transform.localPosition = this.gameObject.transform.localPosition + new Vector3 (m_flowLength + m_targetLabel.width * dir, 0, 0);
			}
		}
	}

	private string SimpleTranslate(){
		string keyString = LoadLocalizeData.Instance.LocaleText (m_key);
		// Trim removes newlines only at the two ends of the text, not inside it.
		if (m_isNoChangeLine)
			keyString = keyString.Trim (new char[]{ '\n' });

		// The suffix is added after the trim, so any newlines in the suffix are kept.
		if (m_exStringAfterKey != string.Empty)
			keyString += m_exStringAfterKey;

		return keyString;
	}
}
