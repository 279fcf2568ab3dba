/*
 * Plays background music and sound effects by spawning one GameObject with an AudioSource per clip
 * and tracking the active music object and the active looping effect by their GameObject names,
 * which equal the clip names. PlayMyBGM maps a BGM value to a clip, loading it from Resources when
 * the field is empty, and starts the PlayBGM coroutine. PlayBGM retires the previous music object
 * and creates or adopts the new one through AudioInit. PlayMySE maps an SE value to a clip and
 * volume and, when effects are enabled, either keeps one looping effect in currentSEObj or spawns
 * a self-destroying one-shot object. Mute settings come from the PlayerPrefsX keys "isBGMOn" and
 * "isSEOn".
 */
using UnityEngine;
using System.Collections;

public class NewAudioController : MonoBehaviour {

    /// <summary>
    /// Looks up the scene object named "NewAudioController" and returns its component, or null when
    /// no object has that name; the object name, not the type, is what callers depend on.
    /// </summary>
    public static NewAudioController GetInstance() {
		if (GameObject.Find("NewAudioController") != null) {
			return GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
		}
		return null;
	}
    
    /// <summary>
    /// Used both as the volume of every BGM source and as the fade target passed to
    /// AnimationControl.FadingSound, so changing it alters steady volume and fades together.
    /// </summary>
    private float bgmVolume = 0.3f;

    //BGM
    public enum BGM {
        /// <summary>
        /// Null is the value reported by GetNowPlayingBGM before any track has been requested.
        /// </summary>
        Null = 0,
		Login,
        WorldMap,
        Walk,
        Battle,
        BossBattle,
        Tournament,
        Tbattle,
        InTown,
        Scoring,
        Enhance,
        Story,
    }

    //SE 
    public enum SE {
        /// <summary>
        /// PlaySE stores an SE value in a serialized field, and Unity serializes enums by their
        /// integer value, so inserting or reordering members here changes which sound existing
        /// PlaySE objects play.
        /// </summary>
        Null = 0,
		OK,
		Cancel,
        Back,
		Select,
		DailyPoke,
        TakeOffCard,
        SpinCard,
        CardStop,
        Shop,
        TradeDone,
		GetGold,
        UseWater,
        Scoring,
        LevelUp,
        LevelMax,
		DialogBox,
		SummonRiver,
		NewCardGet,
		BattleNumber,
		QuizShow,
		MagicCharge,
		Countdown,
		AnswerCorrect,
		AnswerWrong,
		ChargeBeforeAttack,
		StepForward,
		SkillShoot,
		SSReady,
		SSShoot,
		ASShoot,
		SSCast,
		HitRed,
		HitBlue,
		HitYellow,
		HitRedAll,
		HitBlueAll,
		HitYellowAll,
		Boss,
		EnemyDown,
		EnemyAttack,
		BeginHit,
		SetTarget,
		FriendCardJoin,
        ChestDrop,
		ChestOpen,
		ChestPrize,
		EnemyShow,
        ReadyToGo,
		Clear,
		Victory,
		GameOver,
		QuitGame,
		ToHall,
		Summon,
    }

   //BGM
	public AudioClip _B001_login;
    public AudioClip _B002_worldMap;
    public AudioClip _B003_walk;
    public AudioClip _B004_battle;
    public AudioClip _B005_bossBattle;
    /// <summary>
    /// PlayMyBGM plays this clip for BGM.Tournament and _B007_guildBattle for BGM.Tbattle; any BGM
    /// field left empty in the inspector is loaded from Resources on first request and then kept
    /// here.
    /// </summary>
    public AudioClip _B006_guild;
    public AudioClip _B007_guildBattle;
    public AudioClip _B008_inTown;
    public AudioClip _B009_scoring;
    public AudioClip _B010_enhance;
    public AudioClip _B018_story;

