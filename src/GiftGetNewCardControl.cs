/*
 * Plays the new-card reveal after gifts are taken, hiding the normal screen while it runs.
 * CheckNewCard caches the card camera and gift panel, then a coroutine keeps only the ids
 * GlobalObjects.NewCardFilter returns. If any remain, it hides the UI, creates the rank info and
 * reveal scene and plays it. The scene's completion callback destroys it and shows the UI again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GiftGetNewCardControl : Singleton<GiftGetNewCardControl> {

	private RankInfoObjectController info;

	private GameObject cardCamera;
	private GameObject giftPanel;

	private bool isAllTake;

	public void CheckNewCard(List<int> cardIdList){
		Init();

		StartCoroutine(NewCardAnimation(cardIdList));
	}
	private void Init(){
		// Each object is found by name only while its cached field is null.
		if(cardCamera == null)
			this.cardCamera = GameObject.Find("CardCamera");
		if(giftPanel == null)
			this.giftPanel = GameObject.Find("GiftPanel");
	}

	private void NewCardAnimCompelete(){
		Singleton<ResourceLoadManager>.Instance.DestroyUI (ResourcePreb.NewCardScene);
		
		ShowNormalUI (true);
	}

	private void ShowNormalUI(bool isShow){
		this.cardCamera.SetActive(isShow);
		this.giftPanel.SetActive(isShow);
		// The shared dialog is hidden and restored as well, so a result dialog shown just before
		// the reveal reappears after it.
		Singleton<DialogManager>.Instance.GetDialog().gameObject.SetActive(isShow);
	}

	IEnumerator NewCardAnimation(List<int> cardIdList){
		List<int> newCardIDList = GlobalObjects.NewCardFilter(cardIdList);
		LogUtil.Info("newCards"+newCardIDList.Count);
		if(newCardIDList.Count > 0){
			ShowNormalUI(false);
			info = Singleton<ResourceLoadManager>.Instance.GetInst<RankInfoObjectController> (gameObject, ResourcePreb.RankInfo);
			NewCardSceneController newCardScene = Singleton<ResourceLoadManager>.Instance.GetInst<NewCardSceneController> (Singleton<ResourceLoadManager>.Instance.gameObject, ResourcePreb.NewCardScene);
			newCardScene.Init(newCardIDList, NewCardAnimCompelete, info);
			yield return StartCoroutine(newCardScene.PlayAnimation());
		}
	}
}
