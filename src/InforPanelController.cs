/*
 * Copies the player's currencies, MP, level, experience and arena rank onto labels and sliders
 * every fixed step, and advances MP regeneration as time passes.
 */
using UnityEngine;

public class InforPanelController : MonoBehaviour {

	public UILabel coinLabel;
	public UILabel crystalLabel;
	public UILabel friendPointLabel;
	public UILabel mpLabel;
	public UILabel mpRestoreLabel;
	public UILabel nameLabel;
	public UILabel lvLabel;
	public UILabel rankLabel;

	public UISlider mpSlider;

	public UILabel expLabel;
	public UISlider expSlider;

	private MyPlayer myPlayer;

	void Start () {
		myPlayer = GlobalObjects.GetPlayer();
	}
	
	/// <summary>
	/// Runs every physics step, so the labels pick up changes made elsewhere without events.
	/// </summary>
	void FixedUpdate () {
		coinLabel.text = myPlayer.coin.ToString();
		crystalLabel.text = myPlayer.crystal.ToString();
		friendPointLabel.text = myPlayer.friend_point.ToString();
		mpLabel.text = myPlayer.mp_now + "/" + myPlayer.mp_limit;
		mpSlider.value = (float)myPlayer.mp_now/(float)myPlayer.mp_limit;

		rankLabel.text = "擂台 "+myPlayer.tour_now+" 級";

		if(myPlayer.mp_now >= myPlayer.mp_limit){
			myPlayer.mp_now = myPlayer.mp_limit;
			mpLabel.text = myPlayer.mp_now+"/"+myPlayer.mp_limit;
			mpSlider.value = (float)myPlayer.mp_now/(float)myPlayer.mp_limit;
			mpRestoreLabel.text = "";
		} else {
			// mp_time is read as Unix seconds, and the next point is due 300 seconds later against
			// server-adjusted now. Each missed interval adds one MP and advances mp_time; a point
			// due 650 seconds ago loops three times, adds 3 MP and leaves 250 seconds, shown as
			// 4分10秒.
			System.DateTime temp = new System.DateTime(1970,1,1,0,0,0).AddSeconds(myPlayer.mp_time+300d);
			System.TimeSpan timeSpan = temp - (System.DateTime.UtcNow + GlobalObjects.timeOffset);
			while(timeSpan.TotalSeconds <= 0){
				temp = temp.AddSeconds(300d);
				timeSpan = temp - (System.DateTime.UtcNow + GlobalObjects.timeOffset);
				myPlayer.mp_time += 300;
				myPlayer.mp_now += 1;
			}
			
			mpRestoreLabel.text = "";
			
			if(timeSpan.Minutes > 0){
				mpRestoreLabel.text += timeSpan.Minutes+"分";
			}
			
			mpRestoreLabel.text += timeSpan.Seconds+"秒後回復1體力";
		}


		nameLabel.text = myPlayer.name;
		lvLabel.text = myPlayer.lv.ToString();
		// At max level the exp bar shows empty, while the label still shows the raw numbers.
		if(myPlayer.lv >= GlobalObjects.GetLvMax()){
			expSlider.value = 0;
		} else {
			expSlider.value = (float)myPlayer.exp_now/(float)myPlayer.lvup_require_exp;
		}
		expLabel.text = myPlayer.exp_now.ToString()+"/"+myPlayer.lvup_require_exp.ToString();
	}
}