   //SE
	public AudioClip _S001_ok;
	/// <summary>
	/// PlayMySE never loads sound effects from Resources, so each of these must be assigned in the
	/// inspector.
	/// </summary>
	public AudioClip _S002_cancel;
	public AudioClip _S003_back;
	public AudioClip _S004_select;
	public AudioClip _S005_dailyPoke;
	public AudioClip _S006_takeoffCard;
	public AudioClip _S007_spinCard;
	public AudioClip _S008_cardStop;
	public AudioClip _S009_shop;
	public AudioClip _S010_tradeDone;
	public AudioClip _S011_getGold;
	public AudioClip _S012_useWater;
	public AudioClip _S013_scoring;
	public AudioClip _S014_levelup;
	public AudioClip _S015_levelmax;
	public AudioClip _S016_dialogBox;
	public AudioClip _S017_summonRiver;
	public AudioClip _S018_newCardGet;
	public AudioClip _S019_battleNumber;
	public AudioClip _S020_quizShow;
	public AudioClip _S021_magicCharge;
	public AudioClip _S022_countdown;
	public AudioClip _S023_answerCorrect;
	public AudioClip _S024_answerWrong;
	public AudioClip _S025_chargeBeforeAttack;
	public AudioClip _S026_stepForward;
	public AudioClip _S027_skillShoot;
	public AudioClip _S028_ssReady;
	public AudioClip _S029_ssShoot;
	public AudioClip _S030_asShoot;
	public AudioClip _S031_ssCast;
	public AudioClip _S032_hitRed;
	public AudioClip _S033_hitBlue;
	public AudioClip _S034_hitYellow;
	public AudioClip _S035_hitRedAll;
	public AudioClip _S036_hitBlueAll;
	public AudioClip _S037_hitYellowAll;
	public AudioClip _S038_boss;
	public AudioClip _S039_enemyDown;
	public AudioClip _S040_enemyAttack;
	public AudioClip _S041_beingHit;
	public AudioClip _S042_setTarget;
	public AudioClip _S043_friendCardJoin;
    public AudioClip _S044_chestDrop;
	public AudioClip _S045_chestOpen;
	public AudioClip _S046_chestPrize;
	public AudioClip _S047_enemyShow;


	//----common se
    public AudioClip _S101_readyToGo;
	/// <summary>
	/// Together with _S101_readyToGo, these common effects play at volume 0.85 instead of 1.
	/// </summary>
	public AudioClip _S102_clear;
	public AudioClip _S103_victory;
	public AudioClip _S104_gameover;
	public AudioClip _S105_quitgame;
	public AudioClip _S106_toHall;
	public AudioClip _S107_summon;


    /// <summary>
    /// Identified by its name, which matches the clip name; PlayBGM compares this name with the
    /// requested clip to decide whether anything needs to change.
    /// </summary>
    private GameObject currentBGMObj;
	
	/// <summary>
	/// Holds only the current looping effect; one-shot effects are never stored here.
	/// </summary>
	private GameObject currentSEObj;

	/// <summary>
	/// Set by PlayMyBGM as soon as a track is requested, before any delay or fade has run.
	/// </summary>
	private BGM currentBGM;
	
	private SE currentSE;
	
	/// <summary>
	/// Creates a new GameObject named after the clip, so later GameObject.Find(clip.name) calls in
	/// PlayBGM and PlaySE can find it again. time is the start position in seconds. The mute state
	/// is read from PlayerPrefsX when the object is created.
	/// </summary>
	void AudioInit(AudioClip clip, float time = 0, bool isFadeIn = true, bool isLoop = true, bool isBGM = true) {
		GameObject obj = new GameObject(clip.name);
		AudioSource source = obj.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = clip;
		source.time = time;
		source.loop = isLoop;
        if (isBGM) {
            source.volume = bgmVolume;
            
            // Keeps the music object alive across scene loads; effect objects are not kept.
            DontDestroyOnLoad(obj);
            source.mute = !PlayerPrefsX.GetBool("isBGMOn", true);
            currentBGMObj = obj;
        } else {
            source.mute = !PlayerPrefsX.GetBool("isSEOn", true);
			currentSEObj = obj;
        }
		
		// With fading on, Play is not called here, and starting playback is left to the
		// AnimationControl.FadingSound coroutine.
		if (isFadeIn) {
			StartCoroutine(AnimationControl.FadingSound(0, bgmVolume, obj, 1.5f));
		}
		else {
			source.Play();
		}
    }
	
