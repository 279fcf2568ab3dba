/*
 * Slides a panel in and out with its TweenPosition, playing forward to show and in reverse to
 * hide. nowState changes as soon as a tween starts, and isPlaying stays true until TweenOver is
 * called, which Switch needs before it toggles again.
 */
using UnityEngine;

public class NewAnsPanelController : MonoBehaviour
{

    public enum State
    {
        Showing,
        Hiding
    };

    private bool isPlaying = false;
    private State nowState = State.Hiding;

    public void Show()
    {
        this.GetComponent<TweenPosition>().PlayForward();
        this.isPlaying = true;
        this.nowState = State.Showing;
    }

    public void Hide()
    {
        this.GetComponent<TweenPosition>().PlayReverse();
        this.isPlaying = true;
        this.nowState = State.Hiding;
    }

    /// <summary>
    /// Only Switch checks isPlaying; direct Show or Hide calls start a tween even while another is
    /// playing.
    /// </summary>
    public void Switch()
    {
        if (!this.isPlaying)
        {
            if (this.nowState == State.Hiding)
            {
                this.Show();
            }
            else
            {
                this.Hide();
            }
        }
    }

    public State GetNowState()
    {
        return nowState;
    }

    public void TweenOver()
    {
        this.isPlaying = false;
    }

    /// <summary>
    /// Snaps to the tween's from position and marks the panel hidden, leaving isPlaying unchanged;
    /// Unity also calls a method with this name when the component is reset in the editor.
    /// </summary>
    public void Reset()
    {
        this.transform.localPosition = this.GetComponent<TweenPosition>().from;
        this.nowState = State.Hiding;
    }

}
