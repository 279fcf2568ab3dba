/*
 * Keeps a UISlider in step with the Exp_Slider animation's normalized time. PlaySliderAnimation is
 * a coroutine that plays from start and copies the time into the slider each frame until it
 * reaches end. It then pins both at end and plays Exp_Slider_End. Sample poses the animation at
 * one value and stops it.
 */
using UnityEngine;
using System.Collections;

public class SliderBarAniControl : MonoBehaviour {
    public Animation sliderAni;
    public UISlider slider;

	// Use this for initialization
	void Start () {
        slider.value = 0;
        this.sliderAni["Exp_Slider"].normalizedTime = 0;
    }

    public IEnumerator PlaySliderAnimation(float start, float end) {
        this.sliderAni["Exp_Slider"].normalizedTime = start;

        this.sliderAni.Play("Exp_Slider");
        // Each frame the slider shows exactly the animation's current normalized time, so both
        // move together.
        while (this.sliderAni["Exp_Slider"].normalizedTime < end) {
            this.slider.value = this.sliderAni["Exp_Slider"].normalizedTime;
            yield return new WaitForEndOfFrame();
        }

        slider.value = end;
        this.sliderAni["Exp_Slider"].normalizedTime = end;
        sliderAni.Sample();
        this.sliderAni.Play("Exp_Slider_End");
    }

    public void Sample(float curValue) {
        this.slider.value = curValue;
        sliderAni.Play("Exp_Slider");
        this.sliderAni["Exp_Slider"].normalizedTime = curValue;
        sliderAni.Sample();
        sliderAni.Stop();
    }

    public void PlayEnd() {
        this.sliderAni.Play("Exp_Slider_End");
    }
}
