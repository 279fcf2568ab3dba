/*
 * Loads a localization table from a JSON resource into a dictionary keyed by word id and returns
 * the English or Traditional Chinese text for a key. Init clears the table, parses the resource
 * record by record through SetJsonData and then sets the active language. LocaleText runs Init
 * with English if the table is still empty, picks the string for the active language and formats
 * it with optional arguments.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class LoadLocalizeData : Singleton<LoadLocalizeData>
{
    /// <summary>
    /// Resources path of a TextAsset holding a JSON array of records with id, zh_tw and eng fields.
    /// </summary>
    const string m_jsonDataPath = "Magic/LocalData";

    private SystemLanguage m_lang;
    private Dictionary<string, LocalizeWord> m_localizWordDict = new Dictionary<string, LocalizeWord>();

    public Dictionary<string, LocalizeWord> LocalizeWordDict
    {
        get { return m_localizWordDict; }
    }

    public SystemLanguage Language
    {
        get { return m_lang; }
    }

    public class LocalizeWord
    {
        public string m_eng;
        public string m_tw;

        public LocalizeWord(string tw, string eng)
        {
            m_eng = eng;
            m_tw = tw;
        }
    }

    void Start()
    {
        // Start always reloads the table and resets the language to English, replacing any
        // language set by an earlier Init call.
        Init(SystemLanguage.English);
    }

    public void Init(SystemLanguage sl)
    {
        m_localizWordDict.Clear();
        LoadLocalData();
        m_lang = sl;
    }

    public string LocaleText(string key, string[] argArray = null)
    {
        if (m_localizWordDict.Count == 0)
        {
            Init(SystemLanguage.English);
        }

        // The Dictionary indexer throws KeyNotFoundException for a missing key. Languages other
        // than the two cases below fall through to an empty string.
        LocalizeWord word = LocalizeWordDict[key];
        switch (m_lang)
        {
            case SystemLanguage.English:
                {
                    string txt = GetFormatLocaleWord(word.m_eng, argArray);
                    return txt;
                }

            case SystemLanguage.ChineseTraditional:
                {
                    string txt = GetFormatLocaleWord(word.m_tw, argArray);
                    return txt;
                }

        }

        return string.Empty;
    }

    private string GetFormatLocaleWord(string baseWord, string[] argArray)
    {
        string rawText;
        if (argArray != null)
        {
            // The string[] is passed as the params object[], so {0}, {1} map to array entries:
            // baseWord "Lv {0}" with {"5"} gives "Lv 5".
            rawText = string.Format(baseWord, argArray);
        }
        else
        {
            rawText = baseWord;
        }

        return rawText;
    }

    private void LoadLocalData()
    {
        TextAsset data = Resources.Load(m_jsonDataPath, typeof(TextAsset)) as TextAsset;
        JSONNode jsonNode = JSON.Parse(data.text);

        for (int index = 0; index < jsonNode.Count; index++)
        {
            SetJsonData(jsonNode[index]);
        }
    }

    private void SetJsonData(JSONNode json)
    {
        string wordID = (string)json["id"];
        string tw = (string)json["zh_tw"];
        string eng = (string)json["eng"];

        // The first record for an id wins; later duplicates are only logged.
        if (!m_localizWordDict.ContainsKey(wordID))
        {
            // The constructor takes tw before eng, the reverse of the field order.
            m_localizWordDict.Add(wordID, new LocalizeWord(tw, eng));
        }
        else
        {
            LogUtil.Info(wordID + " is Duplicate");
        }
    }

}
