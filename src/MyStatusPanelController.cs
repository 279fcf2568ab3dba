/*
 * Fills the player's status panel. Start shows the linked profile picture when the saved bind flag
 * is set, and hides its frame otherwise. UpdateInformation is called by MenuButtonsController each
 * time the panel opens. It fills in level, experience, name and tournament rank, then the deck
 * leader's stats, sprite and element frame. Finally it builds a six-value answer-rate chart, with
 * stars on the best categories.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MyStatusPanelController : MonoBehaviour {
    /* ----- 等級欄位 ----- */
    public UILabel lvLabel;
    public UILabel expLabel;

    /* ----- 暱稱欄位 ----- */
    public UILabel nameLabel;

    /* ----- 攻防等等參數欄位 ----- */
    public UILabel atkLabel;
    public UILabel hpLabel;

    /* ----- 牌組隊長武器欄位 ----- */
    public UI2DSprite leaderSpirit;
    public UISprite frameSprite;

    /* ----- 擂台欄位 ----- */
	public UILabel rankLabel;

    /* ----- FB ----- */
    public UI2DSprite fbSprite;
    public UISprite fbFrameSprite;
	public List<GameObject> starsList;

	public PolygonMeshConstructor hexagon;
    public UILabel rankLabelA;
    public UILabel rankLabelB;
    public UILabel rankLabelC;

    void Start()
    {
        bool isFBBind = PlayerPrefsX.GetBool("isFBBind", false);
        if (isFBBind)
        {
            fbFrameSprite.gameObject.SetActive(true);

            // Uses the saved token first and falls back to the SDK's current access token.
            var accessToken = PlayerPrefs.GetString("FBToken", FB.AccessToken);
            DownloadFileComponent downloader = new DownloadFileComponent();
            downloader.DownloadFBSprite(gameObject, accessToken, GlobalObjects.GetPlayer().myFB.picture, (r) =>
            {
                fbSprite.sprite2D = r;
            }, null);

            fbFrameSprite.spriteName = "general_frame_05";
        }
        else
        {
            fbFrameSprite.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Updates the information of status panel.
	/// </summary>
	public void UpdateInformation()
	{
		lvLabel.text = GlobalObjects.GetPlayer().lv.ToString();
		expLabel.text = GlobalObjects.GetPlayer().exp_now.ToString() + "/" 
			+ GlobalObjects.GetPlayer().lvup_require_exp.ToString();

		nameLabel.text = GlobalObjects.GetPlayer().name;

        int tour_lv = GlobalObjects.GetPlayer().tour_now;
        // At or above the maximum tournament level, the BP shown equals the requirement, so the
        // label reads full, as in "500/500 BP".
        int tour_bp = tour_lv >= GlobalObjects.GetTourLvMax() ? GlobalObjects.GetTourUpNeedBp(tour_lv) : GlobalObjects.GetPlayer().bp_now;
        rankLabel.text = "擂台等級 " + tour_lv + " 級  擂台點數 " + tour_bp + "/" + GlobalObjects.GetTourUpNeedBp(tour_lv) + " BP";

        MySpirit mySpirit = null;
        // The leader is the first spirit of the deck picked by deck_id.
        mySpirit = GlobalObjects.GetPlayer().deckData.deckList[GlobalObjects.GetPlayer().deck_id][0];

        atkLabel.text = mySpirit.atk_now.ToString();
        hpLabel.text = mySpirit.hp_now.ToString();

        DownloadFileComponent downloader = new DownloadFileComponent();
        downloader.DownloadMASprite(gameObject, mySpirit.id, Spirit.SpriteType.Small, (r) =>
        {
            leaderSpirit.sprite2D = r;
        }, null);


        // Fire uses frame 02, Thunder uses frame 03, and every other type uses frame 04.
        if(mySpirit.type == Spirit.Type.Fire)
        {
            frameSprite.spriteName = "general_frame_02";
        }
        else if(mySpirit.type == Spirit.Type.Thunder)
        {
            frameSprite.spriteName = "general_frame_03";
        }
        else
        {
            frameSprite.spriteName = "general_frame_04";
        }

        // Six chart slots, each filled at the index that Common.AnswerRateMapingToClientIndex
        // gives for the server's category index.
        float[] rateData = new float[6];
        float maxRate = 0f;
        MyPlayer player = GlobalObjects.GetPlayer();
        for (int i = 0; i < player.answerRateList.Count; i++)
		{
			float rate = 0f;
			if(player.answerRateList[i].total > 0)
			{
				// For example, 3 right out of 40 gives 0.075, which the floor below raises to 0.1;
				// a category with no answers stays 0 and is also raised to 0.1.
				rate = (float)player.answerRateList[i].right / (float)player.answerRateList[i].total;
			}

			if(rate < 0.1f)			// 最低值0.1f
				rate = 0.1f;
			
            rateData[Common.AnswerRateMapingToClientIndex(i)] = rate;
            if (rate >= maxRate) maxRate = rate;
		}


        // The second pass recomputes the same rates and lights the star of every category equal to
        // the maximum, so tied categories each get a star. Because of the 0.1 floor, a player with
        // no answers gets all stars.
        for (int i = 0; i < GlobalObjects.GetPlayer().answerRateList.Count; i++)
        {
            float rate = 0f;
            if (player.answerRateList[i].total > 0)
            {
                rate = (float)player.answerRateList[i].right / (float)player.answerRateList[i].total;
            }

            if (rate < 0.1f)			// 最低值0.1f
                rate = 0.1f;

            if (rate == maxRate && rate != 0) starsList[Common.AnswerRateMapingToClientIndex(i)].SetActive(true);
            else starsList[Common.AnswerRateMapingToClientIndex(i)].SetActive(false);
        }

        // The hexagon receives a new list holding the six rates.
        hexagon.Init(new List<float>(rateData));
	}
}
