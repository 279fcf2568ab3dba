/*
 * Fills the version label with the bundle version and the player's invite code. A nine-character
 * code is split into three groups of three, so ABCDEFGHI shows as ABC DEF GHI; codes of any other
 * length are shown as they are.
 */
using UnityEngine;

public class MenuPanelControl : MonoBehaviour {
    /* ----- 版本標籤 ----- */
    public UILabel versionLabel;

	void Start () {
		if(GlobalObjects.GetPlayer().invite_code.Length == 9)
		{
			versionLabel.text = "版本：" + CurrentBundleVersion.version 
				+ "         ID：" + GlobalObjects.GetPlayer().invite_code.Substring(0, 3)
                	+ " " + GlobalObjects.GetPlayer().invite_code.Substring(3, 3)
                	+ " " + GlobalObjects.GetPlayer().invite_code.Substring(6, 3);
		}
		else
		{
			versionLabel.text = "版本：" + CurrentBundleVersion.version 
				+ "         ID：" + GlobalObjects.GetPlayer().invite_code;

        	}
	}
}
