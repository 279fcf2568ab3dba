/*
 * Spawns short-lived battle effect objects, placing each one relative to a given scene object and
 * destroying most of them three seconds later. A single instance is reached through the static
 * Instance property, which, when none exists yet, instantiates a prefab from Resources and runs
 * Init to find the enemy camera root, answer panel, audio controller and camera shake controller
 * by name or tag. The effect methods pass a chosen prefab to one of two placement helpers:
 * ProduceEffect puts the copy beside the target under the same parent, while Produce wraps it in a
 * new holder under the enemy root. A separate crack stone object is kept between calls so a later
 * blow effect can reuse its position.
 */
using UnityEngine;

public class EffectControl : MonoBehaviour
{

    public enum BaseType
    {
        EnemyBase,
        UIBase
    };
    //effect prefab
    public GameObject showEnemyPreb;
    public GameObject showEnemyLockPreb;
    public GameObject atkEnemyRedPreb;
    public GameObject atkEnemyBluePreb;
    public GameObject atkEnemyYellowPreb;
    public GameObject atkEnemyRed1Preb;
    public GameObject atkEnemyBlue1Preb;
    public GameObject atkEnemyYellow1Preb;
    public GameObject atkEnemyRed2Preb;
    public GameObject atkEnemyBlue2Preb;
    public GameObject atkEnemyYellow2Preb;
    public GameObject atkEnemyRed3Preb;
    public GameObject atkEnemyBlue3Preb;
    public GameObject atkEnemyYellow3Preb;
    public GameObject brainStonePreb;
    public GameObject showBossEffect;

    public GameObject turnDelayEffectPreb;
    public GameObject absorbEffectPreb;
    /// <summary>
    /// Last stone made by ShowCrackStone; each call overwrites it, and ShowBlowEffect reads it for
    /// the blow animation and the boss effect position.
    /// </summary>
    private GameObject brainStaoneInstance;


    private GameObject enemyBase;
    private GameObject enemyCamera;
    /// <summary>
    /// Filled only by Init, like the other scene references here; level 3 attacks call it and
    /// LockEnemyEffect uses the audio controller, so Init must have run before those calls.
    /// </summary>
    private CameraShakeController shakeCameraController;
    private GameObject uiBase;

    private NewAudioController audioControllor;

    //instance
    static EffectControl instance = null;

    /// <summary>
    /// Current lock marker; LockEnemyEffect hides the previous one whenever it makes a new one, so
    /// only the newest stays visible.
    /// </summary>
    GameObject lockEffect;

    public static EffectControl Instance
    {
        get
        {
            if (instance == null)
            {
                // When the prefab is active, Awake runs inside this Instantiate and already sets
                // instance; the next line assigns the same component, and Init then fills the
                // scene references.
                GameObject instanceInScene = (GameObject)MonoBehaviour.Instantiate(Resources.Load("EffectControl"));
                instance = instanceInScene.GetComponent<EffectControl>();
                EffectControl.Init();
            }

            return instance;
        }
    }



    void Awake()
    {
        // An instance already placed in the scene registers itself here, so the getter neither
        // creates another nor calls Init; Produce calls Init itself when enemyBase is still
        // missing.
        instance = this;
    }


    void Update()
    {

        // Pressing E spawns a crack stone at world z 85.
        if (Input.GetKeyDown(KeyCode.E))
        {
            this.ShowCrackStone(new Vector3(0f, 0f, 85f));
        }

    }

    public GameObject LockEnemyEffect(GameObject posGO = null)
    {
        audioControllor.PlayMySE(NewAudioController.SE.SetTarget, 0f, false);
        GameObject inEffect = showEnemyLockPreb;
        // The first lock is simply stored; later ones hide the previous marker before taking its
        // place, and the three-second destroy already scheduled on that previous marker still
        // runs.
        if (lockEffect == null)
        {
            lockEffect = this.ProduceEffect(inEffect, posGO);
        }
        else
        {
            GameObject instanceEffect = this.ProduceEffect(inEffect, posGO);
            lockEffect.SetActive(false);
            lockEffect = instanceEffect;
        }
        MonoBehaviour.Destroy(lockEffect, 3f);
        return lockEffect;
    }