	/// <summary>
	/// Example: with B004_battle playing, PlayMyBGM(BGM.Walk) renames the old object to
	/// "B004_battle (fading)", fades it and destroys it 1.5 s later, waits delayTime, finds no
	/// "B003_walk" object and creates one through AudioInit. If the requested clip is already
	/// current, nothing is replaced.
	/// </summary>
	System.Collections.IEnumerator PlayBGM(AudioClip bgm, bool isFadeIn, bool isFadeOut, float startTime, float delayTime, bool isLoop) {
		//目前BGM不等於傳進來的BGM時，才會修改
        if (currentBGMObj == null || currentBGMObj.name != bgm.name) {
			GameObject oldBGMObj = null;
			if (currentBGMObj != null) {
				oldBGMObj = currentBGMObj;
				// Renaming the outgoing object keeps a later GameObject.Find for the same clip
				// name from returning the object that is being faded and destroyed.
				oldBGMObj.name = oldBGMObj.name + " (fading)";
				if (isFadeOut) {
					StartCoroutine(AnimationControl.FadingSound(bgmVolume, 0, oldBGMObj, 1.5f));
					Destroy(oldBGMObj, 1.5f);
				}
				else {
					Destroy(oldBGMObj);
				}
			}
			
			// The old track starts fading before this wait, so with a delay the two tracks do not
			// overlap.
			yield return new WaitForSeconds(delayTime);
			// An object with the clip's name can already exist, for example a music object that
			// survived a scene load while currentBGMObj is null. It is then adopted rather than
			// duplicated.
			GameObject audioObj = GameObject.Find(bgm.name);
			if (audioObj == null) {
				AudioInit(bgm, startTime, isFadeIn, isLoop);
			}
			else {
				// An object found already playing is left untouched.
				if (audioObj.GetComponent<AudioSource>().isPlaying == false) {
					if (isFadeIn) {
						StartCoroutine(AnimationControl.FadingSound(0, bgmVolume, audioObj, 1.5f));
					}
					else {
						audioObj.GetComponent<AudioSource>().time = startTime;
						audioObj.GetComponent<AudioSource>().Play();
					}
				}
	            currentBGMObj = audioObj;
			}
			
			// A non-looping track is polled every frame and destroyed once it stops, so
			// currentBGMObj then reads as null.
			if (!isLoop) {
				while (currentBGMObj != null && currentBGMObj.GetComponent<AudioSource>().isPlaying) {
					yield return null;
				}
				Destroy(currentBGMObj);
			}
		}
		else {
			currentBGM = BGM.Null;
		}
	}

	/// <summary>
	/// currentBGMObj is cleared before the one-second fade, so a PlayMyBGM call made during the
	/// fade creates a fresh object instead of matching the dying one. The old object is destroyed
	/// only after the fade coroutine finishes.
	/// </summary>
	System.Collections.IEnumerator FadeOutCurrentBGM() {
		if(currentBGMObj != null) {
			GameObject oldBGMObj = currentBGMObj;
			oldBGMObj.name = oldBGMObj.name + " (fading)";
			currentBGMObj = null;
	        yield return StartCoroutine(AnimationControl.FadingSound(bgmVolume, 0, oldBGMObj, 1));
			Destroy(oldBGMObj);
		}
	}
	
