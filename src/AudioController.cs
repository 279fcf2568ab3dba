/*
 * Plays looping background music and one-shot sound effects, honouring the isBGMOn and isSEOn
 * preferences, both of which default to on. Each music track lives on its own persistent
 * GameObject named after its clip, so GameObject.Find(clip.name) also serves as the lookup for an
 * existing track. currentBGMObj holds the track in use. A crossfade starts the old track's 1.5 s
 * fade-out through AnimationControl.FadingSound, waits, starts or fades in the new track, and
 * later destroys the old object. Sound effects go straight to NGUITools.PlaySound.
 */
using UnityEngine;
using System.Collections;

public class AudioController : MonoBehaviour {

    public enum AudioType
    {
        BGM,
        SE
    }

    /// <summary>
    /// Clips are assigned in the Inspector, and their names also become the names of the track
    /// objects.
    /// </summary>
    public AudioClip _battleBGM;
    public AudioClip _bossBGM;
    public AudioClip _exploreBGM;
    public AudioClip _gameOverBGM;
    public AudioClip _victoryBGM;
    public AudioClip _mainBGM;
    public AudioClip _missionCompleteBGM;
    public AudioClip _titleBGM;
    public AudioClip _tournamentBattleBGM;
    public AudioClip _atkSE;
    public AudioClip _correctSE;
    public AudioClip _incorrectSE;
    public AudioClip _hurtSE;
    public AudioClip _buttonClickSE;
    public AudioClip _buttonClickSE2;
    public AudioClip _startButtonClickSE;

    /// <summary>
    /// The music object now playing or fading in. FadeOutCurrentBGM clears it, and BGMMuteUpdate
    /// and GetBGMTime need it to be non-null.
    /// </summary>
    private GameObject currentBGMObj;

