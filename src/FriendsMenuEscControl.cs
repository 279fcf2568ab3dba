/*
 * Hides this friends menu on escape or Android back. With friendsCore set it hands control back to
 * it; otherwise it creates the seal-unlock UI under this object's parent and shows it.
 */
using UnityEngine;

public class FriendsMenuEscControl : MonoBehaviour
{
	public GameObject escButton;
	
	//For call back.
	public FriendsCore friendsCore;
	
	// Use this for initialization
	void Start () {
		ButtonControl.AddEventListenerComponent(escButton, OnESCButtonClick);
	}
	
	public void OnESCButtonClick(GameObject button) {
		gameObject.SetActive(false);
		if(friendsCore != null){
			friendsCore.OnEscButtonClick();
		}else{
			// Needs this object to have a parent transform, which becomes the UI's container.
			SealUnLockUIController sealUnlockUI = Singleton<ResourceLoadManager>.Instance.GetInst<SealUnLockUIController>(gameObject.transform.parent.gameObject, ResourcePreb.SealUnlock);
			sealUnlockUI.Show(true);
		}
	}
	
	private void OnAndroidBackButtonClick() {
		OnESCButtonClick(null);
	}
}
