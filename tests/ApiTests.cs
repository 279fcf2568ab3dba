// The round trip through APIBase against the server stand-in: success, a refused request, and -4.
using UnityEngine;

public class ApiTests : GameTest
{
	[Fact]
	public void CallsReachTheirCallbacksWithTheServersStatus()
	{
		Boot();
		var api = new UserNewAPI("uuid-1", "tester", 1, string.Empty);
		bool created = false;
		api.SetCallBack(_ => created = true, null);
		api.Start();
		RunUntil(() => created);

		var login = new UserLoginAPI("unknown-uuid", CurrentBundleVersion.version, string.Empty);
		int status = 0;
		// The error callback's second argument is the status; status starts at 0, so the wait ends
		// on the first error reported.
		login.SetCallBack(null, (_, s, __) => status = s);
		login.Start();
		RunUntil(() => status != 0);
		Assert.Equal((int)APIBase.ErrorCode.InvalidUUID, status);

		TitleSceneControl title = Find<TitleSceneControl>();
		var cards = new CardListAPI("not-a-session");
		cards.SetCallBack(null, (_, s, __) => status = s);
		cards.Start();
		RunUntil(() => status == (int)APIBase.ErrorCode.InvalidSessionKey);
		Click("PositiveButton");
		// Confirming the error dialog reloads the title scene, so the wait ends only on a
		// TitleSceneControl other than the one found before.
		RunUntil(() => Find<TitleSceneControl>() != null && Find<TitleSceneControl>() != title);
	}
}
