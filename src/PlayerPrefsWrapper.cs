/*
 * Each ISaveService call goes straight to the PlayerPrefs call of the same name, with the same key
 * and default, so the save shares the store of everything else written to PlayerPrefs.
 */
using UnityEngine;

// Keeps the save in PlayerPrefs, where platforms without files (tvOS) persist it; PlayerSaveManager then writes no save files.
public class PlayerPrefsWrapper : ISaveService, IPersistentSave {
    /// <summary>
    /// The getters return defaultValue when the key is absent, as PlayerPrefs does.
    /// </summary>
    public float GetFloat(string key, float defaultValue) {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public int GetInt(string key, int defaultValue) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public string GetString(string key, string defaultValue) {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public void SetFloat(string key, float value) {
        PlayerPrefs.SetFloat(key, value);
    }

    public void SetInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    public void SetString(string key, string value) {
        PlayerPrefs.SetString(key, value);
    }

    public bool HasKey(string key) {
        return PlayerPrefs.HasKey(key);
    }

    public void DeleteKey(string key) {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Clears every PlayerPrefs key, not only the ones the save wrote.
    /// </summary>
    public void DeleteAll() {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Writes changed keys to disk now; without this call, Unity writes them only when the
    /// application quits.
    /// </summary>
    public void Save() {
        PlayerPrefs.Save();
    }
}
