/*
 * Shows one sliding card per competitor, each saying that player has finished this battle, and
 * then calls the callback passed to Init. Init parks the card off to the right and starts the
 * CompetitorAnimation coroutine. Update lets a touch or click cut the sequence short by clearing
 * isAnimation and calling Reset. The coroutine checks that flag between its steps, then resets and
 * calls the callback once its loop exits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CompetitorClearItemController : MonoBehaviour
{
    public UI2DSprite spiritSprite;
    public UILabel label;

    VoidDelegate onCompetitorAnimationEnd;
    List<Competitor> competitorList;
    /// <summary>
    /// Set true by Init; cleared by a tap or Reset, and checked by the coroutine between steps so
    /// it can stop early.
    /// </summary>
    bool isAnimation;

    MAComponent macomponent;

    public void Init(List<Competitor> competitorList, VoidDelegate onCompetitorAnimationEnd)
    {
        isAnimation = true;
        this.onCompetitorAnimationEnd = onCompetitorAnimationEnd;
        this.competitorList = competitorList;
        // Start position off to the right: each card slides 700 to 0 in 0.2 s, holds 0.8 s, slides
        // to -700, then jumps back to 700.
        transform.localPosition = new Vector3(700, 0, 0);
        macomponent = GetComponent<MAComponent>();
        StartCoroutine(CompetitorAnimation());
    }

    void Update()
    {
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
        {
            if (isAnimation == true)
            {
                isAnimation = false;
				Reset();
            }
        }
    }

    IEnumerator CompetitorAnimation()
    {
        for (int i = 0; i < competitorList.Count; i++)
        {
            if (isAnimation == true)
            {
                macomponent.GetNewAudioController().PlayMySE(NewAudioController.SE.SpinCard, 0);
                DownloadFileComponent DFC = new DownloadFileComponent();
                // Sprite loading is asynchronous; the callback sets the portrait whenever it
                // arrives, possibly after the label changes.
                DFC.DownloadMASprite(null, competitorList[i].captain, Spirit.SpriteType.Small, (r)=>{ spiritSprite.sprite2D = r;});
                label.text = "玩家：" + competitorList[i].name + "\n已結束此戰鬥！";
                yield return StartCoroutine(AnimationControl.Move(transform.localPosition, Vector3.zero, gameObject, 0.2f));
                // Checked after each wait, so a tap during the slide or the pause skips the rest
                // of the sequence.
                if (isAnimation == false) break;
                yield return new WaitForSeconds(0.8f);
                if (isAnimation == false) break;
                yield return StartCoroutine(AnimationControl.Move(transform.localPosition, new Vector3(-700, 0, 0), gameObject, 0.2f));
                transform.localPosition = new Vector3(700, 0, 0);
            }
            else
            {
                break;
            }
        }
        Reset();
        if (onCompetitorAnimationEnd != null) onCompetitorAnimationEnd();
    }

    void Reset()
    {
        isAnimation = false;
        AnimationControl.StopAnimation(gameObject);
        transform.localPosition = new Vector3(700, 0, 0);
    }

    public delegate void VoidDelegate();
}
