/*
 * Lets the player drag a spirit card onto an enemy to choose it as the spirit's target. While
 * pressed, the card follows a raycast under the pointer each frame, and on release a second
 * raycast picks a living enemy.
 */
using UnityEngine;

public class NewbieDraggableSpiritController : MonoBehaviour {
	public UI2DSprite cardSprite;
	private BattleSpirit spiritData;
	private Vector3 initPos;
	private bool isReadyToAttack;
	private bool isAimable=true;
	private bool isAbleToClick=true;
	private int spiritId;
	private NewbieBattleEnemyItem customTarget;
	private bool isTouched;
	// Use this for initialization
	void Start () {
		initPos = transform.localPosition;
	}
	private static int lastAtkTargetIndex=0;

	// Update is called once per frame
	void Update(){
		// When no drag is active, the card snaps back to its local origin every frame.
		if (isTouched && isAimable) {
			Ray worldPos = GameObject.Find ("Camera").GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);   
			RaycastHit hit;
			if (Physics.Raycast(worldPos, out hit)){
				cardSprite.transform.position = new Vector3(hit.point.x, hit.point.y, 0);
			}
		} else {
			cardSprite.transform.localPosition = new Vector3 (0, 0, 0);
		}
	}

	void OnPress (bool isDown){ 
		// A press made with two or more touches falls through to the release branch, so it runs
		// the target raycast instead of starting a drag.
		if (isDown && isAimable && Input.touchCount < 2) {
			isTouched = true;
		}
		else if(isAimable) {
			Ray worldPos = GameObject.Find ("Main Camera").GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);  
		
			RaycastHit hit;
			if (Physics.Raycast(worldPos, out hit)){
				NewbieBattleEnemyItem newEnemy = hit.collider.gameObject.GetComponent< NewbieBattleEnemyItem>();
				// Enemies at 0 HP or below are ignored, and the previous target is kept.
				if (newEnemy != null && newEnemy.GetNowHP() > 0){
					customTarget = newEnemy;
					newEnemy.AimedAnimation();
				}
			}
			isTouched = false;
		}
	}
}
