/*
 * Lists store items one per row in a vertical scroll list sized from width and height. ShowGroup
 * clears the list and loads each referenced item's prefab from Resources or, failing that, from
 * asset bundles. It then instantiates the prefab, initializes its StoreFrontItem and wraps it in
 * its own row container through AddItem.
 */
using UnityEngine;

public class SVStoreFrontItemContainer : StoreFrontItemContainer {
	public float width;
	public float height;
	
	private UIScrollList _list;
	
	// Use this for initialization
	private void Awake () {
		_list = UIScrollList.Create ("internal_UIScrollList", Vector3.zero);
		_list.orientation = UIScrollList.ORIENTATION.VERTICAL;
		_list.transform.parent = transform;
		_list.transform.localPosition =  new Vector3(0,0,0);
		_list.alignment = UIScrollList.ALIGNMENT.LEFT_TOP;
		// width and height are read once here, so they must be set before Awake.
		_list.viewableArea.x = width;
		_list.viewableArea.y = height;
		_list.activateWhenAdding = false;
		
		_list.clipContents = false;
	}
	
	
#region implemented abstract members of StoreFrontItemContainer
	
	public override void Init(ShopConfig shopConfig) {
	
	}
	
	public override void Clear() {
		_list.ClearList(true);
	}
	
	public override void AddItem(StoreFrontItem storeFrontItem)
	{
		GameObject item = new GameObject("item");
		item.AddComponent<UIListItemContainer>();
		storeFrontItem.transform.parent = item.transform;
		storeFrontItem.transform.localPosition = Vector3.zero;
		_list.AddItem(item);
	}
	
	
	public override void ShowGroup (ShopConfigGroup shopConfigGroup)
	{
		Clear();
		// Unlike DVStoreFrontItemContainer, this loop does not skip null or not-ready items and
		// uses no cache.
		foreach(ShopConfigGroup.Reference storeItem in shopConfigGroup.itemRefs) {
			ShopConfigItem item = storeItem.item;
			var o = Resources.Load( item.prefab );
			if(o == null)
			{
				o = Zenmetor.AssetBundles.AssetBundles.Load(item.prefab);
			}
			GameObject itemGO = Object.Instantiate (o ) as GameObject;			
			StoreFrontItem itemComponent = itemGO.GetComponent<StoreFrontItem>();
			itemComponent.Init(item);
			
		    AddItem(itemComponent);
			
		}
	}
#endregion
}
