/*
 * Asset that holds per-product settings: names and version, title colors, publisher, save profile
 * name, start-screen audio, logos, content definitions, and identifiers for each store and
 * service. The only logic is in the PublisherName and PublisherSplashScreen properties, which pick
 * a platform-specific publisher entry and fall back to the top-level fields. Field initializers
 * are only defaults for newly created assets; values saved in an existing asset replace them.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The menu item creates a new asset named "WanderlustProduct".
/// </summary>
[CreateAssetMenu(fileName = "WanderlustProduct", menuName = "Wanderlust/Product definition", order = 26)]
[System.Serializable]
public class WanderlustProductDefinition : ScriptableObject
{
	public string   gameName				= "Wanderlust";
	public string   shortName				= "Wanderlust";
	
	/// <summary>
	/// versionMinor has no initializer, so a new asset starts at version 1.0.
	/// </summary>
	public int      versionMajor			= 1;
	public int      versionMinor;
	
	[Header("Game specific info")]
	public string   gameSubtitle			= "";
	public Color    gameSubtitleBackgroundColor	= Color.gray;
	public Color    gameSubtitleTextColor		= Color.white;
	public Color    titleImageBackgroundColor	= Color.black;

	[Header("Publisher")]
	public string   publisherName			= "Sample Studio";
	public Sprite   publisherSplashScreen;
	public PlatformPublisher[] publisherForPlatform;

	[Header("Save profile")]
	public string   defaultSaveName			= "profile0";		

	[Header("Audio")]
	public string	startScreenAmbience		= "event:/ambience/menu/startscreen";
	public string	startScreenMusic		= "event:/music/menu/mainmenu";
	public string	companyLogo				= "event:/ui/dt_logo";
	/// <summary>
	/// Bank names, marked with FMOD's BankRef attribute.
	/// </summary>
	[BankRef]
	public List<string>	InitialBanks		= new List<string>()
											{
												"SoundBank_Menu",
												"SoundBank_Menu.assets"
											};

	[Header("Logos")]
	public Texture2D defaultIcon;
	public Texture2D mainGameLogo;

	[Header("Contents")]
	public WanderlustAssetsDefinition	assets;
	public WanderlustStoriesDefinition	stories;
	public WanderlustStorypacksDefinition	storyPacks;

	[Header("Ad button")]
	public AdButtonFunction	adButtonFunction;

	[Header("Achievements")]
	public bool 	enableAchievements = true;

	[Header("iOS")]
	public string	provisioningProfile			= "YOUR_PROVISIONING_PROFILE_UUID";
	public string	bundleIdentifier			= "com.samplestudio.Wanderlust";
	public string	appleProductId				= "YOUR_APPLE_PRODUCT_ID";

	[Header("tvOS")]
	public string	tvOSProvisioningProfile		= "Wanderlust tvOS Development";
	public string	tvOSBundleIdentifier		= "com.samplestudio.Wanderlust";
	public string	tvOSAppleProductId			= "YOUR_APPLE_PRODUCT_ID";
	public Texture2D[] appleTVIconLayers;
	public Texture2D appleTVTopShelf4640x1440;
	public Texture2D appleTVTopShelf3840x1440;

	[Header("macOS")]
	public string	developmentProvisioningProfile	= "Wanderlust_macOS_Development_Sample";

	[Header("Switch")]
	public Texture2D switchIcon;
	
	[Header("Android")]
	public bool		supportsGPGS				= true;
	public string	androidPackageName			= "com.samplestudio.Wanderlust";
	public string	keyAliasName				= "wanderlust";
	public string	keyAliasPass				= "YOUR_KEY_ALIAS_PASSWORD";
	public Texture2D androidAdaptiveIconForeground;
	public Texture2D androidAdaptiveIconBackground;
	public string androidClientID				= "";
	/// <summary>
	/// Multiline gives this field a multi-line text box in the inspector.
	/// </summary>
	[Multiline]
	public string	androidGPGSXml				= "";

	[Header("Steam")]
	public uint		steamAppId					= 0;
	public string 	steamDepotWin				= "YOUR_STEAM_DEPOT_WIN";
	public string 	steamDepotOSX				= "YOUR_STEAM_DEPOT_OSX";
	public string 	steamDepotLinux				= "YOUR_STEAM_DEPOT_LINUX";
	
	[Header("GOG")]
	public string	gogProjectSubfolder			= "wanderlust";                          //Directory name for the GOG game

	[Header("Mac App Store")]
	public string	macAppStoreProvisioningProfile	= "Wanderlust_macOS_Development_Sample";
	public string	macAppStoreBundleId				= "com.samplestudio.WanderlustOSX";
	public string	entitlements					= "WanderlustOSX";

	[Header("Firebase")]
	public Object	configPlist;
	public Object	configJson;

	[Header("Kochava")]
	public string	kochavaID_Win				= "";
	public string	kochavaID_OSX				= "";
	public string	kochavaID_iOS				= "";
	public string	kochavaID_Linux				= "";
	public string	kochavaID_WinStore			= "";
	public string	kochavaID_Android			= "";

	[Header("Facebook")]
	public string facebookAppId					= "YOUR_FACEBOOK_APP_ID";
	public string facebookClientToken			= "YOUR_FACEBOOK_CLIENT_TOKEN";
		
	/// <summary>
	/// Scans publisherForPlatform for the first entry whose platform equals the current platform
	/// and returns its name. Later entries for the same platform are ignored, and a null array or
	/// no match returns publisherName.
	/// </summary>
	public string PublisherName
	{
		get
		{ 
			if( publisherForPlatform!=null )
			{
				for(int i=0;i<publisherForPlatform.Length;i++)
				{
					if( publisherForPlatform[i].platform == WanderlustPlatform.currentPlatform )
					{
						return publisherForPlatform[i].publisherName;
					}
				}
			}
			return publisherName;
		}
	}

	/// <summary>
	/// Same lookup as PublisherName. It returns the first matching entry's sprite even when that
	/// sprite is null, and falls back to publisherSplashScreen only when nothing matches.
	/// </summary>
	public Sprite PublisherSplashScreen
	{
		get
		{ 
			if( publisherForPlatform!=null )
			{
				for(int i=0;i<publisherForPlatform.Length;i++)
				{
					if( publisherForPlatform[i].platform == WanderlustPlatform.currentPlatform )
					{
						return publisherForPlatform[i].publisherSplashScreen;
					}
				}
			}
			return publisherSplashScreen;
		}
	}

	/// <summary>
	/// Chooses what the ad button does: nothing, start a story, or open the store.
	/// </summary>
	public enum AdButtonFunction
	{
		None,
		StartsStory,
		OpensStore
	}
}
