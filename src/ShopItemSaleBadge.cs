/*
 * Sale badge on a store item plate that shows the discount and, for timed sales, the time left,
 * polling the shop item every frame and refreshing the plate's prices. Start must find the parent
 * plate first; OnEnable skips the refresh until it has.
 */
using UnityEngine;
using System;
using Zenmetor;
using Zenmetor.Localization;

public class ShopItemSaleBadge : MonoBehaviour {
	public SpriteText InfoText = null;
	public SpriteText TimeText = null;
	public GameObject InfoPart = null;
	public GameObject TimePart = null;
	
	CommonStoreFrontItemPlate _itemPlate = null;
		
	private void Awake() {

	}
	
	private void Start() {
		_itemPlate = Util.FindComponentInParents<CommonStoreFrontItemPlate>(gameObject);
		
		gameObject.SetActiveRecursively(_itemPlate.ShopItem.IsSale);
		InfoText.Text = string.Format(Strings.GetString("{0}%\nSale!"), _itemPlate.ShopItem.SaleDiscount);
		
		Update();
		MoveOnProperPosition(true);
	}
	
	private void Update() {
		bool onSale = _itemPlate.ShopItem.IsOnSale();
		
		bool showTime = false;
		if(onSale && _itemPlate.ShopItem.IsSaleWithTimer) {
			long timeLeft = _itemPlate.ShopItem.GetSaleTimeLeft();
			if(timeLeft > 0) {
				showTime = true;
				UpdateTimeText(timeLeft);
			}
		}
		
		InfoPart.SetActiveRecursively(onSale);
		TimePart.SetActiveRecursively(showTime);
		
		_itemPlate.UpdatePrices();
	}
	
	public void MoveOnProperPosition(bool proper) {
		bool border = _itemPlate is BundleStoreFrontItemPlate;
		if(proper) {
			transform.localPosition = new Vector3(border ? 211 : 20/2f, border ? - 14.64f / 2f : -20/2f, -3f);
		} else {
			transform.localPosition = new Vector3(60/2, -40/2, -3f);
		}
	}

	private void OnEnable() {
		if(_itemPlate != null && _itemPlate.ShopItem != null) {
			Update();
		}
	}
	
	private void UpdateTimeText(long delta) {
		// delta is read as ticks and Day counts from 1, so e.g. 36 hours gives Day 2 and shows 2
		// days, while anything under 24 hours shows as HH:mm:ss.
		DateTime sinceStart = new DateTime(delta);
		if(sinceStart.Day > 1) {
			TimeText.Text = string.Format(Strings.GetString("{0} days"), sinceStart.Day);
		} else {
			TimeText.Text = sinceStart.ToString("HH:mm:ss");
		}
	}
}
