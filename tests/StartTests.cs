// Boot and the title intro.
using UnityEngine;

public class StartTests : GameTest
{
	[Fact]
	public void BootLoadsTheMasterDataAndShowsTheTitle()
	{
		Boot();
		Assert.Equal(Server.Data.Cards.Count, GlobalObjects.allCardData.Count);
		Assert.Equal(3, GlobalObjects.allCityData.Count);
		// The level cap is checked against the Exp table minus one row, so a table of 100 rows
		// means a maximum level of 99.
		Assert.Equal(Server.Data.Exp.Count - 1, GlobalObjects.GetLvMax());
		// The empty default makes a missing "uuid" key fail the check.
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("uuid", string.Empty));
		Assert.NotNull(Find<TitleSceneControl>());
	}

	[Fact]
	public void TitleIntroShowsTheFirstLoginTipAndTheLoginMusicAfterThreeSeconds()
	{
		Boot();
		GameObject tip = Find<TitleSceneControl>().newbieTips100;
		Assert.False(tip.activeSelf);
		// The tip starts hidden, so this passes only once running makes it visible.
		RunUntil(() => tip.activeSelf, 1);
		// Passes once a GameObject named B001_login exists.
		RunUntil(() => GameObject.Find("B001_login") != null, 300);
	}
}
