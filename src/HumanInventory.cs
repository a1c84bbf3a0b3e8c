/*
 * Holds a character's items: one weapon per slot, in an array indexed by the slot enum, and
 * stackable consumables keyed by item name. Items are instantiated from prefab folders as inactive
 * children of an "Inventory" object on the character, and RefreshInventoryActivity leaves only the
 * current weapon active. Choosing a slot makes its weapon current, reports the change to the
 * running mission and sends OnSwitchWeapon to the character, where HumanWeapon swaps the visible
 * model. Adding a weapon, adding a new consumable or removing one raises OnInventoryChanged, whose
 * empty default delegate lets it be invoked with no subscribers; stacking onto an existing
 * consumable does not raise it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HumanInventory : MonoBehaviourAndLog {
    public delegate void InventoryChangedDelegate();

    [Serializable]
    public class StartWeapon {
        public PlayerData.Slots Slot;
        public string Name;
    }

    public StartWeapon[] startWeapons;
    private static InventoryChangedDelegate mh;
    public InventoryChangedDelegate OnInventoryChanged = delegate {};

    private PlayerData.Slots _currentSlot;
    private Weapon _currentWeapon;
    private MeleeWeapon _currentMeleeWeapon;
    /// <summary>
    /// Indexed by (int)slot and sized to the number of slot values; an empty slot holds null.
    /// </summary>
    private Weapon[] _equippables = new Weapon[Enum.GetValues(typeof (PlayerData.Slots)).Length];
    private Dictionary<string, GameObject> _consumables = new Dictionary<string, GameObject>();

    public Weapon[] WeaponsBySlot { get { return _equippables; } }
    /// <summary>
    /// Builds a fresh list on every read and skips empty slots, so callers can change the list
    /// without touching the inventory.
    /// </summary>
    public List<GameObject> Weapons {
        get {
            List<GameObject> list =  new List<GameObject>();

            foreach(Weapon w in _equippables) {
                if( w ) {
                    list.Add( w.gameObject );
                }
            }

            return list;
        }
    }
    public Dictionary<string, GameObject> Consumables { get { return _consumables; } }
    public PlayerData.Slots GetCurrentSlot() {
        return _currentSlot;
    }

    public Weapon Weapon { get { return _currentWeapon; } }

    public MeleeWeapon MeleeWeapon { get { return _currentMeleeWeapon; } }

    private void Awake() {
        LogTo("Char.Human.Inventory");
    }

    private void Start() {
    }

    public void SetCurrentWeapon(string itemName) {
        SetCurrentSlot(SlotOfWeapon(itemName));
    }

    /// <summary>
    /// Returns false and changes nothing when the slot is empty. Otherwise the slot's weapon
    /// becomes current, every other item is deactivated, and the OnSwitchWeapon message lets the
    /// visible model follow.
    /// </summary>
    public bool SetCurrentSlot(PlayerData.Slots slot) {
        if (_equippables[(int) slot] == null) {
            return false;
        }
        _currentWeapon = _equippables[(int)slot].GetComponent<Weapon>();
        _currentSlot = slot;
        RefreshInventoryActivity();
        if (Scene.Mission) {
            Scene.Mission.ReportAction(WaitForAction.Type.ChangeWeapon, slot.ToString());
        }
		
        gameObject.SendMessage("OnSwitchWeapon", Weapon);
        return true;
    }

    public Consumable GetConsumableByItemName(string itemName) {
        GameObject consumableObject = null;
        _consumables.TryGetValue(itemName, out consumableObject);
        if (consumableObject) {
            return consumableObject.GetComponent<Consumable>();
        }
        return null;
    }

    /// <summary>
    /// Returns null if the item is absent or not ready. A successful use is reported to the
    /// mission, and once the count reaches zero or below the item is removed; the returned
    /// component then belongs to an object already queued for destruction.
    /// </summary>
    public Consumable TryConsume(string itemName) {
        Consumable consumable = GetConsumableByItemName(itemName);
        if (!consumable) {
            return null;
        }

        if (consumable.IsReadyToConsume(gameObject)) {
            consumable.Consume(gameObject);
            if (Scene.Mission) {
                Scene.Mission.ReportAction(WaitForAction.Type.UsePowerUp, itemName);
            }
            if (consumable.Count <= 0) {
                RemoveConsumable(consumable.name);
            }
            return consumable;
        }
        return null;
    }

    /// <summary>
    /// Loads the prefab and makes this character its owner. A melee weapon also becomes the current
    /// melee weapon, whatever slot it goes in. A weapon already in the slot is destroyed before
    /// being replaced.
    /// </summary>
    public void AddEquippable(string itemName, PlayerData.Slots slot) {
        GameObject go = LoadItem(itemName, "Assets/Prefabs/Items/Weapons");
        if (go == null) {
            return;
        }
        Weapon weapon = go.GetComponent<Weapon>();
        weapon.SetOwner(gameObject);

        if( weapon is MeleeWeapon ) {
            _currentMeleeWeapon = weapon as MeleeWeapon;
        }

        if (_equippables[(int) slot] != null) {
            Destroy(_equippables[(int) slot].gameObject);
        }
        _equippables[(int) slot] = weapon;
        OnInventoryChanged.Invoke();
    }

    public void AddConsumable(string itemName, int count, bool syncWithPlayer) {
        AddConsumable(itemName, count, syncWithPlayer, false);
    }

    /// <summary>
    /// A zero count is ignored and a known item just stacks. A new item not used in game is never
    /// kept: if it was collected in game its count goes to the persistent player data, and the
    /// loaded instance is destroyed. Kept items sync only when collected in game.
    /// </summary>
    public void AddConsumable(string itemName, int count, bool syncWithPlayer, bool collectedInGame) {
        if (count == 0) {
            return;
        }
        if (_consumables.ContainsKey(itemName)) {
            _consumables[itemName].GetComponent<Consumable>().Stack(count);
            return;
        }
        GameObject go = LoadItem(itemName, "Assets/Prefabs/Items/Consumables");
        if (go == null) {
            return;
        }
        Consumable consumable = go.GetComponent<Consumable>();
        if (!consumable.IsUsedInGame()) {
            if(collectedInGame) {
                Singleton.PlayerData.AddConsumable(itemName, count);
            }
            Destroy(go);
            return;
        }
        consumable.SyncWithPlayer = syncWithPlayer;
        consumable.Count = count;
        if(collectedInGame) {
            consumable.Sync();
        }
        _consumables[itemName] = go;
        OnInventoryChanged.Invoke();
    }

    /// <summary>
    /// Returns null if the prefab can't be created. Otherwise the clone suffix is stripped so the
    /// object's name matches its dictionary key, which TryConsume relies on when it removes by
    /// name, and the instance sits inactive at the origin under the Inventory child.
    /// </summary>
    private GameObject LoadItem(string item, string path) {
        GameObject itemInstance = Util.CreateGameObject(item, path);
        if (!itemInstance) {
            return null;
        }
        Util.RemoveClonePostfix(itemInstance);
        itemInstance.transform.parent = Util.FindOrCreate(gameObject, "Inventory").transform;
        itemInstance.transform.position = Vector3.zero;
        itemInstance.active = false;
        return itemInstance;
    }

    /// <summary>
    /// Raises OnInventoryChanged even when the name was not present.
    /// </summary>
    public void RemoveConsumable(string itemName) {
        if (_consumables.ContainsKey(itemName)) {
            Destroy(_consumables[itemName]);
            _consumables.Remove(itemName);
        }
        OnInventoryChanged.Invoke();
    }

    /// <summary>
    /// Picks the first occupied slot in enum order; with no weapons nothing changes.
    /// </summary>
    public void SetAnyCurrentWeapon() {
        foreach (PlayerData.Slots slot in Enum.GetValues(typeof (PlayerData.Slots))) {
            if (_equippables[(int) slot] != null) {
                SetCurrentSlot(slot);
                return;
            }
        }
    }

    private void OnActivate() {
        RefreshInventoryActivity();
    }

    /// <summary>
    /// Deactivates every weapon and consumable first, then reactivates just the current weapon, so
    /// switching never leaves two weapons active.
    /// </summary>
    private void RefreshInventoryActivity() {
        foreach (Weapon weapon in _equippables) {
            if (weapon) {
                weapon.gameObject.active = false;
            }
        }
        foreach (KeyValuePair<string, GameObject> consumablePair in _consumables) {
            consumablePair.Value.active = false;
        }
        if (_currentWeapon) {
            _currentWeapon.gameObject.transform.position = Vector3.zero;
            _currentWeapon.gameObject.active = true;
        }
    }

    public void SwitchWeapon() {
    }

    /// <summary>
    /// The slot comes from the WeaponShopItem entry that shop data holds under this name.
    /// </summary>
    public static PlayerData.Slots SlotOfWeapon(string weapon) {

        WeaponShopItem item = Singleton.ShopData.GetShopItem(weapon) as WeaponShopItem;

        return item.Slot;
    }
}
