/*
 * Static helpers: scene-graph lookups and reparenting, playing runtime clips on an Animation
 * component, asset unloading, an error dialog that returns to the title scene, and a spirit lookup
 * in the player's list. It also computes MD5 hex digests, decrypts AES-encrypted Base64 text, and
 * provides small mappings. The NewAudioController is found by object name and cached after the
 * first successful lookup. AnimationControl's tweens route every clip through AniPlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Common
{
    /// <summary>
    /// Cached after the first successful Find; while no such object exists, it stays null and is
    /// looked up again on each call.
    /// </summary>
    private static NewAudioController audioController;

    private static Dictionary<string, MySpirit> spiritSearchCache = new Dictionary<string, MySpirit>();

    /// <summary>
    /// Lookup table for AnswerRateMapingToClientIndex: server index 0 gives 3, and index 5 gives 0.
    /// </summary>
    private static int[] mappingServerToClientArray = new int[] { 3, 2, 1, 4, 5, 0 };

	public static void UnLoadAssets()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// Puts child under parent and resets its local position to zero and its local scale to one, so
	/// it sits unscaled at the parent's origin.
	/// </summary>
	public static void ChangeParent(GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
		child.transform.localPosition = Vector3.zero;
		child.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Checks direct children only and returns the first whose name matches exactly, or null.
	/// </summary>
	public static GameObject FindChild(GameObject go, string pName)
	{
		Transform transforms = go.transform;
		foreach (Transform t in transforms)
		{
			if (t.gameObject.name == pName)
			{
				return t.gameObject;
			}
		}
		return null;
	}
    
    /// <summary>
    /// Depth-first search of all descendants, testing each child before descending into it. The
    /// Contains test together with equal length amounts to an exact name match.
    /// </summary>
    public static GameObject DeepFind(GameObject go, string pName)
    {
        foreach (Transform transform in go.transform)
        {
            if (transform.name.Contains(pName) && transform.name.Length == pName.Length)
            {
                return transform.gameObject;
            }
            GameObject obj = DeepFind(transform.gameObject, pName);
            
            if (obj != null)
            {
                return obj;
            }
        }
        return null;
    }
    
    /// <summary>
    /// obj must already have an Animation component. The clip is registered under name and played;
    /// Play with the default mode stops other animations in the same layer.
    /// </summary>
    public static void AniPlay(GameObject obj, AnimationClip aniClip, string name)
	{
		Animation ani = obj.GetComponent<Animation>();
		aniClip.legacy = true;
		ani.AddClip(aniClip, name);
		ani.Play(name);
	}

    public static void BackToTitleScene()
    {
        Application.LoadLevel("TitleScene");
    }

    /// <summary>
    /// Shows an alert with a single confirm button. Its callback restores Time.timeScale to 1
    /// before loading the title scene, so the title scene does not start paused or slowed.
    /// </summary>
    public static void ShowCommonError()
    {
        DialogManager.Instance.ShowAlertDialog(string.Empty, "您的連線已中斷，請重新進入遊戲。 ", "確定", delegate
        {
            Time.timeScale = 1f;
            BackToTitleScene();
        });
    }

    /// <summary>
    /// Linear search of the player's spiritsArray, comparing pool_id as a string. Returns null when
    /// there is no player, no list, or no match.
    /// </summary>
    public static MySpirit SearchSpirit(string pooId)
	{
        MySpirit spirit = null;
        if (GlobalObjects.GetPlayer() != null && GlobalObjects.GetPlayer().spiritsArray != null)
        {
            spirit = GlobalObjects.GetPlayer().spiritsArray.Find(delegate(MySpirit s)
            {
                return s.pool_id.ToString() == pooId;
            });
        }
        return spirit;
	}

    /// <summary>
    /// Hashes the UTF-8 bytes of the input and writes each byte as two lowercase hex digits, for
    /// example byte 10 becomes "0a". This gives a 32-character string.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
        string hashString = "";
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }


    /// <summary>
    /// Decodes strToDecrypt from Base64 and decrypts it with AES, using the UTF-8 bytes of key and
    /// iv, then reads the result back as text. AesManaged defaults to CBC mode with PKCS7 padding,
    /// and key must encode to 16, 24 or 32 bytes and iv to 16, or assignment throws. Invalid Base64
    /// or bad padding also throws.
    /// </summary>
    public static string Decrypt(string strToDecrypt, string key, string iv)
    {

        UTF8Encoding ue = new UTF8Encoding();
        byte[] keyByte = ue.GetBytes(key);
        byte[] ivByte = ue.GetBytes(iv);
        byte[] strToDecryptByteArray = Convert.FromBase64String(strToDecrypt);
        string text = null;
        using (AesManaged aes = new AesManaged())
        {

            aes.Key = keyByte;
            aes.IV = ivByte;

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (MemoryStream ms = new MemoryStream(strToDecryptByteArray))
            {
                using (
                    CryptoStream cs = new CryptoStream(ms, decryptor,
                                                       CryptoStreamMode.Read))
                {

                    using (StreamReader sr = new StreamReader(cs))
                    {

                        text = sr.ReadToEnd();
                    }
                }
            }
        }

        return text;
    }

    /// <summary>
    /// Like UnLoadAssets, but also waits for pending finalizers after collecting.
    /// </summary>
    public static void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

	/// <summary>
	/// Answers the rate mapping to client index.
	/// </summary>
	/// <returns>
	/// The rate mapping to client index.
	/// </returns>
	/// <param name='serverInt'>
	/// Server int.
	/// </param>
	public static int AnswerRateMapingToClientIndex (int serverInt)
	{
		// Only indices 0 to 5 are valid; any other value throws IndexOutOfRangeException.
		return mappingServerToClientArray[serverInt];
	}

    /// <summary>
    /// Maps Water, Fire and Thunder to color names; any other type yields an empty string.
    /// </summary>
    public static string TypeToColorString(Spirit.Type effectType)
    {
        string colorStr = string.Empty;
        switch (effectType)
        {
            case Spirit.Type.Water:
                colorStr = "Blue";
                break;
            case Spirit.Type.Fire:
                colorStr = "Red";
                break;
            case Spirit.Type.Thunder:
                colorStr = "Yellow";
                break;
            default:
                break;
        }
        return colorStr;
    }

    /// <summary>
    /// Returns the cached controller, searching for the object named "NewAudioController" when
    /// nothing is cached yet; returns null while no such object is in the scene.
    /// </summary>
    public static NewAudioController GetAudioContorller()
    {
        if (audioController == null)
        {
            GameObject obj = GameObject.Find("NewAudioController");
            if (obj != null)
            {
                audioController = obj.GetComponent<NewAudioController>();
            }
        }
        return audioController;
    }
}
