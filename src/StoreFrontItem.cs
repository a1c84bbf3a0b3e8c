/*
 * Base for store item views: Init is abstract, and LateInit runs once Start and OnEnable have both
 * occurred.
 */
using UnityEngine;
using Zenmetor.AssetBundles;

public abstract class StoreFrontItem : MonoBehaviour {
	private bool _started = false;
	private bool _enabled = false;

	public abstract void Init( ShopConfigItem item );

	protected virtual void LateInit() {

	}
	
	/// <summary>
	/// Unity calls OnEnable before Start, so the first LateInit comes from Start. Later, every
	/// re-enable runs LateInit again because both flags stay true.
	/// </summary>
	protected virtual void Start() {
		_started = true;
		if(_started && _enabled) {
			LateInit();
		}
	}
	
	protected virtual void OnEnable() {
		_enabled = true;
		if(_started && _enabled) {
			LateInit();
		}
	}

    public virtual void OnBeforeRecalculatingBounds()
    {
    }

    public virtual void OnAfterRecalculatingBounds()
    {
    }
}
