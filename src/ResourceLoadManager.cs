/*
 * Keeps at most one live instance per ResourcePreb key in instDict. A new instance is made from
 * the prefab registered in a ResourceReference, which is loaded from Resources the first time it
 * is needed. An instance already cached is moved under the new parent rather than made again.
 * DestroyUI destroys the cached object, drops its key and unloads unused assets.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceLoadManager : Singleton<ResourceLoadManager>
{
    private ResourceReference reference;
    private string resourceReferencePath = "ResourceReference";

    public Dictionary<ResourcePreb, MonoBehaviour> instDict = new Dictionary<ResourcePreb, MonoBehaviour>();

    /// <summary>
    /// Every public method calls this first, so the prefab table is built once, on first use.
    /// </summary>
    private void CheckReference()
    {
        if (reference == null)
        {
            GameObject prb = (GameObject)Instantiate(Resources.Load(resourceReferencePath));
            reference = prb.GetComponent<ResourceReference>();
            reference.Init();
        }
    }

    //プレファブ生成
    private T GetInstComponent<T>(GameObject parent, GameObject preb) where T : Component
    {
        GameObject go = NGUITools.AddChild(parent, preb);
        return go.GetComponent<T>();
    }

    //プレファブ生成までひとまとめ版
    public T GetInst<T>(GameObject parent, ResourcePreb preb) where T : MonoBehaviour
    {
        CheckReference();   

        T ctrl;
        // Unity's == null also catches an instance that has been destroyed elsewhere, so a stale
        // entry is replaced rather than reused.
        if (!instDict.ContainsKey(preb) || instDict[preb] == null)
        {
            // The key must be registered in ResourceReference.Init, or this lookup throws
            // KeyNotFoundException.
            ctrl = GetInstComponent<T>(parent, reference.resouceDict[preb].gameObject);

            if (!instDict.ContainsKey(preb))
                instDict.Add(preb, ctrl);
            else
            {
                instDict[preb] = ctrl;
                
            }


        }
        else
        {


            ctrl = instDict[preb] as T;
            Common.ChangeParent(parent, ctrl.gameObject);
            

        }
       

        return ctrl;
    }
    public void DestroyUI(ResourcePreb preb)
    {
        CheckReference();
        // A key with no cached entry throws KeyNotFoundException here, so call this only after
        // GetInst for that key.
        GameObject g = instDict[preb].gameObject;
        Destroy(g);
        instDict.Remove(preb);

        Common.UnloadUnusedAssets();
    }
}
