/*
 * Shows one competitor's icon. Init places it off stage, and Update waits until the shared
 * PlayMaker float "duringTime" passes the competitor's answer time. The icon then slides into a
 * slot set by its order and reveals the correct or wrong mark half a second later. Leave slides it
 * out, or reports at once if it never entered, and calls the callback given to Init.
 */
using UnityEngine;
using System.Collections;

public class CompetitorIconController : MonoBehaviour
{
    public UI2DSprite spiritSprite;
    public UISprite answerSprite;

    /// <summary>
    /// Slot index; each slot sits 80 units further right than the one before.
    /// </summary>
    private int order;
    private float enterTime;
    /// <summary>
    /// True from Init until the icon enters or leaves; Update only checks the timer while it is
    /// set, so Enter runs at most once per Init.
    /// </summary>
    private bool isInit;
    /// <summary>
    /// True only while the icon is on stage, which decides whether Leave animates.
    /// </summary>
    private bool isEnter;
    private MAComponent maComponent;
    private VoidDelegate onCompetitorAnimationEnd;

    public delegate void VoidDelegate();

    public void Init(int id, bool isCorrect, int order, float time, VoidDelegate onCompetitorAnimationEnd)
    {
        this.onCompetitorAnimationEnd = onCompetitorAnimationEnd;
        answerSprite.gameObject.SetActive(false);
        isInit = true;

        //show off stage
        this.transform.localPosition = new Vector3(465f + order * 80f, -35f, 0f);
        this.order = order;

        enterTime = time;
        maComponent = GetComponent<MAComponent>();

        DownloadFileComponent downloadFileComponent = new DownloadFileComponent();
        downloadFileComponent.DownloadMASprite(null, id, Spirit.SpriteType.Small,
            (r) =>
            {
                spiritSprite.sprite2D = r;
            }, null);

        if (!isCorrect)
        {
            // Picks the mark sprite for a wrong answer here and for a right answer in the else
            // branch.
            answerSprite.spriteName = "battle_frame_19";
        }
        else
        {
            answerSprite.spriteName = "battle_frame_18";
        }
    }

    private void Enter()
    {
        if (isInit)
        {
            isInit = false;
            isEnter = true;
            // Target x is -285 + order*80; order 2 moves from x 625 off stage to x -125.
            Vector3 position = new Vector3(-285f + order * 80f, -35f, 0);

            this.StartCoroutine(AnimationControl.Move(this.transform.localPosition, position, gameObject, 0.5f));
            this.StartCoroutine(ShowAnswer());
        }
    }

    private IEnumerator ShowAnswer()
    {
        // Matches the 0.5 s move, so the mark appears when the icon arrives.
        yield return new WaitForSeconds(0.5f);
        answerSprite.gameObject.SetActive(true);
        maComponent.GetNewAudioController().PlayMySE(NewAudioController.SE.QuizShow, 0f, false);
    }

    public void Leave()
    {
        // Icons that entered slide out and report when they are gone; an icon still waiting to
        // enter stays off stage and reports at once, so the controller's count still reaches zero.
        if (isEnter)
        {
            isEnter = false;
            Vector3 position = new Vector3(-700f, -35f, 0);
            // Duration gives a speed of 500 units per second; from x -125, the 575 units to -700
            // take 1.15 s.
            float time = Mathf.Abs(position.x - this.transform.localPosition.x) / 500f;
            this.StartCoroutine(AnimationControl.Move(this.transform.localPosition, position, gameObject, time));
            // The callback fires after the same duration, when the slide is done.
            this.StartCoroutine(WaitAnimation(time));
        }
        else if (isInit)
        {
            isInit = false;
            if (onCompetitorAnimationEnd != null)
            {
                onCompetitorAnimationEnd();
            }
        }
    }

    private IEnumerator WaitAnimation(float time)
    {
        yield return new WaitForSeconds(time);
        if (onCompetitorAnimationEnd != null)
        {
            onCompetitorAnimationEnd();
        }
    }

    void Update()
    {
        if (isInit)
        {
            float time = PlayMakerGlobals.Instance.Variables.GetFsmFloat("duringTime").Value;
            // Strictly greater, so the icon enters on the first frame after the timer passes the
            // answer time.
            if (time > enterTime)
            {
                Enter();
            }
        }
    }
}
