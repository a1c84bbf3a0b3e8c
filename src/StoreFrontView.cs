/*
 * Finds the group container and the two-column item container among its children in Awake. On Init
 * it stores the shop config and hands it, together with the item container, to the group
 * container, so Init must follow Awake.
 */
using UnityEngine;

public class StoreFrontView : MonoBehaviour
{
    private StoreGroupContainer _groupContainer;
    public StoreGroupContainer groupContainer
    { get { return _groupContainer; } }

    private DVStoreFrontItemContainer _itemContainer;
    public DVStoreFrontItemContainer itemContainer
    { get { return _itemContainer; } }

    private ShopConfig _shopConfig;
    public ShopConfig shopConfig
    { get { return _shopConfig; } }

    protected void Awake()
    {
        _groupContainer = GetComponentInChildren<StoreGroupContainer>();
        _itemContainer = GetComponentInChildren<DVStoreFrontItemContainer>();
    }


    public void Init(ShopConfig shopConfig)
    {
        _shopConfig = shopConfig;
        _groupContainer.Init(shopConfig, _itemContainer);
    }

}
