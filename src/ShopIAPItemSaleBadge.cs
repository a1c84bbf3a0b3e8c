/*
 * Sale badge on an IAP store item: finds the item plate above it, stays active only if the item is
 * on sale, and hides the info part while the plate is loading. It re-checks when the plate
 * finishes loading and whenever the badge is enabled again.
 */
using UnityEngine;
using Zenmetor;

public class ShopIAPItemSaleBadge : MonoBehaviour {
	public SpriteText InfoText = null;
	public GameObject InfoPart = null;
	
	IAPStoreFrontItemPlate _itemPlate = null;
		
	private void Start() {
		_itemPlate = Util.FindComponentInParents<IAPStoreFrontItemPlate>(gameObject);

		if(_itemPlate is IAPBuyButton) { //bad, but we need to align badge for buy button
			transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		}		
		
		gameObject.SetActiveRecursively(_itemPlate.ShopItem.IsOnSale());
		InfoText.Text = string.Format(Zenmetor.Localization.Strings.GetString("Sale!"));

		_itemPlate.OnLoadingFinished += UpdateState;
	
		UpdateState();
		MoveOnProperPosition(true);
	}
	
	private void UpdateState() {
		InfoPart.SetActiveRecursively(_itemPlate.ShopItem.IsOnSale() && !_itemPlate.IsLoading());
	}
		
	public void MoveOnProperPosition(bool proper) {
		bool border = _itemPlate is IAPBuyButton;
		if(proper) {
			// Offsets are halved, and buy buttons get a different corner than ordinary plates.
			transform.localPosition = new Vector3(border ? -30.86f/2f : 20/2f, border ? 16.5f/2 : -20/2f, -3f);
		} else {
			transform.localPosition = new Vector3(60/2, -40/2, -3f);
		}
	}
	
	private void OnEnable() {
		if(_itemPlate != null && _itemPlate.ShopItem != null) {
			UpdateState();
		}
	}
}
