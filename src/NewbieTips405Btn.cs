/*
 * Stores whether the button is held and the Time.time of the last press or release in public
 * fields, since OnPress updates the time on both.
 */
using UnityEngine;

public class NewbieTips405Btn : MonoBehaviour
{
    public bool isPress = false;
    public float pressStartTime = 0;
    public float holdingTime = 1f;

    void OnPress(bool isPress)
    {
        pressStartTime = Time.time;
        this.isPress = isPress;
        LogUtil.Info("pressStartTime");
    }

}
