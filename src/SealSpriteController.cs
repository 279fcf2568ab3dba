/*
 * Shows a Facebook friend's profile picture in a UI2DSprite. Init activates the object, looks the
 * user id up in the player's fbFriendList and, if a friend is found, starts a download. The
 * download's sprite callback stores the result, and its progress callback schedules a coroutine
 * that assigns whatever is stored after the next fixed update. The default sprite is used when no
 * friend matches or nothing was downloaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SealSpriteController : MonoBehaviour {

	public UI2DSprite sprite;
	public Sprite defaultSprite;

	private OtherPlayer unLockFriend;
	private Sprite downloadSprite;

	private void UpdateSprite(){

		if (unLockFriend == null) {
			if (this.sprite != null) {
				this.sprite.sprite2D = this.defaultSprite;
			}
			return;
		}

		DownloadFileComponent downloadFileComponent = new DownloadFileComponent ();

		//Update fb icon
		downloadFileComponent.DownloadFBSprite(gameObject,unLockFriend.fbUser.id,unLockFriend.fbUser.picture, (Sprite r) => { 
			this.downloadSprite = r; }, OnFBSpriteDownload);		
	}

	private void OnFBSpriteDownload(GameObject go, float progress){
		//If setup sprite instantly will cause error. Here need to wait for update 
		CoroutineController.GetInstance().MAStartCoroutine(SetFBSpriteNextUpdate());
	}

	IEnumerator SetFBSpriteNextUpdate(){
		yield return new WaitForFixedUpdate();

		if(this.sprite!=null){
			if(this.downloadSprite!=null){
				this.sprite.sprite2D = this.downloadSprite;
			}else{
				this.sprite.sprite2D = this.defaultSprite;
			}
		}

	}

	private OtherPlayer GetUnLockFriendInfo(int userId){

		// Linear search returning the first friend whose user_id matches, or null.
		for(int j =0; j<GlobalObjects.GetPlayer().fbFriendList.Count; j++){

			if(GlobalObjects.GetPlayer().fbFriendList[j].user_id == userId){
				return GlobalObjects.GetPlayer().fbFriendList[j];
			}
		}

		return null;
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor; it fills sprite from
	/// the same object if it is unset.
	/// </summary>
	private void Reset(){

		if (this.sprite == null) {
			this.sprite = GetComponent<UI2DSprite>();
		}

	}

	public void RemoveSprite(){
		this.gameObject.SetActive (false);
		this.sprite.sprite2D = null;
	}

	public void Init(int unLockUserId){
		
		this.gameObject.SetActive(true);
		this.unLockFriend = GetUnLockFriendInfo (unLockUserId);
		UpdateSprite ();
	}
}
