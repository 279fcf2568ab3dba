/*
 * Shows a queued sequence of owl dialog lines, one per click on maskSprite. After a one-second
 * delay it unblocks input, spawns the owl animation and shows the first line. Each later Next call
 * sets the line's emotion trigger, shows the text and replays the dialog box's scale tween. After
 * the last line it calls the registered OnDialogEnd callback once, so AddString and SetCallBack
 * should run before the lines run out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OwlDialogControl : MonoBehaviour {
	/// <summary>
	/// Parallel lists: index i of emotionList is the animator trigger for line i of dialogList.
	/// </summary>
	List<string> dialogList = new List<string>();
	List<string> emotionList = new List<string>();

	public GameObject maskSprite;
	public GameObject blockMask;

	public GameObject dialogBox;
	public UILabel dialogLabel;

	public delegate void OnDialogEnd();

	private int nowPos;
	private OnDialogEnd callbackFunction;

	OwlAnimControl owlAnimControl;

	void Awake() {
		// The block mask is on from Awake until DialogStartBuffer ends.
		blockMask.SetActive(true);
	}

	void Start () {
		ButtonControl.AddEventListenerComponent(maskSprite, OnContinueBtnClick);
        StartCoroutine(DialogStartBuffer());

	}

    IEnumerator DialogStartBuffer()
    {
        // Clicks cannot advance the dialog during this second, because maskSprite is only
        // activated afterwards.
        yield return new WaitForSeconds(1f);
        nowPos = 0;
        maskSprite.SetActive(true);
        blockMask.SetActive(false);

        owlAnimControl = Singleton<ResourceLoadManager>.Instance.GetInst<OwlAnimControl>(this.gameObject, ResourcePreb.OwlAnim);
        owlAnimControl.transform.localPosition = new Vector3(-150, 130, 0);
        
        
        Next();
    }

	public enum Type {
		Hello1,
		Hello2,
		Idle1,
		Idle2,
		Idle3,
		Doubt1,
		Doubt2,
		Doubt3,
		Murmur,
		Shock,
	}

	public void SetCallBack(OnDialogEnd cb = null) {
		callbackFunction = cb;
	}

	public void AddString(string dialogString,Type emotionTrigger = Type.Hello1) {
		dialogList.Add(dialogString);
		// Stored as the member name because Animator.SetTrigger takes a parameter name, so the owl
		// animator needs a trigger named exactly like each Type member.
		emotionList.Add(emotionTrigger.ToString());
	}

	void Next() {
        
		// Count is checked on every call, so lines added after the dialog has started still appear
		// if they arrive before the last line has been passed.
		if(dialogList.Count > nowPos) {
            owlAnimControl.GetComponentInChildren<Animator>().SetTrigger(emotionList[nowPos]);
            
            dialogLabel.text = dialogList[nowPos];
            

            dialogBox.gameObject.SetActive(true);
            // The box is collapsed vertically before the tween restarts from its beginning, so
            // each line visibly grows in.
            dialogBox.transform.localScale = new Vector3(1, 0, 1);
            
            TweenScale ts = dialogBox.GetComponent<TweenScale>();
            ts.enabled = true;
            ts.ResetToBeginning();
            ts.PlayForward();

			nowPos ++;
		} else {
			// This runs again on every later click, but the callback fires only once.
			if(callbackFunction != null) {
				OnDialogEnd cb = callbackFunction;
				callbackFunction = null;
				cb();
			}
		}
	}

	void OnContinueBtnClick(GameObject go) {
		Next();
	}
}