    /// <summary>
    /// Finds the scene object named "AudioController" and returns its component, or null if no such
    /// object exists.
    /// </summary>
    public static AudioController GetInstance()
    {
        if(GameObject.Find("AudioController") != null)
        {
            return GameObject.Find("AudioController").GetComponent<AudioController>();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Creates the track object for clip, keeps it across scene loads, loops it, mutes it per
    /// isBGMOn, and fades it in from 0 to 1 over 1.5 s. The new object becomes currentBGMObj at
    /// once.
    /// </summary>
    void AudioInit(AudioClip clip)
    {
        GameObject obj = new GameObject(clip.name);
        DontDestroyOnLoad(obj);
        AudioSource source = obj.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.loop = true;
        source.mute = !PlayerPrefsX.GetBool("isBGMOn" , true);

        StartCoroutine(AnimationControl.FadingSound(0.0f, 1.0f, obj, 1.5f));

        currentBGMObj = obj;

    }

    /// <summary>
    /// Same as above, but starts playback time seconds into the clip, for example at a position
    /// read earlier through GetBGMTime.
    /// </summary>
    void AudioInit(AudioClip clip, float time)
    {
        GameObject obj = new GameObject(clip.name);
        DontDestroyOnLoad(obj);
        AudioSource source = obj.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.time = time;
        source.loop = true;
        source.mute = !PlayerPrefsX.GetBool("isBGMOn" , true);

        StartCoroutine(AnimationControl.FadingSound(0.0f, 1.0f, obj, 1.5f));

        currentBGMObj = obj;
    }

    /// <summary>
    /// Crossfade path. A different current track starts fading out, then after 1 s the requested
    /// track plays. It is created if no object with its name exists, or faded in if its object
    /// exists but is stopped. If it is already playing, it is left alone.
    /// </summary>
    IEnumerator PlayBGM(AudioClip bgm)
    {
        GameObject oldBGMObj = null;

        // Names are compared, so requesting the track that is already current skips the fade-out
        // entirely.
        if (currentBGMObj != null && currentBGMObj.name != bgm.name)
        {
            StartCoroutine(AnimationControl.FadingSound(1.0f, 0.0f, currentBGMObj, 1.5f));
            oldBGMObj = currentBGMObj;
            
            yield return new WaitForSeconds(1.0f);
            
        }

        GameObject audioObj = GameObject.Find(bgm.name);
        if (audioObj == null)
        {
            AudioInit(bgm);
        }
        else if (!audioObj.GetComponent<AudioSource>().isPlaying)
        {
            StartCoroutine(AnimationControl.FadingSound(0.0f, 1.0f, audioObj, 1.5f));

            currentBGMObj = audioObj;
        }
        // By now 2 s have passed since the 1.5 s fade-out began, so destroying the old object cuts
        // nothing audible.
        yield return new WaitForSeconds(1.0f);
        if (oldBGMObj != null)
        {
            Destroy(oldBGMObj);
        }
    }

    /// <summary>
    /// Crossfade variant that starts the new track at time seconds, and also sets AudioSource.time
    /// when it reuses a stopped track object.
    /// </summary>
    IEnumerator PlayBGM(AudioClip bgm , float time)
    {
        GameObject oldBGMObj = null;

        if (currentBGMObj != null && currentBGMObj.name != bgm.name)
        {
            StartCoroutine(AnimationControl.FadingSound(1.0f, 0.0f, currentBGMObj, 1.5f));
            oldBGMObj = currentBGMObj;

            yield return new WaitForSeconds(1.0f);

        }

        GameObject audioObj = GameObject.Find(bgm.name);
        if (audioObj == null)
        {
            AudioInit(bgm,time);
        }
        else if (!audioObj.GetComponent<AudioSource>().isPlaying)
        {
            audioObj.GetComponent<AudioSource>().time = time;
            StartCoroutine(AnimationControl.FadingSound(0.0f, 1.0f, audioObj, 1.5f));

            currentBGMObj = audioObj;
        }
        yield return new WaitForSeconds(1.0f);
        if (oldBGMObj != null)
        {
            Destroy(oldBGMObj);
        }
    }

    /// <summary>
    /// With isFadeOut false, the current object is destroyed with no name check, so requesting the
    /// same track again recreates it from the beginning.
    /// </summary>
    IEnumerator PlayBGM(AudioClip bgm, bool isFadeOut)
    {
        GameObject oldBGMObj = null;

        if (isFadeOut)
        {
            if (currentBGMObj != null && currentBGMObj.name != bgm.name)
            {
                StartCoroutine(AnimationControl.FadingSound(1.0f, 0.0f, currentBGMObj, 1.5f));
                oldBGMObj = currentBGMObj;
                
                yield return new WaitForSeconds(1.0f);
                
            }
        }
        else if (currentBGMObj != null)
        {
            // DestroyImmediate removes the object now, so the Find below cannot return it in this
            // same frame and AudioInit builds a fresh one.
            DestroyImmediate(currentBGMObj);
        }

        GameObject audioObj = GameObject.Find(bgm.name);
        if (audioObj == null)
        {
            AudioInit(bgm);
        }
        else if (!audioObj.GetComponent<AudioSource>().isPlaying)
        {
            StartCoroutine(AnimationControl.FadingSound(0.0f, 1.0f, audioObj, 1.5f));

            currentBGMObj = audioObj;
        }
        yield return new WaitForSeconds(1.0f);
        if (isFadeOut && oldBGMObj != null)
        {
            Destroy(oldBGMObj);
        }
    }

    /// <summary>
    /// Renames the object so a Find by the clip name no longer matches it while it fades, and
    /// clears currentBGMObj. It then waits for the 1 s fade to finish and destroys the object.
    /// </summary>
    IEnumerator FadeOutCurrentBGM()
    {
        if (currentBGMObj != null)
        {
            GameObject oldBGMObj = currentBGMObj;
            oldBGMObj.name = oldBGMObj.name + " (fading)";
            currentBGMObj = null;
            yield return StartCoroutine(AnimationControl.FadingSound(1.0f, 0.0f, oldBGMObj, 1.0f));
            Destroy(oldBGMObj);
        }
    }

    /// <summary>
    /// Applies the current isBGMOn preference to the current track's AudioSource.
    /// </summary>
    public void BGMMuteUpdate()
    {
        currentBGMObj.GetComponent<AudioSource>().mute = !PlayerPrefsX.GetBool("isBGMOn", true);
    }

    /// <summary>
    /// Returns the current track's playback position in seconds.
    /// </summary>
    public float GetBGMTime()
    {
        return currentBGMObj.GetComponent<AudioSource>().time;
    }

    /// <summary>
    /// Explore, main, mission-complete, title and tournament music crossfade; the float overload
    /// resumes explore music at a given position.
    /// </summary>
    public void PlayExploreBGM()
    {
        StartCoroutine(PlayBGM(_exploreBGM));
    }
    public void PlayExploreBGM(float time)
    {
        StartCoroutine(PlayBGM(_exploreBGM , time));
    }

    /// <summary>
    /// Battle, boss, game-over and victory music cut the previous track off without a fade.
    /// </summary>
    public void PlayBattleBGM()
    {
        StartCoroutine(PlayBGM(_battleBGM, false));
    }

    public void PlayBossBGM()
    {
        StartCoroutine(PlayBGM(_bossBGM, false));
    }

    public void PlayGameOverBGM()
    {
        StartCoroutine(PlayBGM(_gameOverBGM, false));
    }

    public void PlayVictoryBGM()
    {
        StartCoroutine(PlayBGM(_victoryBGM, false));
    }

    public void PlayMainBGM()
    {
        StartCoroutine(PlayBGM(_mainBGM));
    }

    public void PlayMissionCompleteBGM()
    {
        StartCoroutine(PlayBGM(_missionCompleteBGM));
    }

    public void PlayTitleBGM()
    {
        StartCoroutine(PlayBGM(_titleBGM));
    }

    public void PlayTournamentBattleBGM()
    {
        StartCoroutine(PlayBGM(_tournamentBattleBGM));
    }

    /// <summary>
    /// Each sound-effect method plays its clip only when isSEOn is true or has never been set.
    /// </summary>
    public void PlayAtkSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_atkSE);
        }
    }

    public void PlayCorrectSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_correctSE);
        }
    }

    public void PlayIncorrectSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_incorrectSE);
        }
    }

    public void PlayHurtSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_hurtSE);
        }
    }

    public void PlayButtonClickSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_buttonClickSE);
        }
    }

    public void PlayButtonClickSE2()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_buttonClickSE2);
        }
    }

    public void PlayStartButtonClickSE()
    {
        if (PlayerPrefsX.GetBool("isSEOn", true))
        {
            NGUITools.PlaySound(_startButtonClickSE);
        }
    }

    /// <summary>
    /// Stops the current track, either with the 1 s fade or by destroying it at the end of the
    /// frame. Nothing happens when no track is current.
    /// </summary>
    public void StopCurrentBGM(bool isFadeOut)
    {
        if(currentBGMObj != null)
        {
            if (isFadeOut)
            {
                StartCoroutine(FadeOutCurrentBGM());
            }
            else
            {
                Destroy(currentBGMObj);
            }
        }
    }

}
