/*
 * Plays the evolution animation once all of its artwork has loaded. Init clears both materials and
 * the slot sprites, then starts one download per material sprite plus the next-form and current
 * textures. Each download reaching 100 counts downloadflag down. At zero the loading mask is
 * hidden, the Start trigger and a sound fire, and the callback runs after eight seconds or earlier
 * on a tap; isPlaying makes it run once.
 */
using UnityEngine;
using System.Collections;

public class EvolveObjectController : MonoBehaviour {
	public Material mainSpiritMat;
	public Material evoSpiritMat;
	public UI2DSprite[] matSpiritsSprite;

	private int downloadflag;
	private BattleDelegate.VoidDelegate callback;
	private bool isPlaying;
	private NewAudioController audioController;

	private void Awake() {
		if (audioController == null) {
			// Requires an object named NewAudioController in the scene.
			audioController = GameObject.Find ("NewAudioController").GetComponent<NewAudioController> ();
		}
	}


	public void Init(MySpirit mainSpirit, BattleDelegate.VoidDelegate callback = null) {
		this.callback = callback;

		// Download用フラグをセット  downloadflag 0 で消す
		downloadflag = mainSpirit.evo_material.Count + 2;

		// ダウンロード時にAPIマスクを出す
		LoadingAPIMaskController.GetInstance();

		mainSpiritMat.mainTexture = null;
		evoSpiritMat.mainTexture = null;

		foreach (var spriteUi in matSpiritsSprite)
			spriteUi.sprite2D = null;

		// Downloads, and with them the animation, happen only when the spirit has a next form
		// (evo_next above 0).
		if (mainSpirit.evo_next > 0) {
			DownloadFileComponent download = new DownloadFileComponent ();

			// Slots beyond the material count are hidden; e.g. 2 materials with 4 slots show slots
			// 0 and 1 and hide 2 and 3, with downloadflag starting at 4.
			for (int i = 0; i < matSpiritsSprite.Length; ++i) {
				if (i < mainSpirit.evo_material.Count) {
					matSpiritsSprite [i].gameObject.SetActive (true);

					MySpirit spirit = GlobalObjects.allCardData.Find (delegate(MySpirit c) {
						return c.id == mainSpirit.evo_material [i];
					});

					// Other types leave the slot frame as it was.
					switch (spirit.type) {
					case Spirit.Type.Fire:
						matSpiritsSprite [i].transform.GetChild (0).GetComponent<UISprite> ().spriteName = "general_frame_02";
						break;

					case Spirit.Type.Thunder:
						matSpiritsSprite [i].transform.GetChild (0).GetComponent<UISprite> ().spriteName = "general_frame_03";
						break;

					case Spirit.Type.Water:
						matSpiritsSprite [i].transform.GetChild (0).GetComponent<UISprite> ().spriteName = "general_frame_04";
						break;
					}

					// A per-iteration copy: the for variable i is shared by all iterations, so the
					// callback would otherwise see its final value.
					int index = i;

					download.DownloadMASprite (null, mainSpirit.evo_material [index], Spirit.SpriteType.Small, delegate(Sprite r) {
						matSpiritsSprite [index].sprite2D = r;
					}, DownloadProgress);
				} else {
					matSpiritsSprite [i].gameObject.SetActive (false);
				}
			}
                
			download.DownloadMATexture2D (null, mainSpirit.evo_next, Spirit.SpriteType.Middle, delegate(Texture2D r) {
				evoSpiritMat.mainTexture = r;
			}, DownloadProgress);
                
			download.DownloadMATexture2D (null, mainSpirit.id, Spirit.SpriteType.Middle, delegate(Texture2D r) {
				mainSpiritMat.mainTexture = r;
			}, DownloadProgress);
		}
	}

	/// <summary>
	/// Progress below 100 is ignored, so each finished download counts down once.
	/// </summary>
	private void DownloadProgress (GameObject go, float progress) {
		if(progress >= 100f) {
			downloadflag--;

			if (downloadflag == 0) {
				LoadingAPIMaskController.Hide ();

				GetComponent<Animator>().SetTrigger("Start");
				isPlaying = true;

				audioController.PlayMySE (NewAudioController.SE.FriendCardJoin);

				StartCoroutine (WaitForAnimation(callback));
			}
		}
	}

	/// <summary>
	/// Ends the animation after eight seconds unless a tap has already cleared isPlaying.
	/// </summary>
	private IEnumerator WaitForAnimation(BattleDelegate.VoidDelegate callback = null) {
		yield return new WaitForSeconds(8f);

		if(!isPlaying) {
			yield break;
		}

		GetComponent<Animator>().SetTrigger("Stop");

		isPlaying = false;

		if(callback != null) {
			callback();
		}
	}

	private void Update() {
		// A tap skips the animation; isPlaying is cleared so neither a later tap nor the waiting
		// coroutine runs Stop or the callback again.
		if(Input.GetMouseButtonDown(0) && isPlaying) {
			GetComponent<Animator>().SetTrigger("Stop");

			isPlaying = false;

			if(callback != null) {
				callback();
			}
		}
	}
}
