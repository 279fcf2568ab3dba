/*
 * Fills one ordering answer button with option ansOrder of the current newbie question, and slides
 * its number badge to the slot for its pick order. ResetNumberSprite puts the badge back at the
 * position saved in Start and hides it.
 */
using UnityEngine;

public class NewbieOrderingSelectionController : MonoBehaviour
{
    public UILabel textLabel;
    public GameObject numberSprite;

    Vector3 numberSpriteInitPos;

    // Use this for initialization
    void Start()
    {
        numberSpriteInitPos = numberSprite.transform.localPosition;
    }

    void SetAnswer(int ansOrder)
    {
        Question nowQuestion = NewbieMissionCore.GetNowQuestion();

        textLabel.text = nowQuestion.a[ansOrder];
    }

    void NumberSpriteAnimation()
    {
        numberSprite.SetActive(true);
        int i = GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt("nosOrderAnsIndex").Value;
        // The slot x is (i - 2.5) × 154, so i = 1..4 gives -231, -77, 77 and 231, centred on zero.
        StartCoroutine(AnimationControl.Move(numberSprite.transform.localPosition, new Vector3((i - 2.5f) * 154f, 200f, 0f), numberSprite, 0.2f));
    }

    void ResetNumberSprite()
    {
        numberSprite.transform.localPosition = numberSpriteInitPos;
        numberSprite.SetActive(false);
    }

    public void PlaySelectSound()
    {
        GetComponent<MAComponent>().GetNewAudioController().PlayMySE(NewAudioController.SE.MagicCharge, delayTime : 0f);
    }
}
