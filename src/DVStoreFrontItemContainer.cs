/*
 * Lays out store items two per row in a vertical scroll list, each row being a container object
 * that holds one or two item views. ShowGroup clears the list, may replace the group's configured
 * in-app purchase entries with server recommendations, then loads each ready item through a per-id
 * cache and places it with AddItem, whose col argument picks a new row or the right-hand slot.
 * Clear releases the cached objects and leaves one empty stub row at the end, which AddItem relies
 * on when it inserts rows and reads the current row.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class DVStoreFrontItemContainer : MonoBehaviour
{
	/// <summary>
	/// The viewable width set in Awake is one spacing plus two item widths: 3 + 2 × 127 = 257.
	/// </summary>
	private const float itemWidth = 127f;	// only width needed for cropping, height is based on content
	/// <summary>
	/// Configs whose objects were loaded through PerStringCache by id, so Clear can release each
	/// one.
	/// </summary>
	private List<ShopConfigItem> _shownItems = new List<ShopConfigItem>(32);
	
	public float width;
	public float height;
	
	private UIScrollList _list;
	public GameObject FillerPrefab;
	private float _itemSpacingX;
	
	private void Awake() {
		
		_itemSpacingX = 3.0f;
		
		_list = UIScrollList.Create ("internal_UIScrollList", Vector3.zero);
		_list.orientation = UIScrollList.ORIENTATION.VERTICAL;
		_list.transform.parent = transform;
		_list.transform.localPosition =  new Vector3(0,0,0);
		_list.alignment = UIScrollList.ALIGNMENT.LEFT_TOP;
		_list.viewableArea.x = _itemSpacingX + 2*itemWidth;
		// height is read only here, so changing it after Awake has no effect on the list.
		_list.viewableArea.y = height;
		_list.activateWhenAdding = false;
		_list.clipWhenMoving = false;
		_list.extraEndSpacing = 5.0f;
		
		_list.clipContents = false;
		_list.itemSpacing = 3;
		
		
	}

	public void Clear() {
		foreach(ShopConfigItem item in _shownItems) {
			Singleton.Cache.PerStringCache.Release(item.id);
		}
		_shownItems.Clear();
		_list.ClearList(true);
		// The stub row stays last in the list: new rows are inserted in front of it, and AddItem
		// reads the row before it as the current row.
		GameObject stubPair = new GameObject("stubPair");
		UIListItemContainer stubPairContainer = stubPair.AddComponent<UIListItemContainer>();
		_list.AddItem(stubPairContainer.gameObject);
	}


	public void AddItem(StoreFrontItem storeFrontItem, int col)
	{
		var lastItem = _list.GetItem(_list.Count - 1) as UIListItemContainer;
		var item = _list.GetItem(_list.Count - 2) as UIListItemContainer;	
		// col 0 starts a new row just before the stub. Any other value puts the item into the
		// current row, shifted right of that row's content by BottomRightEdge.x plus the 3-unit
		// spacing.
		if(col == 0) {
			GameObject newPair = new GameObject("pair");
			item = newPair.AddComponent<UIListItemContainer>();
			storeFrontItem.transform.parent = item.transform;
			storeFrontItem.transform.localPosition = Vector3.zero;
			item.FindOuterEdges();
			Vector2 localeSize = item.BottomRightEdge;
			_list.InsertItem(newPair.GetComponent(typeof(IUIListObject)) as IUIListObject, _list.Count - 1);
			item.ScanChildren();
		} else {
			Vector2 size = item.BottomRightEdge;
			storeFrontItem.transform.parent = item.transform;
			storeFrontItem.transform.localPosition = new Vector3(size.x + _itemSpacingX,0,0);
			item.ScanChildren();
			lastItem.FindOuterEdges();
			Vector2 localeSize = lastItem.BottomRightEdge;
			lastItem.ScanChildren();
		}
		
		
	}

	private string lastShopConfigGroupId = null;
	public void ShowGroup(ShopConfigGroup shopConfigGroup) {
		Singleton.UI.Store.SwitchWeaponCompareMode(false);
		Clear();
		
		List<StoreFrontItem> itemsLoaded = new List<StoreFrontItem>();

		int row = 0;
		int col = 0;
		
		// shopConfigRefs is the group's own list, so the removal and additions below change
		// shopConfigGroup.itemRefs itself.
		List<ShopConfigGroup.Reference> shopConfigRefs = shopConfigGroup.itemRefs;
		if(GWalletHelper.IsIAPRecommendationAvailable()){
			GWIAPRecommendation_Unity[] recommendations = GWalletHelper.iap_recommendations;
			Dictionary<string, IAPShopItem> configedIAPDic = new Dictionary<string, IAPShopItem>();
			foreach(ShopConfigGroup.Reference refItem in shopConfigRefs) {
                if(!(refItem.item is IAPShopItem)){
					continue;
				}
				IAPShopItem iapItem = refItem.item.Clone() as IAPShopItem;
				// Dictionary.Add throws if two configured IAP items share an id.
				configedIAPDic.Add(iapItem.id, iapItem);
			}
			// Configured IAP entries are replaced only when the group has at least one. The
			// recommendations then decide which of them appear and in what order, and a
			// recommended name with no matching configured id is logged and skipped.
			if(configedIAPDic.Count() != 0){
				shopConfigRefs.RemoveAll(i=>i.item is IAPShopItem);
				
				foreach(GWIAPRecommendation_Unity recommendation in recommendations){
					IAPShopItem iapItem = null;
					configedIAPDic.TryGetValue(recommendation.m_itemName, out iapItem);
					if(iapItem == null)
					{
						Debug.Log("missing gwallet sku: " + recommendation.m_itemName);
						continue;
					}
					iapItem.productId = recommendation.m_storeSkuCode;
					// The price arrives in hundredths, e.g. 499 becomes 4.99m. amount is parsed
					// from the m_displayUrl string, and a non-numeric value makes Convert.ToInt32
					// throw.
					iapItem.defaultPrice = (decimal)recommendation.m_currencyValue / 100.0m;
					iapItem.amount = Convert.ToInt32(recommendation.m_displayUrl);
					iapItem.defaultIsOnSale = recommendation.m_sale.m_isPresent;
					ShopConfigGroup.Reference newrefItem = new ShopConfigGroup.Reference();
					newrefItem.item = iapItem;
					shopConfigRefs.Add(newrefItem);
				}
			}
		}
		foreach(ShopConfigGroup.Reference refItem in shopConfigRefs) {
			ShopConfigItem item = refItem.item;
			// Null items and items not ready to show are skipped without using a column slot.
			if(item == null) {
				continue;
			} else if(!item.readyToShow) {
				continue;
			}


			GameObject itemGO = Singleton.Cache.PerStringCache.Load (item.id, item.prefab);
			_shownItems.Add(item);

			StoreFrontItem itemComponent = itemGO.GetComponent<StoreFrontItem>();
		
			itemComponent.Init(item);
			itemComponent.OnBeforeRecalculatingBounds();
			
		   	AddItem(itemComponent, col);
			itemsLoaded.Add(itemComponent);

			// A bundle always ends its row. For A, bundle B, C: A starts row 0, B joins it in col
			// 1, and C starts row 1. A bundle at col 0 sits alone in its row.
			if(col == 1 || item is BundleShopItem)
			{
				col = 0;
				row += 1;
			} else {
				col += 1;	
			}


		}
		// Runs only after every item has been added to the list.
		foreach(StoreFrontItem storeItem in itemsLoaded) {
			storeItem.OnAfterRecalculatingBounds();
		}
		
		
		if(Singleton.Quality.AdvancedUIAnimations)
		{
         	gameObject.AddComponent<UIAnimationAlpha>().Setup(0f, 1f, 0f, 0.7f, EZAnimation.EASING_TYPE.Linear, false).RunAnimation();	
		}
     
        // The bank content request fires only when switching into the currency group from a
        // different group, since lastShopConfigGroupId still holds the previously shown group id
        // here.
        if (shopConfigGroup.id == "currency" && shopConfigGroup.id != lastShopConfigGroupId)
        {
            Debug.Log("Bank playhaven popup");
            if (QualitySetter.PlayHavenEnabled)
            {
                PlayHavenInterface.StartPublisherContentRequestWithPreload("bank_launch", false, false);
            }
        }

		lastShopConfigGroupId = shopConfigGroup.id;
	}
}
