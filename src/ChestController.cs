/*
 * Animates a reward chest that lands, opens and sends its prize to the reward area, then adds the
 * prize to the shared battle totals. Init must run first to set the prize kind, the amount and
 * whether the chest opens by itself. An auto-opening chest opens 1.3 s after it first lands.
 * FlyingCard shows the prize above the chest, then a second copy flying under RewardBG, and
 * finally counts the reward.
 */
using UnityEngine;
using System.Collections;

public class ChestController : MonoBehaviour {

	public enum Type  {
		Card,
		Gold
	}

	public Animator ani;
	public GameObject fly_card_prefab;
	public GameObject fly_coin_prefab;

	public GameObject flying_card_prefab;
	public GameObject flying_coin_prefab;

	private Type chestType;
	/// <summary>
	/// For a card chest this is the card ID added to rewardCardIDs; for a gold chest it is the
	/// amount added to showGetGold.
	/// </summary>
	private int value;

	private bool autoOpen;

	public void OpenChest () {
		gameObject.GetComponent<MAComponent> ().GetNewAudioController().PlayMySE(NewAudioController.SE.ChestOpen);
		// Started by its name string, so renaming FlyingCard breaks this call.
		StartCoroutine ("FlyingCard");
	
		ani.SetBool ("isOpen", true);
	}

	private IEnumerator FlyingCard(){

		// The three waits (0.5 s, 1.0 s, 0.4 s) mean the reward is counted 1.9 s after opening.
		yield return new WaitForSeconds(0.5f);
		gameObject.GetComponent<MAComponent> ().GetNewAudioController().PlayMySE(NewAudioController.SE.ChestPrize);

		GameObject fly_thing=null;
		if (chestType == Type.Card) {
			fly_thing = GameObject.Instantiate (fly_card_prefab) as GameObject;
			fly_thing.transform.parent = this.transform;
			fly_thing.transform.localPosition = fly_card_prefab.transform.localPosition + new Vector3 (0, 1.15f, 0);
			fly_thing.transform.localEulerAngles = fly_card_prefab.transform.localEulerAngles;
			fly_thing.transform.localScale = fly_card_prefab.transform.localScale;
		} else {
			fly_thing = GameObject.Instantiate (fly_coin_prefab) as GameObject;
			fly_thing.transform.parent = this.transform;
			fly_thing.transform.localPosition = fly_coin_prefab.transform.localPosition + new Vector3 (0, 1.15f, 0);
			fly_thing.transform.localEulerAngles = fly_coin_prefab.transform.localEulerAngles;
			fly_thing.transform.localScale = fly_coin_prefab.transform.localScale;
		}

		yield return new WaitForSeconds(1.0f);

		GameObject flying_thing=null;

		if (chestType == Type.Card) {
			flying_thing = GameObject.Instantiate (flying_card_prefab) as GameObject;
		} else {
			flying_thing = GameObject.Instantiate (flying_coin_prefab) as GameObject;
		}
		flying_thing.transform.parent = GameObject.Find("RewardBG").transform;
		// The horizontal start comes from the parent's x. A parent at x = 2 gives 2 × 90 − 54 =
		// 126.
		flying_thing.transform.GetChild (0).localPosition = new Vector3 (transform.parent.localPosition.x * 90f - 54f, 598f, 0f);
		flying_thing.transform.localPosition = Vector3.zero;
		flying_thing.transform.localScale = Vector3.one;
		flying_thing.SetActive (true);
		yield return new WaitForSeconds(0.4f);
		UpdateRewardCount ();
	}

	public void DestroyChest(){
		Destroy (gameObject);
	}

	public void ChestGoAway(){
		ani.SetTrigger ("chestGoAway");
	}
	
	public void UpdateRewardCount(){
		// Each call counts the prize again. FlyingCard already calls this once.
		if (chestType == Type.Card) {
			GlobalObjects.battleRelatedData.showGetCard++;
			GlobalObjects.battleRelatedData.rewardCardIDs.Add (value);
		} else {
			GlobalObjects.battleRelatedData.showGetGold+=value;
		}
	}

	private IEnumerator LandingChest(){
		yield return new WaitForSeconds (1.3f);
		OpenChest ();
	}

	/// <summary>
	/// Defaults give a card chest with value 0 that is not an ordered chest.
	/// </summary>
	public void Init(bool autoOpen, Type chestType = Type.Card, int value = 0, bool isOrderChest = false) {
		this.chestType = chestType;
		this.value = value;

		this.autoOpen = autoOpen;

		ani.SetBool ("isOrderChest", isOrderChest);


		ani.SetTrigger ("InitFinished");
	}

	public void OnHitFloor(){

		gameObject.GetComponent<MAComponent> ().GetNewAudioController().PlayMySE(NewAudioController.SE.ChestDrop);

		if (autoOpen) {
			// Clearing the flag before the coroutine starts keeps a second landing from opening
			// the chest again.
			autoOpen = false;
			StartCoroutine (LandingChest ());
		}
	}

	/// <summary>
	/// Both this and OnHitFloor can start LandingChest; only the first start opens the chest.
	/// </summary>
	void OnCollisionEnter(Collision collision) {

		gameObject.GetComponent<MAComponent> ().GetNewAudioController().PlayMySE(NewAudioController.SE.ChestDrop);

		if (autoOpen) {
			autoOpen = false;
			StartCoroutine (LandingChest ());
		}
	}
}
