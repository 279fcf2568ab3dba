/*
 * Shows one reward spirit icon. The icon and frame are sized to a square, the frame is chosen from
 * the spirit's element, and the small spirit sprite is downloaded into the icon.
 */
using System;
using UnityEngine;

public class RewardSpiritController : MonoBehaviour
{
  public UI2DSprite spiritSprite;
	public UISprite frameSprite;

	private int spirit_id;

	public void Init(int id, int size = 100)
	{
		spiritSprite.width = size;
		spiritSprite.height = size;
		frameSprite.width = size;
		frameSprite.height = size;
		spirit_id = id;
		// Finds the card in GlobalObjects.allCardData by id. Its type selects the frame.
		var mySpirit = GlobalObjects.allCardData.Find(delegate(MySpirit c)
		{
			return c.id == id;
		});
    // Only Fire, Thunder and Water change the frame. Other types keep the frame sprite that is
    // already set.
    switch(mySpirit.type)
    {
      case Spirit.Type.Fire:
        frameSprite.spriteName = "general_frame_02";
        break;
      case Spirit.Type.Thunder:
        frameSprite.spriteName = "general_frame_03";
        break;
      case Spirit.Type.Water:
        frameSprite.spriteName = "general_frame_04";
        break;
    }
    var comp = new DownloadFileComponent();
    // The sprite arrives through a callback when the download finishes, so the icon can stay empty
    // for a short time after Init returns.
    comp.DownloadMASprite(null, id, Spirit.SpriteType.Small, (r) => { spiritSprite.sprite2D = r; }, null);
	}
}
