/*
 * Timed damage-boost component. Start notifies the camera, projectile manager and Weapon of
 * conf.duration, and Invoke removes the component after that many seconds.
 */
using UnityEngine;
using Zenmetor.Localization;

public class DamageBooster: Powerup {

	[System.NonSerialized]
	public DamageBoost conf;
	
	/// <summary>
	/// Must be called before Start, which reads conf.
	/// </summary>
	public void Setup(DamageBoost conf_)
	{
		conf = conf_;
	}
	
	void Start () {
		Scene.Camera.OnDamageBoost(conf.duration);	
		Scene.ProjectileManager.OnDamageBoost(conf.duration);	
		Weapon.OnDamageBoost(conf.duration);	
		
		if (GetComponent<Player>())
		{
			Singleton.UI.Hud.ShowInfo(Strings.GetString("Rampage!"));
			SoundManager.Play("PowerUps/damage_boost");
		}
		
		Invoke("Remove", conf.duration);
	}
	
	void Remove() {
		if (GetComponent<Player>())
		{
			Singleton.UI.Hud.ShowInfo(Strings.GetString("You feel normal again..."));
		}
		Destroy (this);
	}
}
