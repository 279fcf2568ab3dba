/*
 * Controls one answer button of an ordering question: its label text and a number badge that flies
 * to a slot showing the order in which it was picked.
 */
using UnityEngine;

public class OrderingSelectionController : MonoBehaviour
{
	public UILabel textLabel;

	public GameObject numberSprite;

	private Vector3 numberSpriteInitPos;

	private void Start()
	{
		numberSpriteInitPos = numberSprite.transform.localPosition;
	}

	/// <summary>
	/// ansOrder indexes straight into the current question's answer array.
	/// </summary>
	private void SetAnswer(int ansOrder)
	{
		Question nowQuestion = MissionCore.GetNowQuestion();
		textLabel.text = nowQuestion.a[ansOrder];
	}

	private void NumberSpriteAnimation()
	{
		numberSprite.SetActive(true);
		int value = GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("nosOrderAnsIndex").Value;
		// The slot x-position is (n - 2.5) * 154, so picks 1 to 4 land at -231, -77, 77 and 231,
		// all at y = 200, over 0.2 s.
		StartCoroutine(AnimationControl.Move(numberSprite.transform.localPosition,
			new Vector3((value - 2.5f) * 154f, 200f, 0f), numberSprite, 0.2f));
	}

	private void ResetNumberSprite()
	{
		// Returns the badge to the position saved in Start and hides it.
		numberSprite.transform.localPosition = numberSpriteInitPos;
		numberSprite.SetActive(false);
	}

	public void PlaySelectSound()
	{
		GetComponent<MAComponent>().GetNewAudioController().PlayMySE(NewAudioController.SE.MagicCharge, 0f, false);
	}
}
