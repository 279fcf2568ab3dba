// Invoke, gifts, friends, requests, shop and serial codes (J43-J51).
using System.Linq;
using UnityEngine;

public class SocialShopTests : GameTest
{
	static string Said => Find<DialogControl>()?.labelMessage.text ?? "";
	static void Tap(GameObject go) { go.SendMessage("OnClick"); Engine.Frame(); }
	static InvokeItemController Pool(InvokeObject.InvokeType type) => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().First(i => i.invoke.type == type);

	InvokeCore OpenInvoke()
	{
		CommonObjectsController.LoadScene("Invoke");
		RunUntil(() => UnityEngine.Object.FindObjectsOfType<InvokeItemController>().Length == 3);
		return Find<InvokeCore>();
	}

	static void Summon(InvokeCore core)
	{
		RunUntil(() => core.touchDetectionMask.activeSelf);
		core.touchDetectionMask.SendMessage("OnPress", true);
		Engine.Frame();
		core.touchDetectionMask.SendMessage("OnPress", false);
	}

	[Fact]
	public void InvokeDrawsFreeAndTenCrystalCards()
	{
		GameServer.User user = LoginAsGuest(u => u.Crystal = 520);
		NewbieFlagManager.CompleteAllFlag();
		InvokeCore core = OpenInvoke();
		Tap(Pool(InvokeObject.InvokeType.Friendship).friendshipInvokeButton);
		Click("positiveButton");
		Summon(core);
		RunUntil(() => core.invokeScene.activeSelf && user.Cards.Count == 2 && core.spiritInfoPanelController.nameLabel.text != "");
		Assert.Equal(GlobalObjects.allCardData.Find(c => c.id == user.Cards[1].CardId).name, core.spiritInfoPanelController.nameLabel.text);
		Assert.Equal(400, user.FriendPoint);
		Assert.False(GlobalObjects.GetPlayer().free_draw);

		Tap(Pool(InvokeObject.InvokeType.Crystal).megaCrystalInvokeButton);
		Click("positiveButton");
		Summon(core);
		RunUntil(() => core.spiritInforPanel10Controller.gameObject.activeSelf);
		Assert.Equal(12, user.Cards.Count);
		Assert.Equal(20, GlobalObjects.GetPlayer().crystal);
		Assert.Equal(12, GlobalObjects.GetPlayer().spiritsArray.Count);
	}
}
