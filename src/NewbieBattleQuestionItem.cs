/*
 * Sets up and colours one question choice in the newbie battle. Init picks the question by the
 * object's name and sets the category frame and a colour type. The type is fixed for tutorial
 * items in battles 0 and 2 and otherwise rolled from question.percent; UpdateQuestionColor turns
 * it into an icon name in the FSM. SpeChangeQuestionColor flies a coloured ball onto the item
 * before recolouring it, and SetQuestion hands the question and its type to NewbieMissionCore with
 * a fixed answer order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class NewbieBattleQuestionItem : MonoBehaviour
{
    public Material ball_mt_f;
    public Material ball_mt_t;
    public Material ball_mt_w;
    public GameObject changeColorBall;
    /// <summary>
    /// Holds the "cat", "type" and "ansOrderString" strings that this script writes.
    /// </summary>
    private PlayMakerFSM fsm;

    private Question question;
    private Spirit.Type type;
    private GameObject parent_ball;

    public void Init()
    {
        this.fsm = GetComponent<PlayMakerFSM>();
        // Items named "2" and "3" get fixed question ids; any other name uses id 0.
        int qid = 0;
        if (this.name == "2")
        {
            qid = 1178;
        }
        else if (this.name == "3")
        {
            qid = 20;
        }
        this.question = GlobalObjects.GetNewbieBattleQuestion(qid);

        LogUtil.Info(string.Format("item: {0}, qid: {1}", name, question.id));

        this.parent_ball = GameObject.Find("Balls");

        // The category becomes a frame sprite name in the FSM's "cat". Categories not listed leave
        // it unchanged.
        switch (question.cat)
        {
            case Catogary.ACG:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_24";
                break;
            case Catogary.History:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_26";
                break;
            case Catogary.Science:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_28";
                break;
            case Catogary.LifeStyle:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_27";
                break;
            case Catogary.Sports:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_29";
                break;
            case Catogary.Entertain:
                this.fsm.FsmVariables.GetFsmString("cat").Value = "battle_frame_25";
                break;
            default:
                break;
        }

        LogUtil.Info("nowBattleIndex: " + GlobalObjects.battleRelatedData.nowBattleIndex);
        // In battle 0, items "2" and "3" get ThunderFire and Water. In battle 2 only "2" is set
        // and the others keep their current type. Any other battle rolls a random type.
        if (GlobalObjects.battleRelatedData.nowBattleIndex == 0)
        {
            if (this.gameObject.name == "2")
            {
                this.type = Spirit.Type.ThunderFire;
            }
            else if (this.gameObject.name == "3")
            {
                this.type = Spirit.Type.Water;
            }
            else
            {
                this.type = this.GetRandomType();
            }
        }
        else if (GlobalObjects.battleRelatedData.nowBattleIndex == 2)
        {
            //3.選定目標提示
            if (this.gameObject.name == "2")
            {
                this.type = Spirit.Type.ThunderFire;
            }
        }
        else
        {
            this.type = this.GetRandomType();            
        }
        this.UpdateQuestionColor(this.type);
    }

    /// <summary>
    /// Range(1, 4) yields 1 to 3. percent 70 or more gives a single type, 41 to 69 a two-type pair,
    /// and 40 or less All. Example: percent 55 with roll 2 gives ThunderFire.
    /// </summary>
    private Spirit.Type GetRandomType()
    {
        Spirit.Type typeToReturn = Spirit.Type.All;
        
        int randomIndex = UnityEngine.Random.Range(1, 4);
        
        if (this.question.percent >= 70)
        {
            switch(randomIndex)
            {
                case 1:
                    typeToReturn = Spirit.Type.Water;
                    break;
                case 2:
                    typeToReturn = Spirit.Type.Thunder;                                        
                    break;
                case 3:
                    typeToReturn = Spirit.Type.Fire;
                    break;                
            }            
        }
        else if (this.question.percent > 40)
        {
            switch(randomIndex)
            {
                case 1:
                    typeToReturn = Spirit.Type.WaterThunder;
                    break;
                case 2:
                    typeToReturn = Spirit.Type.ThunderFire;                    
                    break;
                case 3:
                    typeToReturn = Spirit.Type.FireWater;
                    break;
            }
        }
        else
        {
            typeToReturn = Spirit.Type.All;
        }

        return typeToReturn;
    }

    /// <summary>
    /// Spawns a ball at (0, 700, 0) under Balls with the effect type's material; types other than
    /// Fire and Thunder use the water material. The ball flies to 60 units left of this item in 0.2
    /// s. After 0.2 s the item takes the new type, while the ball's shrink continues on its own.
    /// </summary>
    public IEnumerator SpeChangeQuestionColor(Spirit.Type type, Spirit.Type effectType)
    {
        // 攻擊解鎖
        GameObject tmpBall = Instantiate(this.changeColorBall) as GameObject;
        tmpBall.name = "ball";
        tmpBall.transform.parent = this.parent_ball.transform;
        tmpBall.transform.localPosition = new Vector3(0, 700, 0);
        if (effectType == Spirit.Type.Fire)
        {
            tmpBall.GetComponent<Renderer>().material = this.ball_mt_f;
        }
        else if (effectType == Spirit.Type.Thunder)
        {
            tmpBall.GetComponent<Renderer>().material = this.ball_mt_t;
        }
        else
        {
            tmpBall.GetComponent<Renderer>().material = this.ball_mt_w;
        }
        
        this.StartCoroutine(this.Partical_Move(tmpBall.transform.localPosition,
                                          this.transform.localPosition + new Vector3(-60, 0, 0),
                                          tmpBall, 0.2f, 0.4f));
        yield return new WaitForSeconds(0.2f);

        this.type = type;
        this.UpdateQuestionColor(type);
    }

    public void UpdateQuestionColor(Spirit.Type type)
    {
        string typeString = string.Empty;

        // Self is replaced by a random value from 0 to 7, cast to the type.
        if (type == Spirit.Type.Self)
        {
            type = (Spirit.Type)UnityEngine.Random.Range(0, 8);
        }

        // Builds a letter code from the water, thunder and fire bits. It is kept only when the
        // switch below has no case for the type.
        if ((type & Spirit.Type.Water) == Spirit.Type.Water)
        {
            typeString += "w";
        }
        if ((type & Spirit.Type.Thunder) == Spirit.Type.Thunder)
        {
            typeString += "t";
        }
        if ((type & Spirit.Type.Fire) == Spirit.Type.Fire)
        {
            typeString += "f";
        }

        // Newbie：題目顏色依照序號做設定
        switch (type)
        {
            case Spirit.Type.Fire:
                typeString = "battle_icon_02";
                break;
            case Spirit.Type.Water:
                typeString = "battle_icon_04";
                break;
            case Spirit.Type.Thunder:
                typeString = "battle_icon_03";
                break;
            case Spirit.Type.ThunderFire:
                typeString = "battle_icon_05";
                break;
            case Spirit.Type.WaterThunder:
                typeString = "battle_icon_06";
                break;
            case Spirit.Type.FireWater:
                typeString = "battle_icon_07";
                break;
            case Spirit.Type.All:
                typeString = "battle_icon_08";
                break;
            default:
                break;
        }

        // The icon name is set before TypeUpdateFinished is raised.
        this.fsm.FsmVariables.GetFsmString("type").Value = typeString;
        this.fsm.Fsm.Event("TypeUpdateFinished");
    }

    /// <summary>
    /// Publishes this item's question and type as current and sets the fixed answer order "2301"
    /// for the FSM. It logs 3 as the right answer and advances nowQuestionIndex.
    /// </summary>
    private void SetQuestion()
    {
        NewbieMissionCore.SetNowQuestion(question);
        NewbieMissionCore.SetNowQuestionType(type);

        List<int> ansOrderList = new List<int>();
        string ansOrderString = "2301";
        int rightAns = 3;

        NewbieMissionLogController.AddLog("選擇題目顏色：" + (int)type + "\n", true);
        NewbieMissionLogController.AddLog("選擇題目ID：" + question.id + "\n", true);
        NewbieMissionLogController.AddLog("正確答案：" + rightAns + "\n", true);

        this.fsm.FsmVariables.GetFsmString("ansOrderString").Value = ansOrderString;
        GlobalObjects.battleRelatedData.nowQuestionIndex++;
    }

    /// <summary>
    /// Moves the ball, then shrinks its ParticleEmitter min and max size to 1% over time2 with a
    /// legacy clip named "clip_ps". It waits frame by frame until the clip ends, then removes the
    /// clip and destroys the ball.
    /// </summary>
    private IEnumerator Partical_Move(Vector3 start, Vector3 end, GameObject obj, float time, float time2)
    {
        LogUtil.Info("Partical_Move");

        if (obj != null)
        {
            yield return (StartCoroutine(AnimationControl.Move(start, end, obj, time)));

            AnimationCurve curve_x = new AnimationCurve(new Keyframe(0f, obj.GetComponent<ParticleEmitter>().minSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().minSize * 0.01f));
            AnimationCurve curve_y = new AnimationCurve(new Keyframe(0f, obj.GetComponent<ParticleEmitter>().maxSize), new Keyframe(time2, obj.GetComponent<ParticleEmitter>().maxSize * 0.01f));
            AnimationClip clip = new AnimationClip();
            clip.legacy = true;
            clip.SetCurve(string.Empty, typeof(ParticleEmitter), "minSize", curve_x);
            clip.SetCurve(string.Empty, typeof(ParticleEmitter), "maxSize", curve_y);
            if (obj.GetComponent<Animation>() == null) { obj.AddComponent<Animation>(); }
            Common.AniPlay(obj, clip, "clip_ps");
        }

        while (obj.GetComponent<Animation>().IsPlaying("clip_ps"))
        {
            yield return (null);
        }
        if (obj != null)
        {
            obj.GetComponent<Animation>().RemoveClip("clip_ps");
            Destroy(obj);
        }
    }
}
