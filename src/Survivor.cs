/*
 * A rescuable bot that carries a rescue area and cries for help while waiting. When the player
 * enters that area, it switches to following. Starting weapons come from the inventory setup, and
 * health can be carried over from the meta mission.
 */
using System;
using UnityEngine;

public class Survivor : Bot
{
	public string HordeSound;
	public string ResqueSound;

	protected override void Awake()
	{
		base.Awake();
		// Adds a RescueArea child from resources when the prefab has none, centered on the
		// survivor; OnEnterArea matches the name RescueArea.
		GameObject rescueArea = Util.QuickFindChild(this, "RescueArea");
		if (!rescueArea)
		{
			rescueArea = Instantiate(Resources.Load("RescueArea")) as GameObject;
			Util.RemoveClonePostfix(rescueArea);
			rescueArea.transform.parent = transform;
			rescueArea.transform.localPosition = Vector3.zero;
			rescueArea.transform.localRotation = Quaternion.identity;
		}
		if (Singleton.MetaMission.survivorHealth >= 0)
		{
			health = Singleton.MetaMission.survivorHealth;
		}
	}

	protected override void Start()
	{
		base.Start();

		// Start weapon entries with empty names are skipped.
		foreach (HumanInventory.StartWeapon start in Inventory.startWeapons)
		{
			if (start.Name.Length == 0)
			{
				continue;
			}

			Inventory.AddEquippable(start.Name, start.Slot);
		}

		Inventory.SetAnyCurrentWeapon();
	}

	protected override void Update()
	{
		// Cries only while waiting and not carried by a PeriodicMovement parent, when the sound
		// isn't already playing and a timed chance passes.
		if (mode != Mode.FollowCharacter)
		{
			GameObject parentObject = Util.GetParent(gameObject);
			if (!parentObject || !parentObject.GetComponent<PeriodicMovement>())
			{
				if (ResqueSound.Length > 0 && !SoundManager.IsPlaying(ResqueSound) &&
				    Util.ChancePerTime(50, this, "BOT_CRY", 15.0f))
				{
					SoundManager.PlayExclusive(ResqueSound, transform.position);
				}
			}
		}

		base.Update();
	}

	void OnEnterArea(AreaVisitInfo info)
	{
		// Stops waiting: follows the player, disables and destroys the area, and outside tutorials
		// says a random thank-you.
		if (info.visitor is Player && info.area.name == "RescueArea")
		{
			mode = Mode.FollowCharacter;
			info.area.active = false;
			Destroy(info.area);

			if (Singleton.Tutorial == null)
			{
				Report(Util.RandomFrom(new string[]
				{
					Zenmetor.Localization.Strings.GetString("Thanks for saving me!"),
					Zenmetor.Localization.Strings.GetString("Finally someone saved me!"),
					Zenmetor.Localization.Strings.GetString("Oh, another survivor!"),
					Zenmetor.Localization.Strings.GetString("You are not zombie, are you?")
				}));
			}
		}
	}

	public override bool CanBeHurt()
	{
		return !Singleton.Settings.InvulnerableSurvivor && base.CanBeHurt();
	}

	/// <summary>
	/// The horde warning is gated by chance and plays after a random 2–3 s delay through Invoke by
	/// method name, so renaming PlayHordeSound breaks it.
	/// </summary>
	public void OnWaveStarted()
	{
		if (HordeSound.Length > 0 && Util.ChancePerTime(50, this, "BOT_BEWARE", 40))
		{
			Invoke("PlayHordeSound", UnityEngine.Random.Range(2f, 3f));
		}
	}

	void PlayHordeSound()
	{
		SoundManager.PlayExclusive(HordeSound, transform.position);
	}
}
