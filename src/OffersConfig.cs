/*
 * XML config for two timed promotions whose progress is kept in Singleton.PlayerData. Load
 * deserializes the whole config from a stream. Each UpdateState compares the config version with
 * the last version the player started. When the config version is newer and the player has enough
 * XP, it restarts the promotion at the current time, and its time limit is then measured from that
 * saved start.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[XmlType("Offers")]
public class OffersConfig
{
	public class LimitedTimeOffer
	{
		[XmlAttribute("version")]
		public int version;

		[XmlAttribute("minXP")]
		public int minXP;

		[XmlAttribute("hours")]
		public int hours;

		[XmlAttribute("mainBundle")]
		public string mainBundle;

		[XmlAttribute("mainBundlePrice")]
		public int mainBundlePrice;

		[XmlAttribute("alternativeBundle")]
		public string alternativeBundle;

		[XmlAttribute("alternativeBundlePrice")]
		public int alternativeBundlePrice;

		private LimitedTimeOffer()
		{
		}

		public bool IsRunning()
		{
			// Running only for the version the player started, before the reward is taken and
			// while time remains.
			if (Singleton.PlayerData.LastStartedLimitedTimeOfferVersion == version && !Singleton.PlayerData.IsLimitedTimeOfferReceived)
			{
				return GetTimeLeft().Ticks > 0;
			}
			return false;
		}

		public TimeSpan GetTimeLeft()
		{
			// Start time plus hours minus now: 24 hours from a start 30 hours ago gives -6 hours,
			// so IsRunning is false.
			return Singleton.PlayerData.LimitedTimeOfferStartTime + new TimeSpan(hours, 0, 0) - DateTime.Now;
		}

		public void UpdateState()
		{
			if (version > Singleton.PlayerData.LastStartedLimitedTimeOfferVersion && Singleton.PlayerData.XP >= minXP)
			{
				Singleton.PlayerData.IsLimitedTimeOfferReceived = false;
				Singleton.PlayerData.LimitedTimeOfferStartTime = DateTime.Now;
				Singleton.PlayerData.LastStartedLimitedTimeOfferVersion = version;
				Singleton.PlayerData.IsLimitedTimeOfferPopupShown = false;
			}
		}

		/// <summary>
		/// The reward popup is shown even when no bundle was found, and then receives null.
		/// </summary>
		public void GiveRewardAndFinish()
		{
			if (IsRunning())
			{
				int price = 0;
				BundleShopItem rewardBundle = GetRewardBundle(out price);
				if (rewardBundle != null)
				{
					rewardBundle.OnPurchase();
				}
				Singleton.PlayerData.IsLimitedTimeOfferReceived = true;
				Singleton.UI.PopupManager.ShowLimitedTimeOfferRewardPopup(rewardBundle);
			}
		}

		/// <summary>
		/// Prefers the main bundle while the player owns none of its items, otherwise the
		/// alternative. price is set on every path and is 0 when neither is a bundle.
		/// </summary>
		public BundleShopItem GetRewardBundle(out int price)
		{
			ShopConfigItem shopItem = Singleton.ShopData.GetShopItem(mainBundle);
			ShopConfigItem shopItem2 = Singleton.ShopData.GetShopItem(alternativeBundle);
			if (shopItem != null && shopItem is BundleShopItem && (shopItem as BundleShopItem).GetItemsWeAlreadyHave().Count == 0)
			{
				price = mainBundlePrice;
				return shopItem as BundleShopItem;
			}
			if (shopItem2 != null && shopItem2 is BundleShopItem)
			{
				price = alternativeBundlePrice;
				return shopItem2 as BundleShopItem;
			}
			price = 0;
			return null;
		}
	}

	public class SpecialHunt
	{
		public enum UpdateStateResult
		{
			HuntContinued,
			HuntStarted,
			HuntStopped
		}

		[XmlAttribute("version")]
		public int version;

		[XmlAttribute("minXP")]
		public int minXP;

		[XmlAttribute("missionIndex")]
		public int missionIndex;

		[XmlAttribute("availabilityInHours")]
		public int availabilityInHours;

		[XmlAttribute("pushNotification")]
		public int pushNotification;

		[XmlAttribute("saleWeapon")]
		public string saleWeapon;

		[XmlAttribute("discountPercents")]
		public int discountPercents;

		private SpecialHunt()
		{
		}

		public UpdateStateResult UpdateState()
		{
			// A new version starts only if the player lacks the sale weapon.
			if (version > Singleton.PlayerData.LastStartedSpecialHuntVersion && Singleton.PlayerData.XP >= minXP && !Singleton.PlayerData.HasWeapon(saleWeapon))
			{
				Singleton.PlayerData.IsSpecialHuntReceived = false;
				Singleton.PlayerData.IsSpecialHuntPlayed = false;
				Singleton.PlayerData.SpecialHuntStartTime = DateTime.Now;
				Singleton.PlayerData.LastStartedSpecialHuntVersion = version;
				return UpdateStateResult.HuntStarted;
			}
			// Stops once availabilityInHours have passed or the weapon is obtained;
			// availabilityInHours=48 ends the hunt 49 hours after its start. After that,
			// IsSpecialHuntReceived makes later calls return HuntContinued until a newer version
			// starts.
			if (!Singleton.PlayerData.IsSpecialHuntReceived && (Singleton.PlayerData.SpecialHuntStartTime.AddHours(availabilityInHours) < DateTime.Now || Singleton.PlayerData.HasWeapon(saleWeapon)))
			{
				Singleton.PlayerData.IsSpecialHuntReceived = true;
				Singleton.PlayerData.IsSpecialHuntPlayed = true;
				return UpdateStateResult.HuntStopped;
			}
			return UpdateStateResult.HuntContinued;
		}
	}

	public LimitedTimeOffer limitedTimeOffer;

	public SpecialHunt specialHunt;

	/// <summary>
	/// Reads from the stream's current position, with a new XmlSerializer built on each call.
	/// </summary>
	public static OffersConfig Load(MemoryStream stream)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(OffersConfig));
		return (OffersConfig)xmlSerializer.Deserialize(stream);
	}
}