    //-- external interface --
    public void BGMMuteUpdate() {
        // Reapplies the "isBGMOn" preference to the playing track after a settings change; tracks
        // created later read it in AudioInit.
        if (currentBGMObj != null) {
            currentBGMObj.GetComponent<AudioSource>().mute = !PlayerPrefsX.GetBool("isBGMOn", true);
        }
    }
    
    public float GetBGMTime() {
        if (currentBGMObj != null) {
            return currentBGMObj.GetComponent<AudioSource>().time;
        }
        // -1 means no music object exists, which a caller can tell apart from a track at position
        // 0.
        return -1;
    }

	AudioClip LoadBGMClip(string songName) {
		// Loads from a Resources folder at Audio/BGM/<name>; Resources.Load returns null when no
		// clip exists at that path.
		AudioClip bgm = Resources.Load<AudioClip>("Audio/BGM/" + songName);
		return bgm;
	}

	public BGM GetNowPlayingBGM() {
		return currentBGM;
	}

    /// <summary>
    /// Resolves the clip, caching any Resources load in the matching public field so each clip
    /// loads at most once per controller, then hands all options to PlayBGM.
    /// </summary>
    public void PlayMyBGM(BGM bgm, bool isFadeIn = true, bool isFadeOut = true, float startTime = 0f, float delayTime = 0f, bool isLoop = true) {
		AudioClip audio = null;
        switch (bgm) {
        case BGM.Login:
			if (_B001_login == null) {
				_B001_login = LoadBGMClip("B001_login");
			}
			audio = _B001_login;
            break;
        case BGM.WorldMap:
			if (_B002_worldMap == null) {
				_B002_worldMap = LoadBGMClip("B002_worldMap");
			}
			audio = _B002_worldMap;
            break;
        case BGM.Walk:
			if (_B003_walk == null) {
				_B003_walk = LoadBGMClip("B003_walk");
			}
			audio = _B003_walk;
            break;
        case BGM.Battle:
			if (_B004_battle == null) {
				_B004_battle = LoadBGMClip("B004_battle");
			}
			audio = _B004_battle;
            break;
        case BGM.BossBattle:
			if (_B005_bossBattle == null) {
				_B005_bossBattle = LoadBGMClip("B005_bossBattle");
			}
			audio = _B005_bossBattle;
            break;
        case BGM.Tournament:
			if (_B006_guild == null) {
				_B006_guild = LoadBGMClip("B006_guild");
			}
			audio = _B006_guild;
            break;
        case BGM.Tbattle:
			if (_B007_guildBattle == null) {
				_B007_guildBattle = LoadBGMClip("B007_guildBattle");
			}
			audio = _B007_guildBattle;
            break;
        case BGM.InTown:
			if (_B008_inTown == null) {
				_B008_inTown = LoadBGMClip("B008_inTown");
			}
			audio = _B008_inTown;
            break;
        case BGM.Scoring:
			if (_B009_scoring == null) {
				_B009_scoring = LoadBGMClip("B009_scoring");
			}
			audio = _B009_scoring;
            break;
        case BGM.Enhance:
			if (_B010_enhance == null) {
				_B010_enhance = LoadBGMClip("B010_enhance");
			}
			audio = _B010_enhance;
            break;
        case BGM.Story:
			if (_B018_story == null) {
				_B018_story = LoadBGMClip("B018_story");
			}
			audio = _B018_story;
            break;
        }
		currentBGM = bgm;
		StartCoroutine(PlayBGM(audio, isFadeIn, isFadeOut, startTime, delayTime, isLoop));
    }