    public GameObject TurnDelayEffect(GameObject posGO)
    {
        GameObject inEffect = this.turnDelayEffectPreb;
        GameObject instanceEffect = this.ProduceEffect(inEffect, posGO);
        // Each copy removes itself after three seconds; the returned reference then compares equal
        // to null in Unity.
        MonoBehaviour.Destroy(instanceEffect, 3f);
        return instanceEffect;
    }

    public GameObject AbsorbEffect(GameObject posGO)
    {
        GameObject inEffect = this.absorbEffectPreb;
        GameObject instanceEffect = this.ProduceEffect(inEffect, posGO);
        MonoBehaviour.Destroy(instanceEffect, 3f);
        return instanceEffect;
    }

    /// <summary>
    /// Picks the attack prefab by element and level. Level 3 also shakes the camera. Water, Fire
    /// and Thunder all map levels 1 to 3, so the same level number gives the same tier for every
    /// element. A level outside a case keeps the tier 1 prefab set just above.
    /// </summary>
    public GameObject SkillAtakEnemyEffect(Spirit.Type effectType, SkillEffect.EffectLevel effectLevel = SkillEffect.EffectLevel.Small, GameObject posGO = null)
    {
        GameObject inEffect = null;
        switch (effectType)
        {
            case Spirit.Type.Water:
                inEffect = this.atkEnemyBlue1Preb;
                switch ((int)effectLevel)
                {
                    case 1: inEffect = this.atkEnemyBlue1Preb; break;
                    case 2: inEffect = this.atkEnemyBlue2Preb; break;
                    case 3:
                        inEffect = this.atkEnemyBlue3Preb;
                        this.shakeCameraController.ShakeCamera(Spirit.Type.Water);
                        break;
                }
                break;
            case Spirit.Type.Fire:
                inEffect = this.atkEnemyRed1Preb;
                switch ((int)effectLevel)
                {
                    case 1: inEffect = this.atkEnemyRed1Preb; break;
                    case 2: inEffect = this.atkEnemyRed2Preb; break;
                    case 3:
                        inEffect = this.atkEnemyRed3Preb;
                        this.shakeCameraController.ShakeCamera(Spirit.Type.Fire);
                        break;
                }
                break;
            case Spirit.Type.Thunder:
                inEffect = this.atkEnemyYellow1Preb;
                switch ((int)effectLevel)
                {
                    case 1: inEffect = this.atkEnemyYellow1Preb; break;
                    case 2: inEffect = this.atkEnemyYellow2Preb; break;
                    case 3:
                        inEffect = this.atkEnemyYellow3Preb;
                        this.shakeCameraController.ShakeCamera(Spirit.Type.Thunder);
                        break;
                }
                break;
        }

        GameObject instanceEffect = this.ProduceEffect(inEffect, posGO);
        MonoBehaviour.Destroy(instanceEffect, 3f);
        return instanceEffect;
    }

    public GameObject AtkEnemyEffect(Spirit.Type effectType, GameObject posGO = null)
    {
        GameObject inEffect = null;
        switch (effectType)
        {
            case Spirit.Type.Water:
                inEffect = this.atkEnemyBluePreb;
                break;
            case Spirit.Type.Fire:
                inEffect = this.atkEnemyRedPreb;
                break;
            case Spirit.Type.Thunder:
                inEffect = this.atkEnemyYellowPreb;
                break;
        }

        GameObject instanceEffect = this.ProduceEffect(inEffect, posGO);
        MonoBehaviour.Destroy(instanceEffect, 3f);
        return instanceEffect;

    }

