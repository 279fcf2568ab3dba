/*
 * Plays a chosen touch effect where the screen is pressed. The first instance to wake survives
 * scene loads and is returned by GetInstance; any later copy destroys its own GameObject at once.
 * SetEffectType picks one of five effect objects. On each left-button or first-touch press, Update
 * moves this object to the UI camera's world point for the last touch, then disables and
 * re-enables the chosen effect so it starts again.
 */
using UnityEngine;

public class TouchEffectController : MonoBehaviour {
    public GameObject EffectA;
    public GameObject EffectB;
    public GameObject EffectC;
    public GameObject EffectD;
    public GameObject EffectF;

    private GameObject nowEffect;

    public enum EffectType {
        EffectA,
        EffectB,
        EffectC,
        EffectD,
        EffectF
    }

    private EffectType nowType;

    private static TouchEffectController instance;

    /// <summary>
    /// Returns null until some instance has run Awake.
    /// </summary>
    public static TouchEffectController GetInstance() {
        return instance;
    }

    void Awake() {
        if (TouchEffectController.instance) {
            DestroyImmediate(this.gameObject);
        } else {
            DontDestroyOnLoad(this.gameObject);
            TouchEffectController.instance = this;
        }
    }

    public void SetEffectType(EffectType type) {
        this.nowType = type;

        // A value outside the five cases leaves the previously chosen effect in place.
        switch (this.nowType) {
            case EffectType.EffectA:
                this.nowEffect = this.EffectA;
                break;
            case EffectType.EffectB:
                this.nowEffect = this.EffectB;
                break;
            case EffectType.EffectC:
                this.nowEffect = this.EffectC;
                break;
            case EffectType.EffectD:
                this.nowEffect = this.EffectD;
                break;
            case EffectType.EffectF:
                this.nowEffect = this.EffectF;
                break;
        }
    }

	// Update is called once per frame
	void Update () {
        if(Input.GetMouseButtonDown(0)) {
            // Until SetEffectType is called nowEffect is null, and each press only logs.
            if (this.nowEffect) {
                // The ray's origin is the point on the camera's near plane under the last touch.
                Vector3 clickWorldPos = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition).origin;

                this.gameObject.transform.position = clickWorldPos;
                this.nowEffect.SetActive(false);
                this.nowEffect.SetActive(true);
            } else {
                LogUtil.Info("error: Null Touch Effect");
            }
        }
	}
}