    //play se 語音
    public void PlayMySE(SE se, float delayTime = 0f, bool isLoop = false) {
		AudioClip audio = null;
		// Default effect volume; the common effects below override it.
		float volume = 1.0f;
        switch (se) {
		case SE.OK:
			audio = _S001_ok;
			break;
		case SE.Cancel:
			audio = _S002_cancel;
			break;
		case SE.Back:
			audio = _S003_back;
			break;
		case SE.Select:
			audio = _S004_select;
			break;
		case SE.DailyPoke:
			audio = _S005_dailyPoke;
			break;
		case SE.TakeOffCard:
			audio = _S006_takeoffCard;
			break;
		case SE.SpinCard:
			audio = _S007_spinCard;
			break;
		case SE.CardStop:
			audio = _S008_cardStop;
			break;
		case SE.Shop:
			audio = _S009_shop;
			break;
		case SE.TradeDone:
			audio = _S010_tradeDone;
			break;
		case SE.GetGold:
			audio = _S011_getGold;
			break;
		case SE.UseWater:
			audio = _S012_useWater;
			break;
		case SE.Scoring:
			audio = _S013_scoring;
			break;
		case SE.LevelUp:
			audio = _S014_levelup;
			break;
		case SE.LevelMax:
			audio = _S015_levelmax;
			break;
		case SE.DialogBox:
			audio = _S016_dialogBox;
			break;
		case SE.SummonRiver:
			audio = _S017_summonRiver;
			break;
		case SE.NewCardGet:
			audio = _S018_newCardGet;
			break;
		case SE.BattleNumber:
			audio = _S019_battleNumber;
			break;
		case SE.QuizShow:
			audio = _S020_quizShow;
			break;
		case SE.MagicCharge:
			audio = _S021_magicCharge;
			break;
		case SE.Countdown:
			audio = _S022_countdown;
			break;
		case SE.AnswerCorrect:
			audio = _S023_answerCorrect;
			break;
		case SE.AnswerWrong:
			audio = _S024_answerWrong;
			break;
		case SE.ChargeBeforeAttack:
			audio = _S025_chargeBeforeAttack;
			break;
		case SE.StepForward:
			audio = _S026_stepForward;
			break;
		case SE.SkillShoot:
			audio = _S027_skillShoot;
			break;
		case SE.SSReady:
			audio = _S028_ssReady;
			break;
		case SE.SSShoot:
			audio = _S029_ssShoot;
			break;
		case SE.ASShoot:
			audio = _S030_asShoot;
			break;
		case SE.SSCast:
			audio = _S031_ssCast;
			break;
		case SE.HitRed:
			audio = _S032_hitRed;
			break;
		case SE.HitBlue:
			audio = _S033_hitBlue;
			break;
		case SE.HitYellow:
			audio = _S034_hitYellow;
			break;
		case SE.HitRedAll:
			audio = _S035_hitRedAll;
			break;
		case SE.HitBlueAll:
			audio = _S036_hitBlueAll;
			break;
		case SE.HitYellowAll:
			audio = _S037_hitYellowAll;
			break;
		case SE.Boss:
			audio = _S038_boss;
			break;
		case SE.EnemyDown:
			audio = _S039_enemyDown;
			break;
		case SE.EnemyAttack:
			audio = _S040_enemyAttack;
			break;
		case SE.BeginHit:
			audio = _S041_beingHit;
			break;
		case SE.SetTarget:
			audio = _S042_setTarget;
			break;
		case SE.FriendCardJoin:
			audio = _S043_friendCardJoin;
			break;
		case SE.ChestDrop:
			audio = _S044_chestDrop;
			break;
		case SE.ChestOpen:
			audio = _S045_chestOpen;
			break;
		case SE.ChestPrize:
			audio = _S046_chestPrize;
			break;
		case SE.EnemyShow:
			audio = _S047_enemyShow;
			break;
		// Each case from here to Summon uses the lower common volume.
		case SE.ReadyToGo:
			audio = _S101_readyToGo;
			volume = 0.85f;
			break;
		case SE.Clear:
			audio = _S102_clear;
			volume = 0.85f;
			break;
		case SE.Victory:
			audio = _S103_victory;
			volume = 0.85f;
			break;
		case SE.GameOver:
			audio = _S104_gameover;
			volume = 0.85f;
			break;
		case SE.QuitGame:
			audio = _S105_quitgame;
			volume = 0.85f;
			break;
		case SE.ToHall:
			audio = _S106_toHall;
			volume = 0.85f;
			break;
		case SE.Summon:
			audio = _S107_summon;
			volume = 0.85f;
			break;
        }
		currentSE = se;
		// When effects are off, no coroutine or object is created at all. This differs from BGM,
		// which is created muted.
		if (PlayerPrefsX.GetBool("isSEOn", true)) {
			StartCoroutine(PlaySE(audio, delayTime, volume, isLoop));
		}
    }
	
