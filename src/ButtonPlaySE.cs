/*
 * Plays one of three button sound effects when NGUI sends OnClick to this object, choosing the
 * clip from the se field. The AudioController is taken from the required MAComponent in Awake, so
 * that component must be able to supply one by then.
 */
using UnityEngine;

[RequireComponent(typeof(MAComponent))]
public class ButtonPlaySE : MonoBehaviour {

    public enum SEName
    {
        ButtonClick,
        ButtonClick2,
        StartButtonClick
    }

    public SEName se;

    private AudioController audioController;

    private void ButtonPlayeSE()
    {
        if (GetComponent<MAComponent>() == null)
        {
            gameObject.AddComponent<MAComponent>();
        }
    }

	// Use this for initialization
	void Awake () {
        audioController = GetComponent<MAComponent>().GetAudioController();
	}

    /// <summary>
    /// Each enum value calls the AudioController method for its matching sound effect.
    /// </summary>
    private void OnClick()
    {
        switch (se)
        {
            case SEName.ButtonClick:
                audioController.PlayButtonClickSE();
                break;
            case SEName.ButtonClick2:
                audioController.PlayButtonClickSE2();
                break;
            case SEName.StartButtonClick:
                audioController.PlayStartButtonClickSE();
                break;
        }
    }

}
