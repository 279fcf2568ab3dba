using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Logo scene controller, the game's boot. Keeps the device uuid, downloads the master data
/// (update, card, stage and card-appear JSON) into GlobalObjects, then goes on to the TitleScene.
/// </summary>
[RequireComponent(typeof(MAComponent))]
public class LogoControl : MonoBehaviour
{
    /// <summary>
    /// One entry of update.json: the file name (hash) of a master data file.
    /// </summary>
    public class UpdateObject
    {
        public string hash;
    }

    DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
    Dictionary<string, UpdateObject> updateDict = new Dictionary<string, UpdateObject>();
    string dataURL;

    void Start()
    {
        if (PlayerPrefs.GetString("uuid", string.Empty) == string.Empty)
        {
            PlayerPrefs.SetString("uuid", Guid.NewGuid().ToString());
        }
        PlayerPrefsX.SetBool("IsSuppportRecord", Everyplay.IsRecordingSupported());

        // The constructor sets apiURL for the chosen apiType; the data files sit under it.
        new APIBase();
        dataURL = APIBase.apiURL + "data/";
        // The image address saved by the last login; before any login (the tutorial) the images sit beside the data.
        GlobalObjects.PicURL = PlayerPrefs.GetString("picURL", APIBase.apiURL + "img/");
        DownloadUpdate();
    }

    /// <summary>
    /// update.json is always downloaded again; the files it names carry their hash and are kept.
    /// </summary>
    void DownloadUpdate()
    {
        downloadFileComponent.DownloadUpdateJson(gameObject, dataURL, "json", OnUpdateJson, true);
    }

    void OnUpdateJson(JSONNode json)
    {
        if (json == null) { OnDownloadError(); return; }
        GlobalObjects.SetExpChart(json["exp"]);
        GlobalObjects.SetSpiritExpChart(json["spirit_exp"]);
        GlobalObjects.SetBpChart(json["bp"]);
        foreach (string key in new string[] { "cardall", "stageall", "cardappear" })
        {
            updateDict[key] = new UpdateObject { hash = json[key] };
        }
        downloadFileComponent.DownloadCardAllJson(gameObject, dataURL, updateDict["cardall"].hash, OnCardAllJson);
    }

    void OnCardAllJson(JSONNode json)
    {
        if (json == null) { OnDownloadError(); return; }
        GlobalObjects.allCardData = new List<MySpirit>();
        for (int i = 0; i < json.Count; i++)
        {
            GlobalObjects.allCardData.Add(new MySpirit(json[i]));
        }
        downloadFileComponent.DownloadStageAllJson(gameObject, dataURL, updateDict["stageall"].hash, OnStageAllJson);
    }

    /// <summary>
    /// Cities hold stages and stages hold missions; each key is the name of the field it fills.
    /// </summary>
    void OnStageAllJson(JSONNode json)
    {
        if (json == null) { OnDownloadError(); return; }
        GlobalObjects.allCityData = new List<City>();
        for (int i = 0; i < json.Count; i++)
        {
            City city = new City();
            city.id = json[i]["id"].AsInt;
            city.name = json[i]["name"];
            for (int j = 0; j < json[i]["stages"].Count; j++)
            {
                city.stages.Add(new Stage(json[i]["stages"][j]));
            }
            GlobalObjects.allCityData.Add(city);
        }
        downloadFileComponent.DownloadCardAppearJson(gameObject, dataURL, updateDict["cardappear"].hash, OnCardAppearJson);
    }

    /// <summary>
    /// Keyed by card id, each entry lists the missions where that card appears.
    /// </summary>
    void OnCardAppearJson(JSONNode json)
    {
        if (json == null) { OnDownloadError(); return; }
        foreach (MySpirit card in GlobalObjects.allCardData)
        {
            JSONNode missions = json[card.id.ToString()];
            if (missions.Count > 0)
            {
                card.appearList = new List<int>();
                for (int i = 0; i < missions.Count; i++)
                {
                    card.appearList.Add(missions[i].AsInt);
                }
            }
        }
        StartCoroutine(EndAnimation());
    }

    void OnDownloadError()
    {
        GetComponent<MAComponent>().ShowAlertDialog(string.Empty, "資料下載失敗，請確認網路連線後重試。", "重試", DownloadUpdate);
    }

    IEnumerator EndAnimation()
    {
        yield return new WaitForSeconds(TransitionMaskController.TransitionStart(false));
        Application.LoadLevel("TitleScene");
    }
}
