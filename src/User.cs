using System;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// Answer rate of quiz category.。
/// </summary>
[Serializable]
public class AnswerRate
{
    /// <summary>
    /// The right answer count.
    /// </summary>
    public int right;

    /// <summary>
    /// The total question count.
    /// </summary>
    public int total;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnswerRate"/> class.
    /// </summary>
    public AnswerRate() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnswerRate"/> class.
    /// </summary>
    /// <param name="right">Right.</param>
    /// <param name="total">Total.</param>
    public AnswerRate(int right, int total)
    {
        this.right = right;
        this.total = total;
    }

    /// <summary>
    /// Sets the json data.
    /// </summary>
    /// <param name="json">Json.</param>
    public void SetJsonData(JSONNode json)
    {
        if(json["r"] != null)
        {
            right = json["r"].AsInt;
        }

        if (json["t"] != null)
        {
            total = json["t"].AsInt;
        }
    }

    public JSONClass GetJsonClass()
    {
        JSONClass arJson = new JSONClass();
        arJson["r"].AsInt = right;
        arJson["t"].AsInt = total;
        return arJson;
    }
}

/// <summary>
/// User. play data
/// </summary>
[Serializable]
public class User
{
    /// <summary>
    /// The name.
    /// </summary>
    public string name = string.Empty;

    /// <summary>
    /// The comment.
    /// </summary>
    public string comment = string.Empty;

    /// <summary>
    /// The user identifier.
    /// </summary>
	public int user_id;

    /// <summary>
    /// The lv.
    /// </summary>
    public int lv;

    /// <summary>
    /// The answer rate of each quiz category.
    /// </summary>
    public List<AnswerRate> answerRateList;

