using UnityEngine;

/// <summary>
/// Base of the things a human carries in its inventory (weapons, consumables).
/// </summary>
public class Item : MonoBehaviour
{
	private HumanAnimation _ownerAnimationCache;

	// The animation of the human whose inventory holds this item (items sit under the owner's "Inventory" child).
	protected HumanAnimation OwnerAnimation
	{
		get
		{
			if (_ownerAnimationCache == null)
			{
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					_ownerAnimationCache = t.GetComponent<HumanAnimation>();
					if (_ownerAnimationCache != null)
					{
						break;
					}
				}
			}
			return _ownerAnimationCache;
		}
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	// The item's icon for the HUD lists; an item without one gives null.
	public virtual GameObject CreateHudIcon()
	{
		return null;
	}
}
