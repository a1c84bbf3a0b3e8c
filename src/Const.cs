/*
 * Shared constants and static settings for the game: content paths, service keys, leaderboard ids,
 * file names, frame-rate tiers, ragdoll limits and supported locales. The layer numbers and layer
 * masks are static fields that stay 0 until a Const component's Awake fills them in from the
 * project's named layers. Code that reads them earlier gets those zero values.
 */
using System.Collections.Generic;

using UnityEngine;

public class Const : MonoBehaviour 
{
    public const float MinVoiceDistance = 5f;
    public const float MaxVoiceDistance = 25f;

    /// <summary>
    /// Asset paths of the weapon and consumable prefab folders.
    /// </summary>
    public const string PathWeapons     = "Assets/Prefabs/Items/Weapons";
    public const string PathConsumables = "Assets/Prefabs/Items/Consumables";

    /// <summary>
    /// Keys and ids passed to external ad, analytics, push and social services.
    /// </summary>
    public const string CKZ2_PLAYHAVEN_TOKEN          = "YOUR_PLAYHAVEN_TOKEN";
    public const string CKZ2_PLAYHAVEN_SECRET         = "YOUR_PLAYHAVEN_SECRET";
    
    public const string CKZ2_TAPJOY_APP_ID            = "YOUR_TAPJOY_APP_ID";
    public const string CKZ2_TAPJOY_APP_SECRET_KEY    = "YOUR_TAPJOY_APP_SECRET_KEY";

	public const string CKZ2_FLURRY_API_KEY           = "YOUR_FLURRY_API_KEY";
    public const string CKZ2_ASSET_BUNDLES_URL	      = "http://content.example/ckzombies2-live";
	public const string CKZ2_KONTAGENT_KEY            = "YOUR_KONTAGENT_KEY";
	public const string CKZ2_PUSHNOTIFICATIONS_KEY    = "YOUR_PUSHNOTIFICATIONS_KEY";
	public const string CKZ2_PUSHNOTIFICATIONS_SECRET = "YOUR_PUSHNOTIFICATIONS_SECRET";
	public const string CKZ2_PUSHNOTIFICATIONS_MASTER = "";
	
	public const string CKZ2_RATE_ME_URL              = "market://details?id=com.zenmetor.android.ckzombies2";
    public const string CKZ1_URL                      = "market://details?id=com.zenmetor.android.zombsniper";

    public const string CKZ2_BURSTLY_IPHONE_PUB         = "YOUR_BURSTLY_PUBLISHER_ID"; 
    public const string CKZ2_BURSTLY_IPHONE_BANNER_ZONE = "YOUR_BURSTLY_BANNER_ZONE";

    public const string CKZ2_FACEBOOK_APP_SECRET        = "YOUR_FACEBOOK_APP_SECRET";
    public const string CKZ2_FACEBOOK_APP_LINK          = "http://www.publisher.example/game/contract-killer-zombies-2"; 
    public const string CKZ2_FACEBOOK_APP_ICON_LINK     = "https://cdn.example/facebook/CKZ2_1.1_512icon.png"; 
    public const string CKZ2_FACEBOOK_CHAT_LINK     = "http://www.facebook.com/ContractKillerZombies?fref=ts"; 

    public const string CKZ2_ADMARVEL_SITEID_IPHONE     = "YOUR_ADMARVEL_SITEID_IPHONE"; 
    public const string CKZ2_ADMARVEL_SITEID_IPAD       = "YOUR_ADMARVEL_SITEID_IPAD"; 
    public const string CKZ2_ADMARVEL_PARTNERID         = "YOUR_ADMARVEL_PARTNERID"; 

    public const string CKZ2_MAT_ADVERTISER_ID          = "YOUR_MAT_ADVERTISER_ID"; 
    public const string CKZ2_MAT_APP_KEY                = "YOUR_MAT_APP_KEY"; 

    /// <summary>
    /// Leaderboard ids used with the platform's score service.
    /// </summary>
    public const string CKZ2_LEADERBOARD_ZOMBIES_KILLED     = "CKZOMBIES2_BOARD_ZOMBIES_KILLED";
    public const string CKZ2_LEADERBOARD_SURVIVAL_MODE      = "CKZOMBIES2_BOARD_SURVIVAL_SCORE"; 
    public const string CKZ2_LEADERBOARD_ARENA_MODE  	    = "CKZOMBIES2_BOARD_ARENA_SCORE"; 

