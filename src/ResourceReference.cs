/*
 * Holds the prefab components assigned in the inspector and maps each ResourcePreb key to one of
 * them in resouceDict. ResourceLoadManager instantiates this object from Resources, calls Init
 * once, and then looks up prefabs by key to instantiate them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceReference : MonoBehaviour
{
    //UIにアタッチされているオブジェクト毎のricからオブジェトをインスタンス化するようにしようと思います

    //====== 常用UI ======//
    public SealUnLockUIController sealUnlockPreb;
    public RequestListController requestMessagePrb;     //リクエスト一覧と承諾
    public RequestMPListController requestMpPreb;     //MP一覧と承諾
    public DialogControl dialogPreb;

    public DialogControl dialogMissionPreb;

    public InvokeAnimControl invokeAnimPreb;    //フィーバータイム開始前のアニメーション

    public OwlAnimControl owlAnimPreb;
    public OwlDialogControl owlDialogPreb;

    public NewCardSceneController newCardScenePreb;
    public RankInfoObjectController rankInfoPreb;

    public TouchEffectController touchEffectPreb;



    /// <summary>
    /// This is empty until Init runs, so lookups made before Init find no prefabs.
    /// </summary>
    public Dictionary<ResourcePreb, MonoBehaviour> resouceDict = new Dictionary<ResourcePreb, MonoBehaviour>();


    private void Start()
    {

        // Keeps this object across scene loads, so the table built by Init stays available and
        // ResourceLoadManager does not need to load it again.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate key, so Init must run only once on
    /// each instance.
    /// </summary>
    public void Init()
    {
        resouceDict.Add(ResourcePreb.Dialog, dialogPreb);
        resouceDict.Add(ResourcePreb.DialogMission, dialogMissionPreb);
        resouceDict.Add(ResourcePreb.RequestMessage, requestMessagePrb);
        resouceDict.Add(ResourcePreb.RequestMp, requestMpPreb);
        resouceDict.Add(ResourcePreb.SealUnlock, sealUnlockPreb);
        resouceDict.Add(ResourcePreb.InvokeAnim, invokeAnimPreb);
        resouceDict.Add(ResourcePreb.OwlAnim, owlAnimPreb);
        resouceDict.Add(ResourcePreb.OwlDialog, owlDialogPreb);
        resouceDict.Add(ResourcePreb.NewCardScene, newCardScenePreb);
        resouceDict.Add(ResourcePreb.RankInfo, rankInfoPreb);

        resouceDict.Add(ResourcePreb.TouchEffect, touchEffectPreb);

    }

}
