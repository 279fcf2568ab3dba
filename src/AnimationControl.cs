/*
 * Builds throwaway legacy AnimationClips at runtime to tween an object's audio volume, sprite
 * alpha, local position or local scale, and adds a character-by-character typing effect for
 * labels. Each tween coroutine makes linear two-key curves running from 0 to time seconds and adds
 * an Animation component if the object has none. It then hands the clip to Common.AniPlay under a
 * clip name, yields each frame while that clip plays, and removes the clip afterwards. Callers run
 * these as coroutines and can yield on them to wait for the tween to finish. Except for Move and
 * AlphaAnimation, each kind of tween uses one fixed clip name per object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AnimationControl : MonoBehaviour
{
    /// <summary>
    /// Fades the object's AudioSource volume from start to end over time seconds, so obj must carry
    /// an AudioSource. If the source is not playing, it is first set to volume 0 and started, so
    /// playback begins silent until the curve is applied.
    /// </summary>
    public static  System.Collections.IEnumerator FadingSound(float start, float end, GameObject obj, float time)
    {
        if(obj != null)
        {
            if(!obj.GetComponent<AudioSource>().isPlaying)
            {
                obj.GetComponent<AudioSource>().volume = 0;
                obj.GetComponent<AudioSource>().Play();
            }
            // Two keyframes give a straight ramp from start at t=0 to end at t=time; for example
            // (1, 0, obj, 1.5) fades to silence over 1.5 seconds.
            AnimationCurve curve = new AnimationCurve(new Keyframe(0.0f, start), new Keyframe(time, end));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            // An empty path binds to the object itself rather than to a child; "m_Volume" is the
            // serialized property behind AudioSource.volume.
            clip.SetCurve(string.Empty, typeof(AudioSource), "m_Volume", curve);

            if(obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            Common.AniPlay(obj.gameObject, clip, "clip_v");
        }
        // Polls once per frame. The null checks let the loop end if the object or its Animation is
        // destroyed mid-fade, as StopAnimation does.
        while (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>().IsPlaying("clip_v"))
        {
            yield return null;
        }
        // Removing the finished clip stops clips from piling up on the Animation component across
        // repeated fades.
        if (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>()["clip_v"] != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_v");
        }
    }
    /// <summary>
    /// Counter shared by every Move call, giving each call a distinct clip name such as clip_move1,
    /// then clip_move2.
    /// </summary>
    private static int animation_id = 0;
    /// <summary>
    /// Fades the alpha of the first matching renderer type: UISprite first, then UI2DSprite, and
    /// SpriteRenderer otherwise. The caller picks the clip name here, so two fades running at once
    /// on one object need different names.
    /// </summary>
    public static System.Collections.IEnumerator AlphaAnimation(float start, float end, GameObject obj, float time, string clipName)
    {
        if (obj != null)
        {
            AnimationCurve curve = new AnimationCurve(new Keyframe(0.0f, start), new Keyframe(time, end));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            if(obj.GetComponent<UISprite>() != null)
            {
                clip.SetCurve(string.Empty, typeof(UISprite), "mColor.a", curve);
            }
            else if(obj.GetComponent<UI2DSprite>() != null)
            {
                clip.SetCurve(string.Empty, typeof(UI2DSprite), "mColor.a", curve);
            }
            else
            {
                clip.SetCurve(string.Empty, typeof(SpriteRenderer), "m_Color.a", curve);
            }
            if (obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            Common.AniPlay(obj.gameObject, clip, clipName);
        }
        while (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>().IsPlaying(clipName))
        {
            yield return null;
        }
        if (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>()[clipName] != null)
        {
            obj.GetComponent<Animation>().RemoveClip(clipName);
        }
    }
    /// <summary>
    /// Animates localPosition from start to end over time seconds. If an Animation already exists,
    /// every clip on it is stopped first, so a new move cuts off any running tween that plays
    /// through that component.
    /// </summary>
    public static System.Collections.IEnumerator Move(Vector3 start, Vector3 end, GameObject obj, float time)
    {
        int id = 0;
        if (obj != null)
        {
            animation_id++;
            // The id is captured locally so the wait and cleanup below refer to this call's clip,
            // even if another Move increments animation_id meanwhile.
            id = animation_id;
            AnimationCurve curve_x = new AnimationCurve(new Keyframe(0.0f, start.x), new Keyframe(time, end.x));
            AnimationCurve curve_y = new AnimationCurve(new Keyframe(0.0f, start.y), new Keyframe(time, end.y));
            AnimationCurve curve_z = new AnimationCurve(new Keyframe(0.0f, start.z), new Keyframe(time, end.z));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curve_x);
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curve_y);
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", curve_z);
            if (obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            else
            {
                // Stopping makes an earlier Move's IsPlaying check fail, so that coroutine leaves
                // its loop on its next frame and removes its own clip.
                obj.GetComponent<Animation>().Stop();
            }
            Common.AniPlay(obj.gameObject, clip, "clip_move" + id.ToString());
        }
        while (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>().IsPlaying("clip_move" + id.ToString()))
        {
            yield return null;
        }
        if (obj != null && obj.GetComponent<Animation>() != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_move" + id.ToString());
        }
    }
    /// <summary>
    /// Same pattern as Move, but on localScale with the fixed name clip_s, and without stopping
    /// other clips first.
    /// </summary>
    public static System.Collections.IEnumerator Scale(Vector3 start, Vector3 end, GameObject obj, float time)
    {
        if (obj != null)
        {
            AnimationCurve curve_x = new AnimationCurve(new Keyframe(0.0f, start.x), new Keyframe(time, end.x));
            AnimationCurve curve_y = new AnimationCurve(new Keyframe(0.0f, start.y), new Keyframe(time, end.y));
            AnimationCurve curve_z = new AnimationCurve(new Keyframe(0.0f, start.z), new Keyframe(time, end.z));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curve_x);
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", curve_y);
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", curve_z);
            if (obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            Common.AniPlay(obj.gameObject, clip, "clip_s");
        }
        while (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>().IsPlaying("clip_s"))
        {
            yield return null;
        }
        if (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>()["clip_s"] != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_s");
        }
    }

    /// <summary>
    /// Drives scale (start to end) and localPosition (start2 to end2) from one clip, so both finish
    /// together after time seconds.
    /// </summary>
    public static System.Collections.IEnumerator ScaleMove(Vector3 start, Vector3 end, Vector3 start2, Vector3 end2, GameObject obj, float time)
    {
        if (obj != null)
        {
            AnimationCurve curve_x = new AnimationCurve(new Keyframe(0.0f, start.x), new Keyframe(time, end.x));
            AnimationCurve curve_y = new AnimationCurve(new Keyframe(0.0f, start.y), new Keyframe(time, end.y));
            AnimationCurve curve_z = new AnimationCurve(new Keyframe(0.0f, start.z), new Keyframe(time, end.z));
            AnimationCurve curve_x2 = new AnimationCurve(new Keyframe(0.0f, start2.x), new Keyframe(time, end2.x));
            AnimationCurve curve_y2 = new AnimationCurve(new Keyframe(0.0f, start2.y), new Keyframe(time, end2.y));
            AnimationCurve curve_z2 = new AnimationCurve(new Keyframe(0.0f, start2.z), new Keyframe(time, end2.z));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curve_x);
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", curve_y);
            clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", curve_z);
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curve_x2);
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curve_y2);
            clip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", curve_z2);
            
            if (obj.GetComponent<Animation>() == null)
            {
                obj.AddComponent<Animation>();
            }
            Common.AniPlay(obj.gameObject, clip, "clip_sm");
        }
        while (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>().IsPlaying("clip_sm"))
        {
            yield return null;
        }
        if (obj != null && obj.GetComponent<Animation>() != null && obj.GetComponent<Animation>()["clip_sm"] != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_sm");    
        }
    }

    /// <summary>
    /// Clears the label, then appends one character per step with 0.1/speed seconds between
    /// characters. For example, speed 2 gives 0.05 s per character, so 20 characters take about 1
    /// s. Speed must be above zero for the wait to be finite.
    /// </summary>
    public static  System.Collections.IEnumerator Typing(string text, float speed, UILabel label)
    {
        label.text = string.Empty;
		int i = 0;
		while (i < text.Length)
		{
			label.text += text[i];
			yield return new WaitForSeconds(0.1f / speed);
            i++;
		}
    }

    /// <summary>
    /// Stops and destroys the whole Animation component, ending every tween on the object. Any
    /// waiting tween coroutine finds no Animation on a later frame and exits without RemoveClip.
    /// </summary>
    public static void StopAnimation(GameObject obj)
    {
        if (obj.GetComponent<Animation>() != null)
        {
            obj.GetComponent<Animation>().Stop();
            GameObject.Destroy(obj.GetComponent<Animation>());
        }
    }
}