    public const string ANDROID_MARKET_KEY = "YOUR_ANDROID_MARKET_PUBLIC_KEY";
    public const string CKZ2_PRIVACY_TERMS_URL = "http://www.publisher.example/privacy";

    /// <summary>
    /// Layer numbers, filled by Awake from the layer names.
    /// </summary>
    public static int LayerDefault;
    public static int LayerAntiHitable;
    public static int LayerTransparentFX;
    public static int LayerHitable;
    public static int LayerSubHitable;
    public static int LayerRagdoll;
    public static int LayerDecal;
    public static int LayerGui;
    public static int LayerGui3d;
    public static int LayerDynamicObstacle;
    public static int LayerEyeCandy;

    /// <summary>
    /// Bit masks built from the layer numbers; each set bit is 1 &lt;&lt; layer.
    /// </summary>
    public static int LayerMaskObstacles;
    public static int LayerMaskAllHitable;
    public static int LayerMaskHitByProjectile;

	/// <summary>
	/// Frame-rate tiers, from the target rate down to the minimum. They are static rather than
	/// const, so other code can change them at runtime.
	/// </summary>
	public static int TargetFPS                   = 30; //Medium fx.
	public static int FullEffectsFPS              = 25;
	public static int LiteEffectsFPS              = 20;
	public static int MinEffectsFPS               = 15;  
	  
    /// <summary>
    /// Caps on ragdolls: how many may spawn in one frame and how many may exist on screen at once.
    /// </summary>
    public static int MaxRagdollsSpawnedPerFrame = 2;  
    public static int MaxRagdollsOnScene         = 5;  

    /// <summary>
    /// File names for the save game, game data and settings.
    /// </summary>
    public static string SaveFileName             = "ckz2.savegame"; 
    public static string DataFileName             = "ckz2.gamedata";
    public static string SettingsFileName         = "ckz2.settings";

    /// <summary>
    /// Locale codes the game accepts; the two Chinese entries use script-tagged codes rather than
    /// two-letter codes.
    /// </summary>
    public static List< string > supportedLocales = new List< string >() { "en", "fr", "de", "it", "pt", "ru", "es", "ja", "ko", "zh-Hans", "zh-Hant" };

    /// <summary>
    /// Must run before any code reads the layer fields, because those fields are only set here.
    /// </summary>
    private void Awake()
    {
        LayerDefault                = LayerMask.NameToLayer( "Default" );
        LayerAntiHitable            = LayerMask.NameToLayer( "AntiHitable" );
        LayerTransparentFX          = LayerMask.NameToLayer( "TransparentFX" );
        LayerHitable                = LayerMask.NameToLayer( "Hitable" );
        LayerSubHitable             = LayerMask.NameToLayer( "SubHitable" );
        LayerRagdoll                = LayerMask.NameToLayer( "Ragdoll" );
        LayerDecal                  = LayerMask.NameToLayer( "Decal" );
        LayerGui                    = LayerMask.NameToLayer( "Gui" );
        LayerGui3d                  = LayerMask.NameToLayer( "Gui3d" );
        LayerDynamicObstacle        = LayerMask.NameToLayer( "DynamicObstacle" );
        LayerEyeCandy               = LayerMask.NameToLayer( "EyeCandy" );

        // Example: if Default, DynamicObstacle and AntiHitable were layers 0, 8 and 9, the mask
        // would be 1 | 256 | 512 = 769.
        LayerMaskObstacles          = ( 1 << LayerDefault            ) | 
                                      ( 1 << LayerDynamicObstacle    ) |
                                      ( 1 << LayerAntiHitable        );

        LayerMaskAllHitable         = ( 1 << LayerHitable            ) |
                                      ( 1 << LayerSubHitable         );

        // Union of the obstacle mask, the hitable mask and the ragdoll layer bit.
        LayerMaskHitByProjectile    = LayerMaskObstacles       | 
                                      LayerMaskAllHitable      |
                                      ( 1 << LayerRagdoll )      ;
    }
}