	/// <summary>
	/// Looping effects share the single currentSEObj slot, and a different looping clip replaces
	/// it. Requesting the looping clip that is already current changes nothing. One-shot effects
	/// each get their own object through PlaySESound, so they can overlap freely.
	/// </summary>
	System.Collections.IEnumerator PlaySE(AudioClip clip, float delayTime, float volume = 1, bool isLoop = false) {
        if (isLoop) {
			if (currentSEObj == null || currentSEObj.name != clip.name) {
				GameObject oldSEObj = null;
				if (currentSEObj != null) {
					oldSEObj = currentSEObj;
					// The previous looping effect is removed at once, with no fade, before the
					// delay.
					Destroy(oldSEObj);
				}
				
				yield return new WaitForSeconds(delayTime);
				GameObject audioObj = GameObject.Find(clip.name);
				if (audioObj == null) {
					AudioInit(clip, 0, false, isLoop, false);
				}
				else {
					if (audioObj.GetComponent<AudioSource>().isPlaying == false) {
						audioObj.GetComponent<AudioSource>().time = 0;
						audioObj.GetComponent<AudioSource>().Play();
		                currentSEObj = audioObj;
					}
				}
			}
			else {
				currentSE = SE.Null;
			}
        } else {            
			yield return new WaitForSeconds(delayTime);
			StartCoroutine(PlaySESound(clip, volume));
		}
    }
	
	/// <summary>
	/// Creates an unnamed-then-renamed object for one playback and destroys it after the clip
	/// stops. The check runs every 0.5 s, so the object can outlive the sound by up to half a
	/// second.
	/// </summary>
	System.Collections.IEnumerator PlaySESound(AudioClip clip, float volume = 1.0f) {
		GameObject go = new GameObject();
		go.name = clip.name;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.Play();
		
		// The source != null test ends the loop when the object has been destroyed elsewhere, for
		// example by a scene unload, since effect objects are not kept across loads.
		while (source != null && source.isPlaying) {
			yield return new WaitForSeconds(0.5f);	
		}
		
		if (go != null) {
			Destroy(go);
		}
	}
	
    public void StopCurrentSE() { 

        // Stops only the looping effect; one-shot effects already started keep playing until they
        // finish.
        if (currentSEObj != null) {
            Destroy(currentSEObj);
        }
    }
    
    /// <summary>
    /// Preloads the walk, battle and boss-battle clips, so a later PlayMyBGM for them skips the
    /// Resources.Load step.
    /// </summary>
    public void BattleSoundInit() {
    	if (_B004_battle == null) {
 			_B004_battle = LoadBGMClip("B004_battle");
		}
		
		if (_B005_bossBattle == null) {
 			_B005_bossBattle = LoadBGMClip("B005_bossBattle");
		}
	       
		if (_B003_walk == null) {
 			_B003_walk = LoadBGMClip("B003_walk");
		}
    }
    
    public void StopCurrentBGM(bool isFadeOut) {
    	if (currentBGMObj != null) {
        	if (isFadeOut) {
            	StartCoroutine(FadeOutCurrentBGM());
        	}
        	else {
            	// DestroyImmediate removes the object within this call, so a PlayMyBGM issued
            	// right after stopping sees no current track and cannot find the old object by
            	// name.
            	DestroyImmediate(currentBGMObj);
        	}
    	}
    }
}
