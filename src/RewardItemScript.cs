using UnityEngine;

/// <summary>
/// A reward card in the battle result table: Init frames it by element and loads its picture, then calls onInit
/// (also when the picture fails); the card stays hidden until ShowCard.
/// </summary>
public class RewardItemScript : MonoBehaviour {
	public UI2DSprite spiritSprite;
	public UISprite frameSprite;
	public GameObject card;

	public System.Action onInit;
	public MySpirit spriteData;

	public void Init(MySpirit spirit) {
		spriteData = spirit;
		card.SetActive(false);
		switch (spirit.type) {
		case Spirit.Type.Fire:
			frameSprite.spriteName = "general_frame_02";
			break;
		case Spirit.Type.Thunder:
			frameSprite.spriteName = "general_frame_03";
			break;
		case Spirit.Type.Water:
			frameSprite.spriteName = "general_frame_04";
			break;
		}
		new DownloadFileComponent().DownloadMASprite(null, spirit.id, Spirit.SpriteType.Small, (Sprite r) => {
			spiritSprite.sprite2D = r;
			if (onInit != null)
				onInit();
		});
	}

	public void ShowCard() {
		card.SetActive(true);
		StartCoroutine(AnimationControl.Scale(Vector3.zero, Vector3.one, card, 0.3f));
	}
}
