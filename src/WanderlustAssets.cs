/*
 * Manages asset bundles with one slot per ResourceGroup, each slot recording a bundle, its load
 * status and the bundle name chosen for it. ChangeBundle and LoadBundleForAsset choose which named
 * bundle a group holds. LoadBundle resolves that name to an on-demand resource or a
 * streaming-assets file and retries through a panel until it loads. LoadAsset reads from whatever
 * bundle a group currently holds, and Serialize saves the slots and reloads the named bundles.
 * Init must run before any static helper, since they all index the slot array.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

/// <summary>
/// Inspector entry for one bundle: its name, whether an SD variant is built, and which
/// ResourceGroup slot it loads into.
/// </summary>
[Serializable]
public class BundleDefinition
{
    public string bundleName;
    public bool generateSDVersion;
    public ResourceGroup resourceGroup;
    public bool iOS_embedInProduct;
}

[CreateAssetMenu(fileName = "WanderlustAssets", menuName = "Wanderlust/Assets definition", order = 21)]
[Serializable]
public class WanderlustAssetsDefinition : ScriptableObject
{
  public BundleDefinition[] bundleDefinitions;
  public string titlesBundle = "titles";
  [BankRef]
  public List<string> FMODBanks;
}

/// <summary>
/// Per-group slot whose fields are rewritten in place by loading, unloading and switching.
/// </summary>
public class AssetBundleWrapper
{
  public AssetBundle bundle;
  public AssetBundleStatus status;
  /// <summary>
  /// An empty name means no bundle is chosen: LoadBundle returns without loading, and Serialize
  /// skips the slot when loading.
  /// </summary>
  public string bundleName = "";
  public bool isLoaded { get { return status == AssetBundleStatus.loaded; } }
}


public class WanderlustAssets : MonoSingleton<WanderlustAssets>
{
  public enum AssetType
  {
    Image,
    Maptile,
    Other,
  }

  public WanderlustAssetsDefinition def;
  private AssetBundleWrapper[] loadedBundles;

  /// <summary>
  /// These helpers index the slot array by the enum's integer value, which matches Init's sizing
  /// only while ResourceGroup values run from 0 without gaps.
  /// </summary>
  public static string GetBundleName(ResourceGroup group)
    { return Instance.loadedBundles[(int)group].bundleName; }
  
  public static AssetBundle GetBundle(ResourceGroup group)
    { return Instance.loadedBundles[(int)group].bundle; }
  
  public static bool IsBundleLoaded(ResourceGroup group)
    { return Instance.loadedBundles[(int)group].isLoaded; }


  public override void Init()
  {
    base.Init();
    // One slot per ResourceGroup name, so four names give indexes 0 to 3.
    int bundles = Enum.GetNames(typeof(ResourceGroup)).Length;
    loadedBundles = new AssetBundleWrapper[bundles];
    for(int i=0;i<bundles;++i)
    {
      loadedBundles[i] = new AssetBundleWrapper();
    }
  }

  /// <summary>
  /// UnloadBundle clears the name, so both names are saved first and written back. The slots end up
  /// unloaded but still name the same bundles for Reload_ to load.
  /// </summary>
  public static void Reload()
  {
      var bundleTitles = Instance.loadedBundles[(int)ResourceGroup.ArtTitles].bundleName;
      var bundleBackgrounds = Instance.loadedBundles[(int)ResourceGroup.ArtBackgrounds].bundleName;
      UnloadBundle(ResourceGroup.ArtBackgrounds);
      UnloadBundle(ResourceGroup.ArtTitles);
      Instance.loadedBundles[(int)ResourceGroup.ArtTitles].bundleName = bundleTitles;
      Instance.loadedBundles[(int)ResourceGroup.ArtBackgrounds].bundleName = bundleBackgrounds;
      Instance.StartCoroutine(Instance.Reload_());
  }

  /// <summary>
  /// Titles load first, then backgrounds, each waiting for the previous; the progress display is
  /// hidden afterwards.
  /// </summary>
  IEnumerator Reload_()
  {
    yield return Instance.LoadBundle(ResourceGroup.ArtTitles);
    yield return Instance.LoadBundle(ResourceGroup.ArtBackgrounds);
    Main.Instance.HideProgress(0f);
  }

  string GetBundleName(int i)
  {
    return GetBundleName(def.bundleDefinitions[i].bundleName, def.bundleDefinitions[i].generateSDVersion, WanderlustPlatform.vertical);
  }

  /// <summary>
  /// Slashes become underscores. With on-demand resources the bare name is returned; otherwise a
  /// quality suffix is added. For example, 'maps/europe' with an SD variant and isSDVersion true
  /// gives 'maps_europe.sd', and any name without an SD variant gets '.hd'.
  /// </summary>
  static string GetBundleName(string name, bool hasSDVersion, bool isSDVersion, bool forceStreamingAssets = false)
  {
    name = name.Replace('/', '_');
    if (WanderlustPlatform.useOnDemandResources && !forceStreamingAssets)
      return name;

    return name + (hasSDVersion && isSDVersion ? ".sd" : ".hd");
  }

  string GetBundlePath(int i)
  {
    var name = GetBundleName(i);
    return GetBundlePath(name);
  }

  static string GetBundlePath(string name, bool forceStreamingAssets = false)
  {
    name = name.Replace('/', '_');
    if (WanderlustPlatform.useOnDemandResources && !forceStreamingAssets)
      return "res://" + name;
    return System.IO.Path.Combine(Application.streamingAssetsPath, "Bundles/" + name.Replace('/', '_'));
  }

  /// <summary>
  /// Matches when the path contains a bundle name followed by a slash anywhere. Returns the first
  /// such definition in array order, or null.
  /// </summary>
  public static BundleDefinition GetBundleDefinitionForPath(string name)
  {
    for(int i=0;i<Instance.def.bundleDefinitions.Length;++i)
    {
      var bundleName = Instance.def.bundleDefinitions[i].bundleName;
      if(name.Contains(bundleName+"/"))
      {
        return Instance.def.bundleDefinitions[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Only the first definition whose name appears in the path counts. If the passed group already
  /// names it, nothing happens; otherwise the switch goes to the definition's own group, not the
  /// one passed in. A path matching no definition loads nothing.
  /// </summary>
  public static IEnumerator LoadBundleForAsset(ResourceGroup group, string name)
  {
    for(int i=0;i<Instance.def.bundleDefinitions.Length;++i)
    {
      var bundleName = Instance.def.bundleDefinitions[i].bundleName;
      if(name.Contains(bundleName+"/"))
      {
        if(Instance.loadedBundles[(int)group].bundleName == bundleName)
        {
          yield break;
        }
        else
        {
          Debug.LogErrorFormat("Asset {0} requires {1}. Loading.", name, bundleName );
          yield return ChangeBundle(Instance.def.bundleDefinitions[i].resourceGroup, bundleName);
          yield break;
        }
      }
    }
  }
  
  /// <summary>
  /// Null or empty names, and the name already in the slot, are ignored. Otherwise the old bundle
  /// is unloaded, the slot renamed and the new bundle loaded. For Maptiles, the globe's tiles are
  /// reset once loading finishes.
  /// </summary>
  public static IEnumerator ChangeBundle(ResourceGroup group, string name)
  {
    if(string.IsNullOrEmpty(name))
      yield break;

    AssetBundleWrapper w = Instance.loadedBundles[(int)group];
    if(w.bundleName == name)
      yield break;
    Debug.LogFormat("Switching {0} bundle to {1}", group.ToString(), name);
    UnloadBundle(group);
    // Set here because UnloadBundle leaves a slot that is still loading untouched.
    w.status = AssetBundleStatus.unloaded;
    w.bundleName = name;
    yield return Instance.LoadBundle(group);
    if(group == ResourceGroup.Maptiles)
      WPM.WorldMapGlobe.instance.ResetTiles();
  }

  /// <summary>
  /// The reason's integer value is shown to the player as the code: 0 for a failed on-demand
  /// request, 1 for a failed load.
  /// </summary>
  enum RetryReason
  {
    ODRRequestFailed,
    LoadFailed
  }

  /// <summary>
  /// Fills and shows the retry panel, then waits frame by frame until the retry button is pressed.
  /// A listener is added on each call and all listeners are removed after the press, so the next
  /// panel starts with none.
  /// </summary>
  IEnumerator ShowRetryPanel(RetryReason reason, string error)
  {
    var product = InitializerData.Instance.product;
    var details = string.Format("\n\n<i>[ver. {0}]</i> Code: {1} {2}",
      "1.1 (R3/20.03.27/14:10)",
      (int)reason,
      (string.IsNullOrEmpty(error) ? "" : "\n\n<i>" + error + "</i>"));
    var headline = "<b><i>" + product.gameName + "</i> needs to download content" + (WanderlustPlatform.useOnDemandResources ? " from the internet" : "") + ", but there was a problem.</b>";
    var tmp = Main.Instance.retryPanel.GetComponentInChildren<TextMeshProUGUI>();
    if (tmp)
      tmp.text = headline + details;

    Main.Instance.retryPanel.alpha = 1;
    bool buttonClicked = false;

    // With keyboard control the retry button is selected, so it can be pressed without a pointer.
    if (WanderlustPlatform.keyboardControl)
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Main.Instance.retryButton.gameObject);

    Main.Instance.retryButton.onClick.AddListener(() => { buttonClicked = true; });

    var wof = new WaitForEndOfFrame();
    while (buttonClicked == false)
    {
      yield return wof;
    }
    Main.Instance.retryButton.onClick.RemoveAllListeners();
    Main.Instance.retryPanel.alpha = 0;
  }
  
  IEnumerator LoadBundle(ResourceGroup group)
  {
    AssetBundleWrapper w = loadedBundles[(int)group];
    // A slot that is already loading is waited on, and a loaded slot returns at once, so a second
    // caller never starts a second load.
    if(w.status != AssetBundleStatus.unloaded)
    {
      while(w.status == AssetBundleStatus.loading)
        yield return null;

      Debug.LogFormat("[bundle] {0} bundle loaded already", w.bundleName);
      yield break;
    }

    if(string.IsNullOrEmpty(w.bundleName))
      yield break;

    w.status =  AssetBundleStatus.loading;
    int attempt = 0;
    bool tryToLoadFromStreamingAssets = false;
    var bundleDefinition = Array.Find(def.bundleDefinitions, d => d.bundleName == w.bundleName);
    // A bundle name missing from the definitions is treated as having an SD variant.
    bool hasSDVersion = bundleDefinition == null || bundleDefinition.generateSDVersion;

    ++attempt;
    Debug.Log("Repeating "+attempt);

    string bundlePath;
    float t0;
    AssetBundleCreateRequest lreq;

    // Each pass builds a path, starts an async load and waits for it. A failed load shows the
    // retry panel and the loop tries again, so the coroutine only leaves this loop with a loaded
    // bundle.
    while (true)
    {
      ++attempt;

      // The streaming-assets branch forces a suffixed file path even on on-demand platforms; the
      // other branch follows the platform setting.
      bundlePath = tryToLoadFromStreamingAssets ? GetBundlePath(GetBundleName(w.bundleName, hasSDVersion, WanderlustPlatform.vertical, true), true) :
        GetBundlePath(GetBundleName(w.bundleName, hasSDVersion, WanderlustPlatform.vertical, false), false); //forceStreamingAssets = false, will try ODR too.
      Debug.Log("[bundle] Load bundle " + bundlePath);
      string error = null;

      t0 = Time.time;
      lreq = null;

      try
      {
         // If this throws, lreq stays null and the message is kept, so the wait loop reports that
         // exception rather than its generic text.
         lreq = AssetBundle.LoadFromFileAsync(bundlePath);
      }
      catch(Exception e)
      {
        w.bundle = null;
        w.status = AssetBundleStatus.unloaded;
        error = string.Format("Exception while loading {0}: {1}", bundlePath, e.ToString());
        if (!tryToLoadFromStreamingAssets)
          Debug.LogErrorFormat("[bundle] " + error);
        else
          Debug.LogFormat("[bundle] " + error);
      }

      bool repeat = false;
      while(true)
      {
        // Progress is shown while the request runs, then one more frame passes before the result
        // is checked.
        if(lreq != null && lreq.isDone == false)
          yield return StartCoroutine(Main.Instance.ShowProgress(lreq, true));

        yield return null;

        if(lreq != null && lreq.assetBundle != null)
          break;

        if (string.IsNullOrEmpty(error))
          error = string.Format("While loading {0};{1};{2}", bundlePath, lreq.isDone ? "d" : "n", lreq.progress);
        if (w.bundle != null)
          w.bundle.Unload(true);
        w.bundle = null;
        w.status = AssetBundleStatus.unloaded;
        if (tryToLoadFromStreamingAssets == false)
        {
          Debug.LogErrorFormat("[bundle] {0} {1} not loaded: AssetBundle.LoadFromFileAsync failed",
            group.ToString(), bundlePath);
          yield return ShowRetryPanel(RetryReason.LoadFailed, error);
        }

        // A finished or never-started request cannot recover, so after the player confirms, the
        // outer loop starts a fresh attempt. An unfinished request keeps the inner loop waiting on
        // it.
        if (lreq == null || lreq.isDone)
        {
          repeat = true;
          break;
        }
      }

      if (!repeat)
        break;
    }

    // Reached only after a successful load. The reported time counts from the start of the last
    // attempt.
    w.bundle = lreq.assetBundle;
    w.status = AssetBundleStatus.loaded;
    Debug.LogFormat("[bundle] {0} {1} loaded with status {2} in {3}", group.ToString(), bundlePath, w.status, (Time.time - t0) + " sec.");
  }
  
  /// <summary>
  /// A loading slot is left as it is and an error is logged. A loaded slot is released together
  /// with its loaded objects, and its name is cleared. An unloaded slot is unchanged and keeps its
  /// name.
  /// </summary>
  public static void UnloadBundle(ResourceGroup group)
  {
    AssetBundleWrapper w = Instance.loadedBundles[(int)group];
    if(w.status == AssetBundleStatus.loading)
    {
      Debug.LogErrorFormat("[bundle] Trying to unload bundle {0} while it's loading.", w.bundleName);
      return;
    }
    if(w.status == AssetBundleStatus.loaded)
    {
      Debug.Log("[bundle] Unloading bundle " + w.bundleName);
      if (w.bundle != null)
        w.bundle.Unload(true);
      w.status = AssetBundleStatus.unloaded;
      w.bundle = null;
      w.bundleName = "";
    }
  }

  static ImageWrapper lastLoadedImage;

  /// <summary>
  /// Returns the last ImageWrapper loaded via LoadAsset call.
  /// </summary>
  /// <returns>Last loaded ImageWrapper or null</returns>
  public static ImageWrapper GetLastLoadedImage()
  {
    return lastLoadedImage;
  }
  
  /// <summary>
  /// Exceptions are logged and turned into null. A non-null ImageWrapper result is remembered for
  /// GetLastLoadedImage; a null or other-type load leaves the previous one in place.
  /// </summary>
  public static T LoadAsset<T>(ResourceGroup group, string name, bool assetNameContainsBundleName = true) where T : UnityEngine.Object
  {
    try
		{
	    var loadedAsset = Instance.LoadAssetInternal<T>(group, name, assetNameContainsBundleName);
      if(loadedAsset != null)
      {
        if(typeof(T) == typeof(ImageWrapper))
        {
          lastLoadedImage = loadedAsset as ImageWrapper;
        }
        return loadedAsset;
      }
    }
    catch(Exception e)
    {
      Debug.LogException(e);
    }
    return null;
  }

  T LoadAssetInternal<T>(ResourceGroup group, string name, bool assetNameContainsBundleName) where T : UnityEngine.Object
  {
    // Only the requested name is lower-cased; the slot's bundle name is used as stored.
    name = name.ToLower();
    AssetBundleWrapper w = loadedBundles[(int)group];
    if(w.bundle == null)
      return null;


    string fileName;
    // The prefix is cut by length alone, so 'maps/tile_1' in bundle 'maps' becomes 'tile_1'. The
    // name must begin with the slot's bundle name plus one separator.
    if (assetNameContainsBundleName)
      fileName = name.Substring(w.bundleName.Length+1);
    else
      fileName = name;

    if(group != ResourceGroup.Maptiles)
      Debug.Log("Loading " + fileName + " from bundle " + w.bundleName);

    try
    {
      var ret = w.bundle.LoadAsset<T>(fileName);
        
      // Misses in Maptiles are silent. Misses in other groups log the bundle contents, check for
      // the full asset path and start a diagnostic coroutine; null is still returned.
      if (ret == null && group != ResourceGroup.Maptiles)
      {
        Debug.LogError(string.Format("Cannot load {0} from bundle {1}. Bundle contents: {2}", fileName,
          w.bundleName, string.Join(", ", w.bundle.GetAllAssetNames())));
        var filePath = "assets/bundles/" + w.bundleName + "/" + fileName;
        Debug.LogError("Bundle contains the file: " + w.bundle.GetAllAssetNames().Contains(filePath));
        StartCoroutine(LoadAssetInternalTest(w.bundle, fileName));

      }
      return ret;
    }
    catch(Exception)
    {
      Debug.Log("Failed to load " + name);
    }
    return null;
  }

  /// <summary>
  /// Tries the same name as sub-assets and as an async load, and logs whether either one found
  /// anything.
  /// </summary>
  IEnumerator LoadAssetInternalTest(AssetBundle bundle, string fileName)
  {
      var assets = bundle.LoadAssetWithSubAssets<ImageWrapper>(fileName);

      Debug.Log("Loaded " + assets.Length + " assets");

      var req = bundle.LoadAssetAsync<ImageWrapper>(fileName);

      while (!req.isDone)
      {
        yield return null;
      }

      Debug.Log("Asset " + fileName + " loaded async: " + (req.asset != null));
  }

  /// <summary>
  /// Writes or reads the slot array. When loading, each slot with a non-empty name is passed to
  /// LoadBundle in index order, each waiting for the previous.
  /// </summary>
  public IEnumerator Serialize(Serializer s)
  {
    s.BeginGroup("WanderlustAssets");
    s.Serialize("loadedBundles", ref loadedBundles);

    if (s.IsLoading)
    {
      for(int i = 0; i < loadedBundles.Length; ++i)
      {
        if (loadedBundles[i].bundleName != "")
          yield return LoadBundle((ResourceGroup)i);
      }
    }
    s.EndGroup();
  }
}
