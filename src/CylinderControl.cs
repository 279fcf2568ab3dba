using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Card carousel: the cards stand round a cylinder, and a click on a card turns the cylinder until that card is in
/// front. nowSpirit is the card in front; while isSelected is set the cylinder does not turn.
/// </summary>
public class CylinderControl : MonoBehaviour {
	public MySpirit nowSpirit;
	public bool isSelected;
	public float radius = 300f;
	public float turnSpeed = 360f;

	private List<MySpirit> spirits;
	private List<GameObject> cards = new List<GameObject>();
	private float angle;
	private float targetAngle;

	/// <summary>
	/// Shows sprites[i] for card i when given, otherwise loads the card picture.
	/// </summary>
	public void Init(List<MySpirit> spirits, Sprite[] sprites) {
		this.spirits = spirits;
		foreach (GameObject card in cards) {
			Destroy(card);
		}
		cards.Clear();
		for (int i = 0; i < spirits.Count; i++) {
			GameObject card = NGUITools.AddChild(gameObject);
			card.name = "Card" + i;
			UI2DSprite cardSprite = card.AddComponent<UI2DSprite>();
			if (sprites != null && i < sprites.Length) {
				cardSprite.sprite2D = sprites[i];
			} else {
				new DownloadFileComponent().DownloadMASprite(null, spirits[i].id, Spirit.SpriteType.Middle, (Sprite r) => { cardSprite.sprite2D = r; });
			}
			NGUITools.AddWidgetCollider(card);
			ButtonControl.AddEventListenerComponent(card, OnCardClick);
			cards.Add(card);
		}
		angle = targetAngle = 0f;
		Place();
	}

	private void OnCardClick(GameObject card) {
		if (isSelected) {
			return;
		}
		// Turns the short way round to the card's place in front.
		float d = (-cards.IndexOf(card) * 360f / cards.Count - angle) % 360f;
		if (d > 180f) d -= 360f;
		if (d < -180f) d += 360f;
		targetAngle = angle + d;
	}

	void Update() {
		if (angle != targetAngle) {
			float step = turnSpeed * Time.deltaTime;
			angle = Mathf.Clamp(targetAngle, angle - step, angle + step);
			Place();
		}
	}

	/// <summary>
	/// Card i stands at angle + i * 360 / count; the nearer a card is to the front, the larger it is drawn.
	/// </summary>
	private void Place() {
		float front = -2f;
		for (int i = 0; i < cards.Count; i++) {
			float a = (angle + i * 360f / cards.Count) * Mathf.Deg2Rad;
			float depth = Mathf.Cos(a);
			cards[i].transform.localPosition = new Vector3(Mathf.Sin(a) * radius, 0f, 0f);
			cards[i].transform.localScale = Vector3.one * (0.75f + 0.25f * depth);
			if (depth > front) {
				front = depth;
				nowSpirit = spirits[i];
			}
		}
	}
}
