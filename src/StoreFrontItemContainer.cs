/*
 * Abstract contract for store item containers: initialize, clear, add one item and show a group.
 */
using UnityEngine;

public abstract class StoreFrontItemContainer : MonoBehaviour {
	public abstract void Init(ShopConfig shopConfig);
	public abstract void Clear();
	public abstract void AddItem(StoreFrontItem storeFrontItem);
	public abstract void ShowGroup(ShopConfigGroup shopConfigGroup);
}