    /// <summary>
    /// Initializes a new instance of the <see cref="User"/> class.
    /// </summary>
    public User()
    {
        // Six slots, one per quiz category; index i holds category i+1.
        answerRateList = new List<AnswerRate>(6);

        for(int i = 0; i < 6; ++i)
        {
            var instance = new AnswerRate(0, 0);
            answerRateList.Add(instance);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="User"/> class.
    /// </summary>
    /// <param name="json">Json.</param>
    public User(JSONNode json)
    {
        // A virtual call from a constructor: in OtherPlayer the override runs here before the
        // derived field initializers are in effect.
        SetJsonData(json);
    }

    /// <summary>
    /// Sets the json data.
    /// </summary>
    /// <param name="json">Json.</param>
    public virtual void SetJsonData(JSONNode json)
    {
        if (json["user_id"] != null)
        {
            user_id = json["user_id"].AsInt;
        }

        if(json["lv"] != null)
        {
            lv = json["lv"].AsInt;
        }

        if (json["name"] != null)
        {
            name = json["name"];
        }

        if (json["comment"] != null)
        {
            comment = json["comment"];
        }

        if (json["answerRateList"] != null)
        {
            // Only replaced when the key is present; the JSON constructor never runs the default
            // constructor, so answerRateList stays null without it.
            answerRateList = new List<AnswerRate>(6);
            var json1 = json["answerRateList"];

            for (int i = 0; i < 6; ++i)
            {
                var instance = new AnswerRate();

                // Reading accepts an object keyed "1" to "6", or the array that GetJsonClass writes.
                if (json1[(i+1).ToString()] != null)
                {
                    instance.SetJsonData(json1[(i+1).ToString()]);
                }
                else if (json1 is JSONArray && json1[i] != null)
                {
                    instance.SetJsonData(json1[i]);
                }

                answerRateList.Add(instance);
            }
        }
    }

    public virtual JSONClass GetJsonClass()
    {
        JSONClass root = new JSONClass();

        root["user_id"].AsInt = user_id;

        root["lv"].AsInt = lv;

        root["name"] = name;

        root["comment"] = comment;

        if(answerRateList != null)
        {
            for(int i = 0; i < answerRateList.Count; ++i)
            {
                root["answerRateList"][-1] = answerRateList[i].GetJsonClass();
            }
        }

        return root;
    }
}

/// <summary>
/// Other player.。
/// </summary>
[Serializable]
public class OtherPlayer : User
{
    /// <summary>
    /// The player type.
    /// </summary>
    public enum PlayerType
    {
        /// <summary>
        /// Is recommend player.
        /// </summary>
        Recommend = 0,

        /// <summary>
        /// Is player i follow
        /// </summary>
        Following = 1,

        /// <summary>
        /// B & FaceBook friend.
        /// </summary>
        FB = 2,

        Ghost = 3,
    }
    /// <summary>
    /// parameteds
    /// </summary>
    public bool isFollowing;
    public bool isFollower;
    public bool isEncouraged;
    public bool isMutual;
    public MySpirit leader;
    public int captain_card;
    public int captain_card_lv;
    /// <summary>
    /// 99 is kept when the JSON has no rest_time.
    /// </summary>
    public int rest_time = 99;
    public PlayerType playerType;
    /// <summary>
    /// This fb_id is separate from any field in User and is written even when null.
    /// </summary>
    public string fb_id;
    public int help_count;
    public FBUser fbUser;

    /// <summary>
    /// Initializes a new instance of the <see cref="OtherPlayer"/> class.
    /// </summary>
    public OtherPlayer()
    {}

    /// <summary>
    /// Initializes a new instance of the <see cref="OtherPlayer"/> class.
    /// </summary>
    /// <param name="json">Json.</param>
    public OtherPlayer(JSONNode json)
    {
        // Calls the override, which first fills the User fields through the base method.
        SetJsonData(json);
    }

    /// <summary>
    /// Sets the json data.
    /// </summary>
    /// <param name="json">Json.</param>
    public override void SetJsonData(JSONNode json)
    {
        base.SetJsonData(json);

        if (json["isFollowing"] != null)
        {
            isFollowing = json["isFollowing"].AsBool;
        }

        if (json["isFollower"] != null)
        {
            isFollower = json["isFollower"].AsBool;
        }

        if (json["isEncouraged"] != null)
        {
            isEncouraged = json["isEncouraged"].AsBool;
        }

        if (json["isMutual"] != null)
        {
            isMutual = json["isMutual"].AsBool;
        }

        if (json["leader"] != null)
        {
            leader = new MySpirit(json["leader"]);
        }

        if(json["rest_time"] != null)
        {
            rest_time = json["rest_time"].AsInt;
        }

        if(json["playerType"] != null)
        {
            playerType = (PlayerType)json["playerType"].AsInt;
        }

        if(json["fb_id"] != null)
        {
            fb_id = json["fb_id"];
        }

        if (json["captain_card"] != null)
        {
            captain_card = json["captain_card"].AsInt;
        }

        if (json["captain_card_lv"] != null)
        {
            captain_card_lv = json["captain_card_lv"].AsInt;
        }

        if (json["help_count"] != null)
        {
            help_count = json["help_count"].AsInt;
        }
    }

    public override JSONClass GetJsonClass()
    {
        JSONClass root = base.GetJsonClass();
        root["isFollowing"].AsBool = isFollowing;
        root["isFollower"].AsBool = isFollower;
        root["isEncouraged"].AsBool = isEncouraged;
        root["isMutual"].AsBool = isMutual;
        if(leader != null)
        {
            root["leader"] = leader.GetJsonClass();
        }

        root["rest_time"].AsInt = rest_time;
        root["playerType"].AsInt = (int)playerType;
        root["fb_id"] = fb_id;
        root["captain_card"].AsInt = captain_card;
        root["captain_card_lv"].AsInt = captain_card_lv;
        root["help_count"].AsInt = help_count;

        return root;
    }
}

/// <summary>
/// Players data.
/// </summary>
[Serializable]
public class MyPlayer : User
{
    /// <summary>
    /// Static: every handler hears every MyPlayer's changes and stays subscribed until it removes
    /// itself.
    /// </summary>
    public static event Action<int> updateFriendPointEvent;

    /// <summary>
    /// deck data.
    /// </summary>
    public DeckObjects deckData;

    /// <summary>
    /// The spirits array.
    /// </summary>
    public List<MySpirit> spiritsArray;

    /// <summary>
    /// been following list.
    /// </summary>
    public List<OtherPlayer> followingList;

    /// <summary>
    /// following fb friend list;
    /// </summary>
    public List<OtherPlayer> fbFriendList;

    /// <summary>
    /// list for invite fb friend play
    /// </summary>
    public List<FBUser> fbInvitableUserList;

    /// <summary>
    /// whether is advance user. true to refresh advance event page
    /// </summary>
    public bool is_advance_user = false;

    /// <summary>
    /// last time help list
    /// </summary>
    public List<string> last_help_name_list;

    /// <summary>
    /// The bag limit.
    /// </summary>
    public int bag_limit = 1;

    /// <summary>
    /// The exp_RN ow.
    /// </summary>
    public int exp_now = -1;

    /// <summary>
    /// The lvup_require_exp.
    /// </summary>
    public int lvup_require_exp = -1;

    public int deck_id = -1;

    public int following_limit = 500;

    public int follower_limit = 1000;

    /// <summary>
    /// Here and below, -1 stays until a value is loaded.
    /// </summary>
    public int coin = -1;

    /// <summary>
    /// The gem.
    /// </summary>
    public int crystal = -1;

    /// <summary>
    /// The invite_code.
    /// </summary>
    public string invite_code = string.Empty;

    /// <summary>
    /// The friend_point.
    /// </summary>
    public int friend_point = -1;

    /// <summary>
    /// The mp_now.
    /// </summary>
    public int mp_now = -1;

    /// <summary>
    /// The mp_time.
    /// </summary>
    public int mp_time = -1;

    /// <summary>
    /// The mp_limit.
    /// </summary>
    public int mp_limit = -1;

    /// <summary>
    /// The following count.
    /// </summary>
    public int following_count = -1;
    /// <summary>
    /// The follower count.
    /// </summary>
    public int follower_count = -1;
    /// <summary>
    /// The tournament now lv.
    /// </summary>
    public int tour_now = -1;
    /// <summary>
    /// deck_limit
    /// </summary>
    public int deck_limit = -1;
    /// <summary>
    /// daily_count
    /// </summary>
    public int daily_count = -1;
    /// <summary>
    /// if today free once, true
    /// </summary>
    public bool free_draw = false;
    /// <summary>
    /// daily gift name
    /// </summary>
    public string daily_gift_name = string.Empty;
    /// <summary>
    /// The last help point.
    /// </summary>
    public int last_help_point = -1;
    /// <summary>
    /// next level up require bp.
    /// </summary>
    public int tourup_require_bp = -1;
    /// <summary>
    /// now bp.
    /// </summary>
    public int bp_now = -1;
    /// <summary>
    /// my facebook data.
    /// </summary>
    public FBUser myFB;
    /// <summary>
    /// buy mp count.
    /// </summary>
    public int mpbuy_count;

    /// <summary>
    /// Initializes a new instance of the <see cref="MyPlayer"/> class.
    /// </summary>
    public MyPlayer()
    {
    }


    /// <summary>
    /// 升级
    /// </summary>
    public void LvUp()
    {
        if (lv < GlobalObjects.GetLvMax())
        {
            ++lv;
        }
        UpdateLvUpRequireExp();
    }
    /// <summary>
    /// tournament level up.
    /// </summary>
    public void TourUp()
    {
        if (tour_now < GlobalObjects.GetTourLvMax())
        {
            ++tour_now;
        }
        UpdateTourUpRequireBP();
    }
    /// <summary>
    /// Tournaments the down.
    /// </summary>
    public void TourDown()
    {
        // Tournament level never drops below 1.
        if (tour_now > 1)
        {
            --tour_now;
        }
        UpdateTourUpRequireBP();
    }

    /// <summary>
    /// 更新升级需要的经验。
    /// </summary>
    public void UpdateLvUpRequireExp()
    {
        if(lv < GlobalObjects.GetLvMax())
        {
            // The cost of the current level is the gap between the totals of two consecutive
            // levels. Example: totals 100 for lv-1 and 250 for lv give 150.
            lvup_require_exp = GlobalObjects.GetLvUpExp(lv) - GlobalObjects.GetLvUpExp(lv - 1);
        }
        else
        {
            // At the top level the gap spans two steps, from lv-2 to lv, so the bar still shows a
            // non-zero need.
            lvup_require_exp = GlobalObjects.GetLvUpExp(lv) - GlobalObjects.GetLvUpExp(lv - 2);
        }
    }
    /// <summary>
    /// Updates the tournament level up require BP.
    /// </summary>
    public void UpdateTourUpRequireBP()
     {
        if (tour_now < GlobalObjects.GetTourLvMax())
        {
            tourup_require_bp = GlobalObjects.GetTourUpBp(tour_now) - GlobalObjects.GetTourUpBp(tour_now - 1);
        }
        else
        {
            // At the top level the last real step, from tour_now-2 to tour_now-1, is reused.
            tourup_require_bp = GlobalObjects.GetTourUpBp(tour_now - 1) - GlobalObjects.GetTourUpBp(tour_now - 2);
        }
    }

    /// <summary>
    /// 更新好友点数
    /// </summary>
    /// <param name="point"></param>
    public void UpdateFriendPoint(int point)
    {
        // The field is set before the event fires, so handlers read the new value.
        friend_point = point;
        if (updateFriendPointEvent != null)
        {
            updateFriendPointEvent(point);
        }
    }
}
