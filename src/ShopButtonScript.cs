/*
 * Shows an item's name and price on two lines, and starts an in-app purchase of that item with its
 * payload when clicked. Init must set the item first.
 */
using UnityEngine;
using OnePF;

public class ShopButtonScript : MonoBehaviour {

	public ShopItem item;
	public UILabel contentLabel;

	private void OnClick () {
		OpenIAB.purchaseProduct(item.iap_id, item.payload);

		LogUtil.Info ("payload: "+item.payload);
	}
	
	public void Init(ShopItem item){
		this.item = item;
		contentLabel.text = item.name+"\n"+item.price;
	}

}
