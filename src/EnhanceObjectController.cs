/*
 * Plays the absorb animation. Init clears the card images, shows one frame per consumed material
 * with a border chosen by type, and downloads the material sprites and the main card texture. Each
 * finished download lowers a counter, and when it reaches zero the loading mask is hidden and the
 * Animator starts. The animation stops after six seconds or on a mouse tap, whichever comes first,
 * and the callback runs once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnhanceObjectController : MonoBehaviour {

	public UI2DSprite[] matSpiritsSprite;
	public Material mainSpiritMat;

	/// <summary>
	/// Downloads still pending: one per material plus the main texture.
	/// </summary>
	int downloadflag;
	BattleDelegate.VoidDelegate callback;
	/// <summary>
	/// True while the animation runs; both stop paths check and clear it, so the callback fires
	/// only once.
	/// </summary>
	bool isPlaying;

	public void Init(MySpirit mainSpirit, List<int> matSpiritIds, BattleDelegate.VoidDelegate callback = null) {
		this.callback = callback;
		downloadflag = matSpiritIds.Count + 1;

		LoadingAPIMaskController.GetInstance ();

		mainSpiritMat.mainTexture = null;
		for(int i = 0 ; i < matSpiritsSprite.Length ; i ++) {
			matSpiritsSprite[i].sprite2D = null;
		}
		if (matSpiritIds.Count > 0) {
			DownloadFileComponent downFileComponent = new DownloadFileComponent();
			for(int i = 0 ; i < matSpiritsSprite.Length ; i ++) {
				if (i < matSpiritIds.Count) {
					matSpiritsSprite[i].gameObject.SetActive(true);

					Spirit.Type type = GlobalObjects.allCardData.Find(c => c.id == matSpiritIds[i]).type;
					switch(type) {
					case Spirit.Type.Fire: matSpiritsSprite[i].transform.GetChild(0).GetComponent<UISprite>().spriteName = "general_frame_02"; break;
					case Spirit.Type.Thunder: matSpiritsSprite[i].transform.GetChild(0).GetComponent<UISprite>().spriteName = "general_frame_03"; break;
					case Spirit.Type.Water: matSpiritsSprite[i].transform.GetChild(0).GetComponent<UISprite>().spriteName = "general_frame_04"; break;
					}
					// Copy of i so that each download callback writes to its own slot.
					int index = i;
					downFileComponent.DownloadMASprite(null, matSpiritIds[index], Spirit.SpriteType.Small,
					                                                 (Sprite r) => { matSpiritsSprite[index].sprite2D = r; }, 
					                                                 (GameObject obj, float progress) => 
					                                                 { DownloadProgress(obj, progress); });
				} else {
					matSpiritsSprite[i].gameObject.SetActive(false);
				}
			}
			downFileComponent.DownloadMATexture2D(null, mainSpirit.id, Spirit.SpriteType.Middle,
			                                                  (Texture2D r) => { mainSpiritMat.mainTexture = r; }, 
			                                                  (GameObject obj, float progress) => 
			                                                  { DownloadProgress(obj, progress); });
		}
	}

	void DownloadProgress(GameObject go, float progress) {
		// Progress of 100 or more counts the download as finished; when the counter reaches zero
		// the animation starts along with its six-second timeout.
		if (progress >= 100) {
			downloadflag -= 1;
			LogUtil.Info("download flag : " + downloadflag);
			if (downloadflag == 0) {
				LoadingAPIMaskController.Hide();
				GetComponent<Animator>().SetTrigger("Start");
				isPlaying = true;
				StartCoroutine(WaitForAnimation(callback));
			}
		}		
	}

	IEnumerator WaitForAnimation(BattleDelegate.VoidDelegate callback = null) {
		yield return new WaitForSeconds(6f);

		if (isPlaying) {
			GetComponent<Animator>().SetTrigger("Stop");
			isPlaying = false;
			
			if (callback != null) {
				callback();
			}
		}
	}

	void Update() {
		if (Input.GetMouseButtonDown (0) && isPlaying) {
			GetComponent<Animator>().SetTrigger("Stop");
			isPlaying = false;

			if (callback != null) {
				callback();
			}
		}
	}
}
