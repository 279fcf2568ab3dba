/*
 * On start, loads the newbie flags and, if the battle tutorial flag is unset, shows two owl
 * greeting messages; when the dialog ends, it is destroyed and the NewbieBattle scene loads.
 */
using UnityEngine;

public class NewbieControl : MonoBehaviour {
	// Use this for initialization
	void Start () {
		NewbieFlagManager.LoadFlag ();
		if (!NewbieFlagManager.GetFlag (NewbieFlagManager.FlagType.Battle)) {
			GameObject go = GameObject.Find("UI Root");
			OwlDialogControl msgBox = Singleton<ResourceLoadManager>.Instance.GetInst<OwlDialogControl>(go, ResourcePreb.OwlDialog);
			msgBox.AddString("接引使大人萬安吉祥，\n下官 猜小鷹 拜上，\n下官是「聖水魔法基金會」派來協助大人過關斬將，\n對抗暗黑腦殘怪物的生活輔導組組長。", OwlDialogControl.Type.Hello1);
			msgBox.AddString("梁靜茹說過：「打怪真的需要勇氣，去面對一堆謎題！」\n就是描述大人與怪物猜題作戰的情境。\n現在我們就要拿出「勇氣」，\n來實戰演練一下「智慧型打怪」的戰技！", OwlDialogControl.Type.Murmur);
			msgBox.SetCallBack(new OwlDialogControl.OnDialogEnd(OnDialog201End));
		}
	}

	/// <summary>
	/// Runs only as the dialog's end callback, so nothing loads when the flag is already set.
	/// </summary>
	private void OnDialog201End() {
		Singleton<ResourceLoadManager>.Instance.DestroyUI (ResourcePreb.OwlDialog);
		Application.LoadLevel ("NewbieBattle");
	}
}