    public GameObject ShowEnemyEffect(Spirit.Type effectType, GameObject posGO = null)
    {
        string effectName = string.Empty;
        // Produce returns the holder, not the effect copy, so the color child named by
        // Common.TypeToColorString is searched for under that holder.
        GameObject inEffect = this.showEnemyPreb;
        GameObject instanceEffect = this.Produce(inEffect, posGO);
        effectName = Common.TypeToColorString(effectType);
        Common.DeepFind(instanceEffect, effectName).SetActive(true);

        // Destroying the holder also removes the effect copy, since it is a child.
        MonoBehaviour.Destroy(instanceEffect, 3f);
        return instanceEffect;
    }

    public void ShowCrackStone(Vector3 pos)
    {
        GameObject inEffect = this.brainStonePreb;
        // The stone is not parented and not destroyed here; each call replaces the stored
        // reference and leaves earlier stones in the scene.
        this.brainStaoneInstance = (GameObject)MonoBehaviour.Instantiate(inEffect);
        this.brainStaoneInstance.transform.position = pos;
    }

    public void ShowBlowEffect()
    {
        // Without a stone yet, one is made at z 84 first, so ShowBlow and the boss effect have a
        // position.
        if (this.brainStaoneInstance == null)
        {
            this.ShowCrackStone(new Vector3(0f, 0f, 84f));
        }
        this.brainStaoneInstance.GetComponent<BrainStoneController>().ShowBlow();

        // The boss effect is placed at the stone's world position and is not destroyed by this
        // method.
        GameObject instanceEffect = (GameObject)MonoBehaviour.Instantiate(this.showBossEffect);
        instanceEffect.transform.position = this.brainStaoneInstance.transform.position;
    }

    static void Init()
    {
        // Looks objects up by exact name, except the shake controller, which comes from the object
        // tagged MainCamera; enemyBase becomes the parent of every holder made by Produce.
        instance.enemyBase = GameObject.Find("EnemyAndChest Camera");
        instance.enemyCamera = GameObject.Find("Main Camera");
        instance.uiBase = GameObject.Find("AnsPanel");
        instance.audioControllor = GameObject.Find("NewAudioController").GetComponent<NewAudioController>();
        instance.shakeCameraController = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraShakeController>();
    }

    GameObject ProduceEffect(GameObject preb, GameObject relativeGO)
    {
        // Placement example: relativeGO at local (2, 0, 5) and a prefab whose local y is 1.5 give
        // the copy local (2, 1.5, 5) under relativeGO's parent.
        GameObject instanceEffect = (GameObject)MonoBehaviour.Instantiate(preb);
        // With worldPositionStays false, the copy keeps its prefab local transform under the new
        // parent, which is why the prefab's y survives the next line.
        instanceEffect.transform.SetParent(relativeGO.transform.parent, false);
        instanceEffect.transform.localPosition = new Vector3(relativeGO.transform.localPosition.x, instanceEffect.transform.localPosition.y, relativeGO.transform.localPosition.z);
        return instanceEffect;
    }

    GameObject Produce(GameObject preb, GameObject relativeGO)
    {
        GameObject instanceEffect = (GameObject)MonoBehaviour.Instantiate(preb);
        // The new empty holder takes the copy's name, which Unity gives a (Clone) suffix.
        GameObject baseGO = new GameObject();
        baseGO.name = instanceEffect.name;
        instanceEffect.transform.SetParent(baseGO.transform);

        // Init also runs here, so holders can be made even when the getter never ran Init.
        if (enemyBase == null)
        {
            EffectControl.Init();
        }
        baseGO.transform.SetParent(enemyBase.transform, false);
        // With no target, the holder stays at the local origin of enemyBase.
        if (relativeGO != null)
        {
            // The holder first takes the target's world position, and then its local z under
            // enemyBase is zeroed, so it lines up with the target on x and y but sits on the enemy
            // root's plane.
            baseGO.transform.position = relativeGO.transform.position;
            baseGO.transform.localPosition = new Vector3(baseGO.transform.localPosition.x, baseGO.transform.localPosition.y, 0f);
        }
        return baseGO;
    }


}
