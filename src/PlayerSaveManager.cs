/*
 * Keeps typed key-value game data behind one static API and moves it between local JSON files and
 * cloud saves. Every Get and Set records the key with an int, float or string serializer in
 * valueSerializers before calling saveService, so that registry decides what Export later writes.
 * Saving either lets a self-persisting service store itself, or builds a SaveData from all keys
 * under "name/" and writes it as JSON to the saves folder and optionally to the cloud. Loading
 * runs as coroutines: LoadAsync, ImportAsync, LoadCloudSave and OpenCloudSave fill
 * currentSavedGame, choose cloud or local data, and pass the JSON to LoadDataFromJSON, which
 * restores each value by trying the int, float and string parsers in turn. Cloud library callbacks
 * report back only through static flags that these coroutines poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class PlayerSaveManager
{
	/// <summary>
	/// Root object written by JsonUtility; a JSON file holds one of these, and LoadDataFromJSON
	/// reads back only the values array, so the other fields are informational.
	/// </summary>
	[Serializable]
	public class SaveData
  {
		//the game version, operating system, time of the export, and dev build status were recorded fro the json object.
    	public string os;
		public string buildVersion;
		public string timeOfExport;
		public string device;
		public bool developmentBuild;
    	/// <summary>
    	/// LoadDataFromJSON stores entries under the keyName its caller passes in, not under this
    	/// field.
    	/// </summary>
    	public string keyName;
    	//save key pairs were then written into a .json file
		public KeyValue[] values;
	}

	/// <summary>
	/// One saved entry: key is the stored key with its "keyName/" prefix removed, and value is the
	/// serializer's text form, e.g. "3.0" for a float, "7" for an int, "#abc" for a string.
	/// </summary>
	[Serializable]
	public class KeyValue
  {
    public string key;
		public string value;
    public KeyValue(string key, string value)
    {
      this.key = key;
			this.value = value;
    }
  }
	//const values for directory paths and file extension type
	const string SAVE_SUBDIRECTORY = "Saves"; 
	const string SAVE_FILE_EXTENSION = ".json";
	
	/// <summary>
	/// When true, each non-persistent Save also writes a timestamped local copy next to the main
	/// file; that copy never goes to the cloud.
	/// </summary>
	public static bool exportEverySave = false;
	/// <summary>
	/// Registry of every key read, written or loaded since start or the last DeleteAll, paired with
	/// the serializer of its first use; Export writes only keys found here, so a value not touched
	/// this session is left out of the file.
	/// </summary>
	static private Dictionary<string, ISaveEntrySerializer> valueSerializers = new Dictionary<string, ISaveEntrySerializer>();
	//Instances of supported and persistent key value datatype save serlizers
	static readonly ISaveEntrySerializer stringSerializer = new StringSerializer();
	static readonly ISaveEntrySerializer floatSerializer = new FloatSerializer();
	static readonly ISaveEntrySerializer intSerializer = new IntSerializer();
	
	/// <summary>
	/// If the chosen service implements IPersistentSave, Save calls its own Save and the file and
	/// cloud paths are skipped; otherwise JSON export and import are used.
	/// </summary>
	static readonly ISaveService saveService = (WanderlustPlatform.currentPlatform == Platform.tvOS)? new PlayerPrefsWrapper() : (ISaveService)new SaveBuffer();
	/// <summary>
	/// The only key HasSave checks when the service persists itself.
	/// </summary>
	public const string PERSISTENT_SAVE_KEY = "save";

  	/// <summary>
  	/// Shared by ImportAsync, LoadCloudSave and the load callbacks: true means the cloud copy was
  	/// missing, empty or failed, so ImportAsync reads the local file instead.
  	/// </summary>
  	private static bool chooseLocalFile = false;

	//kold gamekit crap
	static Dictionary<string, List<object>> currentSavedGame = new Dictionary<string,List<object>>();
	/// <summary>
	/// Key of the GameKit request in flight, which the callbacks use for logging and for
	/// LoadDataFromJSON because they receive no key of their own.
	/// </summary>
	static string GKSaveGameKeyName = "";
	/// <summary>
	/// Set false before a GameKit load and true by either load callback; LoadCloudSave polls it.
	/// </summary>
	static bool GKSaveGameProcessed = false;
	/// <summary>
	/// Set false before a GameKit delete and true by both delete callbacks, so DeleteCloudSave
	/// stops waiting on success or error.
	/// </summary>
	static bool GKDeletedSave = false;
	/// <summary>
	/// Set true by both fetch callbacks; OpenCloudSave waits on it after each fetch.
	/// </summary>
	static bool GKSaveGamesFetched = false;
	/// <summary>
	/// True while a GameKit write is pending; GKExportToCloud waits for it to clear before and
	/// after writing, which holds back a new write until the previous one has reported.
	/// </summary>
	static bool GKSaving = false;
	/// <summary>
	/// Result of the last fetch, newest first, and emptied on a fetch error; OpenCloudSave picks
	/// copies from it, and GKExportToCloud uses it to detect duplicate names.
	/// </summary>
	static List<GKSavedGame> GKFetchedGames = new List<GKSavedGame>();
 	/// <summary>
 	/// OpenCloudSave retries a missing default save only while this is true, that is, on the
 	/// session's first GameKit fetch.
 	/// </summary>
 	static bool GKFirstFetch = true;

	/// <summary>
	/// Each getter registers the key with its type's serializer before reading, so a key that is
	/// only read and never written is still included in later exports.
	/// </summary>
	public static float GetFloat (string key, float defaultValue = 0f) 
	{
		Register(key, floatSerializer);
		return saveService.GetFloat(key, defaultValue);
	}
	public static int GetInt (string key, int defaultValue = 0) 
	{
		Register(key, intSerializer);
		return saveService.GetInt(key, defaultValue);
	}
	public static string GetString (string key, string defaultValue = "") 
	{
		Register(key, stringSerializer);
		return saveService.GetString(key, defaultValue);
	}

	/// <summary>
	/// Setters register the same way; because Register keeps the first serializer, a key first used
	/// as an int and later set as a float still exports through the int serializer, which reads it
	/// with GetInt.
	/// </summary>
	public static void SetFloat (string key, float value) 
	{
		Register(key, floatSerializer);
		saveService.SetFloat(key, value);
	}

	public static void SetInt (string key, int value) 
	{
		Register(key, intSerializer);
		saveService.SetInt(key, value);
	}

	public static void SetString (string key, string value) 
	{
		Register(key, stringSerializer);
		saveService.SetString(key, value);
	}

	/// <summary>
	/// A self-persisting service saves itself and ignores both arguments; otherwise the entries
	/// under saveName + "/" are exported to saveName.json, and an empty name means the product's
	/// default save name.
	/// </summary>
	public static void Save (string saveName = "", bool saveToCloud = true)
	{
		if (saveService is IPersistentSave)
		{
            ((IPersistentSave)saveService).Save();
		}
        else
        {
            if (saveName == "")
                saveName =  MonoSingleton<InitializerData>.Instance.product.defaultSaveName;

            // The extra copy is named from the current local time down to the second, so each call
            // makes a new file unless two saves fall within the same second.
            if (exportEverySave)
                Export(saveName, string.Format("Wanderlust_{0}{1}", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), SAVE_FILE_EXTENSION),false);

            // The main file is overwritten on each save and is the only copy sent to the cloud.
            Export(saveName, saveName + SAVE_FILE_EXTENSION, saveToCloud);
        }
	}

	/// <summary>
	/// Does nothing for a self-persisting service. Otherwise it loads fileName.json from the saves
	/// folder and/or the cloud save named fileName, storing each value under fileName + "/";
	/// additiveLoadHandler, if given, is called after each cloud copy and after the local file are
	/// applied.
	/// </summary>
	public static IEnumerator LoadAsync(string fileName, bool loadFromCloud = true, Action additiveLoadHandler = null)
	{
		if (!(saveService is IPersistentSave)) 
		{
			var path = GetSavesDirectory();
            // Without a local saves folder the load still runs when cloud loading is requested,
            // since a cloud copy may exist on its own; the missing file is then only logged by
            // ImportAsync.
            if (Directory.Exists(path) || loadFromCloud)
            {
		        path = Path.Combine(path, fileName + SAVE_FILE_EXTENSION);
		        Debug.Log("[load game] ...import async...");
		        yield return Main.Instance.StartCoroutine(ImportAsync(fileName,path, loadFromCloud, additiveLoadHandler));
		        Debug.Log("[load game] ...import async finished...");
            }
		}
	}
	public static bool HasKey (string key) {
		return saveService.HasKey(key);
	}
	
	public static void DeleteKey (string key) {
		saveService.DeleteKey(key);
	}
	
	/// <summary>
	/// Removes the local default save file, clears the key registry and the service's data, then,
	/// where cloud saves are supported, waits for the cloud copy to be deleted; the body is an
	/// iterator, so nothing runs unless the caller iterates it, e.g. as a coroutine.
	/// </summary>
	public static IEnumerator DeleteAll ()
  {
		if (!(saveService is IPersistentSave))
    {
			var path = GetSaveFilePath("");
      try
      {
        if (File.Exists(path))
        {
          File.Delete(path);
          Debug.LogFormat("Deleted file {0}", path);
        }
        else
        {
          Debug.Log("No save file to delete");
        }
      }
      catch (IOException e)
      {
        HandleIOException(e, "Cannot delete save file!");
      }
    }
		// With the registry cleared, a following Export writes nothing until keys are used again.
		valueSerializers.Clear();
		saveService.DeleteAll();

		if (WanderlustPlatform.supportCloudSave)
			yield return Main.Instance.StartCoroutine(DeleteCloudSave());
	}

  /// <summary>
  /// With a self-persisting service only the "save" key counts; otherwise a default-named local
  /// file or a default-named entry in the cloud cache does, and since only OpenCloudSave and
  /// ExportToCloud fill that cache, a cloud-only save is not seen before one of them runs.
  /// </summary>
  public static bool HasSave()
  {
    if (saveService is IPersistentSave)
    {
      return saveService.HasKey(PERSISTENT_SAVE_KEY);
    }

    Debug.Log("HasSave_Local: " + (File.Exists(GetSaveFilePath("")).ToString()));
    Debug.Log("HasSave_Cloud: " + (currentSavedGame.ContainsKey(MonoSingleton<InitializerData>.Instance.product.defaultSaveName).ToString()));
    return File.Exists(GetSaveFilePath("")) || HasSave_Cloud();
  }

    /// <summary>
    /// Builds the JSON for entries under keyName + "/" and writes it to fileName in the saves
    /// folder, creating the folder if needed; with cloud support and saveToCloud set, the same JSON
    /// is first handed to the cloud, which finishes asynchronously and is not awaited here.
    /// </summary>
    public static void Export (string keyName, string fileName, bool saveToCloud)
    {
        // No key used yet: nothing is written, so an existing file is not overwritten with an
        // empty save.
        if (valueSerializers.Count == 0)
        {
            return;
        }
        var data = GetNewSaveData(keyName);
        var path = GetSavesDirectory();
        if (!Directory.Exists(path))
        {
            Debug.Log("Creating directory " + path);
            Directory.CreateDirectory(path);
        }
        path = GetSaveFilePath(fileName);
        var json = JsonUtility.ToJson(data, true);

        if (WanderlustPlatform.supportCloudSave && saveToCloud)
        {
            ExportToCloud(keyName, json);
        }

        // IO errors here are not caught and reach the caller.
        File.WriteAllText(path, json);
        Debug.LogFormat("Exported save data to {0}", path);
    }

  /// <summary>
  /// Copies the current values of all registered keys that start with keyName + "/" into a
  /// SaveData, stripping the prefix, and adds device and build details.
  /// </summary>
  internal static SaveData GetNewSaveData(string keyName)
  {
		var data = new SaveData
		{
			values = new KeyValue[valueSerializers.Count],
			os = SystemInfo.operatingSystem,
      buildVersion = "1.1 (R3/20.03.27/14:10)",
			device = SystemInfo.deviceModel,
			timeOfExport = DateTime.Now.ToString(),
			developmentBuild = Debug.isDebugBuild,
      keyName = keyName
    };

		// The array is sized for every registered key and trimmed at the end: with keys
		// "save/gold", "save/hp" and "options/vol" and keyName "save", two slots are filled and
		// Resize shrinks the array from 3 to 2.
		int i = 0;
    string prefix = keyName + "/";
    int prefixLength = prefix.Length;
    // Each value is read through the serializer's GetValue, that is, the matching
    // PlayerSaveManager getter; its Register call finds the key already present, so the dictionary
    // is not changed during the loop.
    foreach (var key in valueSerializers.Keys)
        if (key.StartsWith(prefix)) data.values[i++] = new KeyValue(key.Substring(prefixLength), valueSerializers[key].ConvertToString(valueSerializers[key].GetValue(key)));
    Array.Resize(ref data.values, i);
		return data;
	}

	/// <summary>
	/// An empty name means the product's default save name plus .json.
	/// </summary>
	static string GetSaveFilePath(string fileName = "") 
	{
		if (fileName == "")
			fileName = MonoSingleton<InitializerData>.Instance.product.defaultSaveName + SAVE_FILE_EXTENSION;

		// On Switch the bare file name is returned, matching the empty folder from
		// GetSavesDirectory.
		if(WanderlustPlatform.currentPlatform == Platform.Switch)
			return fileName;
		else
			return Path.Combine(GetSavesDirectory(), fileName);
	}

	/// <summary>
	/// On other platforms saves live in a "Saves" folder under Application.persistentDataPath.
	/// </summary>
	static string GetSavesDirectory () 
	{
		if(WanderlustPlatform.currentPlatform == Platform.Switch)
			return "";
		else
			return Path.Combine(Application.persistentDataPath, SAVE_SUBDIRECTORY);
	}

    /// <summary>
    /// Applies cloud data first, then the local file when the cloud did not supply the data or when
    /// an additive handler asks for every source.
    /// </summary>
    static IEnumerator ImportAsync(string keyName, string path, bool loadFromCloud, Action additiveLoadHandler = null)
    {
      // Starts true so that the local file is read when cloud loading is off or unsupported.
      chooseLocalFile = true;

      if (WanderlustPlatform.supportCloudSave && loadFromCloud)
      {
        yield return Main.Instance.StartCoroutine(LoadCloudSave(keyName, path, true, 0));
        // In additive mode every cloud copy found by OpenCloudSave is applied in list order, each
        // followed by a handler call; indexes above 0 reuse the list opened for index 0, and later
        // copies overwrite keys set by earlier ones.
        if (additiveLoadHandler != null && currentSavedGame.ContainsKey(keyName))
        {
          additiveLoadHandler();
          int count = currentSavedGame[keyName].Count;
          for (int i = 1; i < count; ++i)
          {
            yield return Main.Instance.StartCoroutine(LoadCloudSave(keyName, path, true, i));
            additiveLoadHandler();
          }
        }
      }

      // When this runs after a cloud load, local values overwrite cloud values for the same keys;
      // a missing file or folder is only logged, other IO errors are logged as errors, and none of
      // them stops the coroutine.
      if (chooseLocalFile || additiveLoadHandler != null)
      {
      try
        {
          Debug.Log("[cloud save] Loading local save " + path);
          var json = File.ReadAllText(path);
          LoadDataFromJSON(keyName, json);
          if (additiveLoadHandler != null) additiveLoadHandler();
        }
        catch (FileNotFoundException)
        {
          Debug.Log("No save file found.");
        }
        catch (DirectoryNotFoundException)
        {
          Debug.Log("No save directory found.");
        }
        catch (IOException e)
        {
          HandleIOException(e, "Cannot access save file!");
        }
      }
    }

    static void HandleIOException(IOException e, string message)
    {
      Debug.LogError(message);
      Debug.LogException(e);
    }

    /// <summary>
    /// Parses a SaveData JSON and stores each entry under keyName + "/" + its key, inferring the
    /// type from the text; the setters re-register the keys, so a loaded save exports again.
    /// </summary>
    internal static void LoadDataFromJSON(string keyName, string json)
    {
        var data = JsonUtility.FromJson<SaveData>(json);

        foreach (var kvp in data.values)
        {
            ParseAndSet(keyName + "/" + kvp.key, kvp.value);
        }
    }

	/// <summary>
	/// Tries int, then float, then string: "7" becomes an int, "3.0" fails int and becomes a float,
	/// and "#7" fails both and becomes the string "7". The string parser accepts anything, so the
	/// result is always true.
	/// </summary>
	static bool ParseAndSet (string key, string value) 
	{
		return
			intSerializer.ParseAndSet(key, value) ||
			floatSerializer.ParseAndSet(key, value) ||
			stringSerializer.ParseAndSet(key, value);
	}

	/// <summary>
	/// The first serializer seen for a key stays; later calls with another type are ignored.
	/// </summary>
	static void Register (string key, ISaveEntrySerializer serializer) 
	{
		if(!valueSerializers.ContainsKey(key))
			valueSerializers.Add(key, serializer);
	}
	/// <summary>
	/// Calls Main.Instance.SaveGame with an empty name, then with s followed by the lowest number
	/// whose s&lt;number&gt;.json is absent from the saves folder; if s0.json and s1.json exist,
	/// the second call receives s2.
	/// </summary>
	internal static void SaveAndCopy(string s)
	{
		Main.Instance.SaveGame("");

		int postfix = 0;
		while (File.Exists(GetSaveFilePath(s + postfix + SAVE_FILE_EXTENSION)))
		{
			++postfix;
		}

		Main.Instance.SaveGame(s + postfix);
	}

  //Cloudsave stuff
  public static void InitCloud()
  {
    // Subscribes the GameKit callbacks that drive the GK flags; each call adds the handlers again,
    // so it belongs in one-time setup. Other cloud libraries need no subscription here.
    if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit)
		{
			GameCenterManager.fetchSavedGamesFailedEvent += GKFetchSavedGamesFailed;
			GameCenterManager.fetchSavedGamesSucceededEvent += GKFetchSavedGamesSucceeded;
			GameCenterManager.deleteSavedGameFailedEvent += GKDeleteSavedGameFailed;
			GameCenterManager.deleteSavedGameSucceededEvent += GKDeleteSavedGameSucceeded;
			GameCenterManager.saveGameFailedEvent += GKSaveGameFailed;
			GameCenterManager.saveGameSucceededEvent += GKSaveGameSucceeded;
			GameCenterManager.loadSavedGameDataFailedEvent += GKLoadSavedGameDataFailed;
			GameCenterManager.loadSavedGameDataSucceededEvent += GKLoadSavedGameDataSucceeded;
		}
  }

	/// <summary>
	/// A failed fetch still ends the wait in OpenCloudSave, leaving an empty list, so the save is
	/// treated as absent.
	/// </summary>
	static void GKFetchSavedGamesFailed (P31Error error)
	{
		Debug.LogWarningFormat("[cloud save] error while fetching {0}: {1}", GKSaveGameKeyName, error.ToString());
 		GKSaveGamesFetched = true;
		GKFetchedGames.Clear();
	}


	static void GKFetchSavedGamesSucceeded (List<GKSavedGame> games)
	{
		Debug.LogFormat("[cloud save] fetched {0} saves", games.Count);
      	GKFetchedGames = games;
      	// The negated comparison sorts newest modification date first, so index 0 of each copy
      	// list is the most recent.
      	GKFetchedGames.Sort( (a,b) => -DateTime.Compare(a.modificationDate, b.modificationDate));
  		Debug.LogFormat("[cloud save] fetched {0} saves: {1}", GKFetchedGames.Count, String.Join(", ",  GKFetchedGames.Select(game => $"{game.name} ({game.deviceName} {game.modificationDate})")));
      	GKSaveGamesFetched = true;
	}

	static void GKDeleteSavedGameSucceeded ()
	{
		Debug.Log("[cloud save] deleted: " + MonoSingleton<InitializerData>.Instance.product.defaultSaveName);
		GKDeletedSave = true;
	}

	/// <summary>
	/// An error also releases DeleteCloudSave's wait, and the cache entry is removed either way.
	/// </summary>
	static void GKDeleteSavedGameFailed (P31Error error)
	{
		Debug.LogError("[cloud save] delete save caused error: " + error.ToString());
 		GKDeletedSave = true;
	}

	/// <summary>
	/// Clearing GKSaving on failure as well lets waiting writes in GKExportToCloud go ahead.
	/// </summary>
	static void GKSaveGameFailed (P31Error error)
	{
		Debug.LogWarningFormat("[cloud save] Writing cloud save error: {0}", error.ToString());
		GKSaving = false;
	}

	static void GKSaveGameSucceeded ()
	{
		Debug.LogFormat("[cloud save] Cloud save written");
		GKSaving = false;
	}

	/// <summary>
	/// Falls back to the local file and releases LoadCloudSave's wait.
	/// </summary>
	static void GKLoadSavedGameDataFailed (P31Error error)
	{
  		Debug.LogWarningFormat("[cloud save] Load save game {0} error: {1}", GKSaveGameKeyName, error);
 		chooseLocalFile = true;
    	GKSaveGameProcessed = true;
	}

	static void GKLoadSavedGameDataSucceeded (byte[] data)
	{
	    if(data.Length != 0)
	    {
	      Debug.LogFormat("[cloud save] Loading cloud save {0} succeeded", GKSaveGameKeyName);
	      using (var stream = new System.IO.MemoryStream(data))
	      {
	        var br = new System.IO.BinaryReader(stream);
	        // The bytes begin with a length-prefixed string written by BinaryWriter in
	        // ExportToCloud, so ReadString returns the JSON text; zero bytes fall back to the
	        // local file.
	        var json = br.ReadString();
	        LoadDataFromJSON(GKSaveGameKeyName, json);
	      }
    	}
    	else
    	{
    	   Debug.Log("[cloud save] Cloud save has 0 bytes.");
	       chooseLocalFile = true;
    	}

    	GKSaveGameProcessed = true;
	}

  /// <summary>
  /// Fills currentSavedGame[keyName] with the cloud saves found under keyName, or removes the entry
  /// when none is usable; an existing entry is kept and nothing is queried. Callers treat the
  /// presence of the key as meaning a cloud save exists.
  /// </summary>
  public static IEnumerator OpenCloudSave(string keyName)
  {
    if (currentSavedGame.ContainsKey(keyName))
      yield break;

    Debug.Log("[cloud save] auth?");
    // Waits, with no time limit, while Main reports that authentication is in progress.
    while (Main.IsAuthenticating)
      yield return null;
    Debug.Log("[cloud save] auth!");


    // EasyMobile path: opening waits at most 3 seconds of unscaled time, which Time.timeScale does
    // not affect; on timeout the entry is removed and the save is treated as absent.
    if (WanderlustPlatform.cloudSaveLib == SupportLib.EasyMobile && EasyMobile.GameServices.IsInitialized() && EasyMobile.EM_Settings.GameServices.IsSavedGamesEnabled)
    {
        bool saveGameOpened = false;
        EasyMobile.GameServices.SavedGames.OpenWithAutomaticConflictResolution(keyName, (savedGame, error) =>
        {
            if(string.IsNullOrEmpty(error))
            {
              Debug.Log("[cloud save] Checking cloud save " + keyName);
              currentSavedGame[keyName] = new List<object>{savedGame};
            }
            else
            {
              Debug.LogWarningFormat("[cloud save] Checking cloud save {0}: {1}",keyName, error);
              currentSavedGame.Remove(keyName);
            }
            saveGameOpened = true;
        });
        float t0 = Time.unscaledTime;
        while (!saveGameOpened)
        {
          yield return null;
          if (Time.unscaledTime - t0 > 3f)
          {
            Debug.LogError("[cloud save] timeout 3 sec.");
            currentSavedGame.Remove(keyName);
            break;
          }
        }

        if(currentSavedGame.ContainsKey(keyName))
        {
          bool saveGameRead = false;
          // The data is read only to check that it is non-empty; an error or zero bytes removes
          // the entry, and LoadCloudSave loads the actual values later.
          EasyMobile.GameServices.SavedGames.ReadSavedGameData(currentSavedGame[keyName][0] as EasyMobile.SavedGame, (game, data, error) =>
          {
            if (!string.IsNullOrEmpty(error))
            {
              Debug.LogError("[cloud save] Error: " + error);
              currentSavedGame.Remove(keyName);
            }
            else if (data.Length == 0)
            {
              Debug.Log("[cloud save] Save contains no data.");
              currentSavedGame.Remove(keyName);
            }
            else
            {
              Debug.LogFormat("[cloud save] Save {0} contains {1}B of data", keyName, data.Length);
              Debug.LogFormat("[cloud save] Starting with {0}", System.Text.Encoding.UTF8.GetString(data, 0, Mathf.Min(data.Length, 256)));
            }

            saveGameRead = true;
          });
          while (!saveGameRead)
            yield return null;

          if (currentSavedGame.ContainsKey(keyName))
            Debug.Log("[cloud save] Checking cloud save: found");
        }
    }
    else if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit && GameCenterBinding.isPlayerAuthenticated())
    {
	     // GameKit path: fetches the list of saves, retrying one real-time second apart while, on
	     // the session's first fetch, the default save name is missing from the list.
	     int attempts = 0;
        currentSavedGame.Remove(keyName);
         while(true)
         {
      	    GKSaveGameKeyName = keyName;
      	    GKSaveGamesFetched = false;
      	    GKSavedGame.fetchSavedGames();	
	         var t0 = Time.unscaledTime;
           while (!GKSaveGamesFetched)
           {
               // The wait has no timeout: it logs a warning every 5 seconds and restarts t0, so
               // the elapsed time logged afterwards counts from the last warning.
               if (Time.unscaledTime - t0 > 5f)
               {
                 t0 = Time.unscaledTime;
                 Debug.LogWarning("[cloud save] waiting over 5 sec.!");
               }
               yield return null;
           }
           Debug.Log("[cloud save] fetched in " + (Time.unscaledTime - t0));
	        // The loop ends when the default save is listed, after 3 retries, or on any fetch
	        // after the session's first; e.g. if the save is missing every time on the first
	        // fetch, fetches run 4 times in total.
	        if(!(GKFetchedGames.Exists(p => p.name == MonoSingleton<InitializerData>.Instance.product.defaultSaveName) || attempts >= 3 || !GKFirstFetch))
  	        {
              Debug.Log("[cloud save] repeating fetch");
              attempts++;
              yield return new WaitForSecondsRealtime(1f);
            }
            else
            {
             break;
            }
          }

        Debug.LogFormat("[cloud save] Fetched, looking for {0}.", keyName);
        // All copies named keyName are kept, newest first, so an additive load can apply
        // conflicting copies one by one.
        currentSavedGame[keyName] = (from game in GKFetchedGames where game.name == keyName select (object)game).ToList();
        if(currentSavedGame[keyName].Count == 0)
        {
          currentSavedGame.Remove(keyName);

        }
        else
        {
          Debug.LogFormat("[cloud save] Save {0} found ({1} copies).", keyName, currentSavedGame[keyName].Count);
        }
        Debug.Log("[cloud save] Disabling Gamekit first fetch trick");
        // Cleared even when the save was not found, so later opens fetch only once.
        GKFirstFetch = false;
    }
    else
    {
      Debug.Log("[cloud save] Cloud save services not initialized, cannot open " + keyName);
      currentSavedGame.Remove(keyName);
    }
  }

  /// <summary>
  /// Deletes the named cloud save, using the default name when empty, and waits for the library to
  /// answer before dropping it from the cache; nothing happens when the library is not ready or the
  /// player is not signed in.
  /// </summary>
  public static IEnumerator DeleteCloudSave(string keyName = "")
  {
		if(keyName == "")
			keyName = MonoSingleton<InitializerData>.Instance.product.defaultSaveName;
    if (WanderlustPlatform.cloudSaveLib == SupportLib.EasyMobile)
    {
      if (EasyMobile.GameServices.IsInitialized() && EasyMobile.EM_Settings.GameServices.IsSavedGamesEnabled)
      {
        bool deletedSave = false;
        EasyMobile.GameServices.SavedGames.OpenWithAutomaticConflictResolution(keyName, (savedGame, error) =>
        {
            if(string.IsNullOrEmpty(error))
            {
                EasyMobile.GameServices.SavedGames.DeleteSavedGame(savedGame, (error2) =>{
                  if (string.IsNullOrEmpty(error2))
                  	{
                  		Debug.Log("[cloud save] deleted: " + keyName);
                  	}
                  else
                    {
                      Debug.LogError("[cloud save] delete save caused error: " + error2);
                    }
                  	deletedSave = true;
                });
                
            }
            else
            {
              Debug.LogError("[cloud save] opening while trying to delete caused error: " + error);
              deletedSave = true;
            }
        });
        // Each callback path sets deletedSave, including both error paths, so this wait ends once
        // the library answers.
        while (!deletedSave)
          yield return null;

        currentSavedGame.Remove(keyName);
        Debug.Log("[cloud save] cloud save deleted: " + keyName);
      }
    }
    else if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit)
    {
      if (GameCenterBinding.isPlayerAuthenticated())
      {
        GKDeletedSave = false;
        GKSaveGameKeyName = keyName;
        GKSavedGame.deleteSavedGame(keyName);
        while (!GKDeletedSave)
          yield return null;

        currentSavedGame.Remove(keyName);
        Debug.Log("[cloud save] gk cloud save deleted: " + keyName);
      }
    }
  }

  /// <summary>
  /// Reflects only what OpenCloudSave or a successful EasyMobile write put in the cache, not a live
  /// query.
  /// </summary>
  private static bool HasSave_Cloud()
  {
      if (!WanderlustPlatform.supportCloudSave)
          return false;

      Debug.Log("HasSave_Cloud: " + (currentSavedGame.ContainsKey(MonoSingleton<InitializerData>.Instance.product.defaultSaveName).ToString()));
      return currentSavedGame.ContainsKey(MonoSingleton<InitializerData>.Instance.product.defaultSaveName);
  }

  /// <summary>
  /// Encodes the JSON as a BinaryWriter string, a length prefix followed by UTF-8, and hands it to
  /// the active cloud library without waiting for the result.
  /// </summary>
  static void ExportToCloud(string keyName, string json)
  {
    byte[] bytes;
    using (var stream = new MemoryStream())
    {
      var bw = new BinaryWriter(stream);
      bw.Write(json);
      stream.Close();
      bytes = stream.GetBuffer();
    }

    if (WanderlustPlatform.cloudSaveLib == SupportLib.EasyMobile)
    {
      if (EasyMobile.GameServices.IsInitialized() && EasyMobile.EM_Settings.GameServices.IsSavedGamesEnabled)
      {
        // The cache entry is dropped before writing and restored only after a successful write, so
        // a failed write leaves HasSave_Cloud false.
        currentSavedGame.Remove(keyName);
        EasyMobile.GameServices.SavedGames.OpenWithAutomaticConflictResolution(keyName, (game, error) =>
        {
          if (string.IsNullOrEmpty(error))
          {
            EasyMobile.GameServices.SavedGames.WriteSavedGameData(game, bytes, (game1, error1) =>
            {
              if (string.IsNullOrEmpty(error1))
              {
                currentSavedGame[keyName] = new List<object> { game1 };
                Debug.Log("[cloud save] Cloud save written " + keyName);
              }
              else
                Debug.LogWarning("[cloud save] Writing cloud save: " + error1);
            });
          }
          else
            Debug.LogWarning("[cloud save] Writing cloud save: " + error);
        });
      }
    }
    else if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit)
    {
      if (GameCenterBinding.isPlayerAuthenticated())
      {
        // GameKit writes run in a coroutine so they can wait for earlier writes.
        Main.Instance.StartCoroutine(GKExportToCloud(keyName, bytes));
      }
    }
  }

	/// <summary>
	/// Waits for any pending GameKit write, writes, and waits for its callback; if the last fetched
	/// list holds more than one save with this name, the conflict is resolved with the same bytes.
	/// </summary>
	static IEnumerator GKExportToCloud(string keyName, byte[] bytes)
  {
  	yield return new WaitWhile(()=>GKSaving);
  	GKSaving = true;
    Debug.Log("[cloud save] writing " + keyName);
    GKSavedGame.saveGame(keyName, bytes);
    
    yield return new WaitWhile(()=>GKSaving);
    if ((from game in GKFetchedGames where game.name == keyName select game).Count() > 1)
    {
        Debug.Log("[cloud save] resolving conflict " + keyName);
        GKSavedGame.resolveConflictingSavedGamesWithName(keyName, bytes);
    }
  }

  /// <summary>
  /// Returns the cloud copy's modification date for the active library, or DateTime.MinValue for
  /// others, which makes any local file look newer.
  /// </summary>
  static DateTime GetModificationDate(string keyName, int index)
  {
    if (WanderlustPlatform.cloudSaveLib == SupportLib.EasyMobile)
    {
      return (currentSavedGame[keyName][index] as EasyMobile.SavedGame).ModificationDate;
    }
    else if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit)
    {
      return (currentSavedGame[keyName][index] as Prime31.GKSavedGame).modificationDate;  
    }
    return DateTime.MinValue;
  }

  /// <summary>
  /// Loads one cloud copy at index into the service, or sets chooseLocalFile to tell the caller to
  /// use the local file; index 0 opens the cloud save first, and higher indexes rely on the list
  /// filled by that call.
  /// </summary>
  static IEnumerator LoadCloudSave(string keyName, string path, bool loadAll, int index)
  {
    // Reset so that only this call's outcome decides.
    chooseLocalFile = false;
    object savedGame = null;
    if (index == 0)
    {
      Debug.Log("[load game] ...open cloud save...");
      yield return Main.Instance.StartCoroutine(OpenCloudSave(keyName));
      Debug.Log("[load game] ...open cloud save finished...");
    }
    Debug.Log("[cloud save] loading index " + index);

    savedGame = currentSavedGame.ContainsKey(keyName) ? currentSavedGame[keyName][index] : null;
    // With loadAll false and both copies present, the newer one wins, and a local file written
    // after the cloud copy's date sets chooseLocalFile; ImportAsync passes loadAll true, so this
    // comparison is skipped there.
    if (savedGame != null && File.Exists(path) && !loadAll)
    {
      var cloudDate = GetModificationDate(keyName, index);
      var localDate = File.GetLastWriteTimeUtc(path);
      Debug.LogFormat("[cloud save] Cloud save {0} date UTC {1}", keyName, cloudDate.ToString());

      Debug.LogFormat("[cloud save] Local save {0} date UTC {1}", keyName, localDate.ToString());

      chooseLocalFile = localDate > cloudDate;
      Debug.LogFormat("[cloud save] Choosing {0} {1}", keyName, chooseLocalFile ? "local" : "cloud");
    }
    else if (savedGame == null)
    {
      // No cloud copy under this key: use the local file.
      chooseLocalFile = true;
    }else
      chooseLocalFile = false;

    if (!chooseLocalFile)
    {
      bool saveGameProcessed = false;
      if (WanderlustPlatform.cloudSaveLib == SupportLib.EasyMobile)
      {
        if (EasyMobile.GameServices.IsInitialized() && EasyMobile.EM_Settings.GameServices.IsSavedGamesEnabled)
        {
          EasyMobile.GameServices.SavedGames.ReadSavedGameData(savedGame as EasyMobile.SavedGame, (game, data, error) =>
          {
            if (!string.IsNullOrEmpty(error))
            {
              Debug.LogWarningFormat("[cloud save] Load save game {0} error: {1}", keyName, error);
              chooseLocalFile = true;
            }
            else if (data.Length != 0)
            {
              Debug.LogFormat("[cloud save] Loading cloud save {0}, length {1}", keyName, data.Length);
              using (var stream = new MemoryStream(data))
              {
                var br = new BinaryReader(stream);
                // Same length-prefixed format that the GameKit load callback reads.
                var json = br.ReadString();
                LoadDataFromJSON(keyName, json);
              }
            }
            else
            {
              Debug.Log("[cloud save] Cloud save has 0 bytes.");
              chooseLocalFile = true;
            }

            saveGameProcessed = true;
          });
        }
        else
        {
          saveGameProcessed = true;
          chooseLocalFile = true;
        }
      }
      else if (WanderlustPlatform.cloudSaveLib == SupportLib.GameKit && GameCenterBinding.isPlayerAuthenticated())
      {
      	// The GameKit callbacks apply the data themselves using GKSaveGameKeyName and signal
      	// through GKSaveGameProcessed.
      	GKSaveGameKeyName = keyName;
      	GKSaveGameProcessed = false;
      	(savedGame as GKSavedGame).loadSavedGameData();
      	while(!GKSaveGameProcessed)
      		yield return null;
      		
        saveGameProcessed = true;
      }
      else
      {
        saveGameProcessed = true;
        chooseLocalFile = true;
      }
      Debug.Log("[load game] ...processing save data...");
      // Only the EasyMobile read can still be pending here; every other branch has already set the
      // flag.
      while (!saveGameProcessed)
        yield return null;
      
      Debug.Log("[load game] ...processing save data finished...");
    }
  }

  /// <summary>
  /// Float values are written so that they always contain a decimal point, which lets loading tell
  /// them apart from ints.
  /// </summary>
  public class FloatSerializer : ISaveEntrySerializer
  {
    public string ConvertToString(object value)
    {
      // The format keeps at least one fractional digit and at most eight: 3f becomes "3.0" and
      // 0.25f becomes ".25", both with a point; a value that is not a float is written as 0.
      return ((value as float?) ?? 0f).ToString(".0#######", CultureInfo.InvariantCulture);
    }

    public object GetValue(string key)
    {
      return PlayerSaveManager.GetFloat(key);
    }

    public bool ParseAndSet(string key, string value)
    {
      // Refuses text without "." or ","; otherwise it parses with the invariant culture, so "3.5"
      // passes and text the invariant parser rejects falls through to the string parser.
      if (!value.Contains(".") && !value.Contains(","))
      {
        return false;
      }

      if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatValue))
      {
        SetValue(key, floatValue);
      }
      else
      {
        return false;
      }

      return true;
    }

    public void SetValue(string key, object value)
    {
      // Only a boxed float is kept; any other object, such as a boxed int 5, is stored as 0f.
      PlayerSaveManager.SetFloat(key, (value as float?) ?? 0f);
    }
  }

  /// <summary>
  /// Ints are written as plain digits and are the first type tried on load.
  /// </summary>
  public class IntSerializer : ISaveEntrySerializer
  {
    public string ConvertToString(object value)
    {
      return value.ToString();
    }

    public object GetValue(string key)
    {
      return PlayerSaveManager.GetInt(key);
    }

    public bool ParseAndSet(string key, string value)
    {
      // int.TryParse with no culture argument uses the current culture; "3.0" fails here and goes
      // on to the float parser.
      if (int.TryParse(value, out var intValue))
      {
        SetValue(key, intValue);
      }
      else
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// A value that is not an int is stored as 0.
    /// </summary>
    public void SetValue(string key, object value)
    {
      PlayerSaveManager.SetInt(key, (value as int?) ?? 0);
    }
  }

/// <summary>
/// Strings are written with a "#" prefix, so a numeric-looking string such as "42" is saved as
/// "#42" and cannot be read back as an int or float.
/// </summary>
public class StringSerializer : ISaveEntrySerializer
{
	const string PREFIX = "#";
	
	public string ConvertToString (object value) {
		return PREFIX + AsStringOrEmpty(value);
	}

	public object GetValue (string key) {
		return PlayerSaveManager.GetString(key);
	}

	/// <summary>
	/// Strips one leading "#" if present and takes other text as is, so "##abc" loads as "#abc"; it
	/// always succeeds, which makes it the last resort in PlayerSaveManager.ParseAndSet.
	/// </summary>
	public bool ParseAndSet (string key, string value) {
		if(value.StartsWith(PREFIX))
			SetValue(key, value.Substring(PREFIX.Length));
		else
			SetValue(key, value);
		return true;
	}

	public void SetValue (string key, object value) {
		PlayerSaveManager.SetString(key, AsStringOrEmpty(value));
	}

	string AsStringOrEmpty (object value) {
		return value as string ?? string.Empty;
	}
}

  /// <summary>
  /// Contract between a value type and the save store: GetValue and SetValue go through the
  /// PlayerSaveManager accessors, ConvertToString produces the text written to JSON, and
  /// ParseAndSet returns false when the text is not of its type.
  /// </summary>
  public interface ISaveEntrySerializer
  {
    void SetValue(string key, object value);
    object GetValue(string key);
    string ConvertToString(object value);
    bool ParseAndSet(string key, string value);
  }
}
