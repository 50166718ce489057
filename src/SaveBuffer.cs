/*
 * An in-memory ISaveService that keeps int, float and string values in separate dictionaries.
 * keyMapping records which dictionary holds each key. Each setter deletes the key first, so a key
 * lives in only one store at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveBuffer : ISaveService {
    Dictionary<string, int> intValues;
    Dictionary<string, float> floatValues;
    Dictionary<string, string> stringValues;
    /// <summary>
    /// Each value is the store dictionary itself, which lets DeleteKey remove the key from the
    /// right store without knowing its type.
    /// </summary>
    Dictionary<string, System.Collections.IDictionary> keyMapping;

    public SaveBuffer() {
        intValues = new Dictionary<string, int>();
        floatValues = new Dictionary<string, float>();
        stringValues = new Dictionary<string, string>();
        keyMapping = new Dictionary<string, System.Collections.IDictionary>();
    }

    public void DeleteAll() {
        intValues.Clear();
        floatValues.Clear();
        stringValues.Clear();
        keyMapping.Clear();
    }

    public void DeleteKey(string key) {
        // Unknown keys are ignored.
        if (!HasKey(key))
            return;
        else {
            keyMapping[key].Remove(key);
            keyMapping.Remove(key);
        }
    }

    public float GetFloat(string key, float defaultValue) {
        if (floatValues.ContainsKey(key))
            return floatValues[key];

        return defaultValue;
    }

    public int GetInt(string key, int defaultValue) {
        if (intValues.ContainsKey(key))
            return intValues[key];

        return defaultValue;
    }

    public string GetString(string key, string defaultValue) {
        if (stringValues.ContainsKey(key))
            return stringValues[key];

        return defaultValue;
    }

    public bool HasKey(string key) {
        return keyMapping.ContainsKey(key);
    }

    public void SetFloat(string key, float value) {
        // For example, SetInt("a", 1) followed by SetFloat("a", 2) removes "a" from intValues, so
        // GetInt("a", 0) then returns 0.
        DeleteKey(key);
        keyMapping[key] = floatValues;
        floatValues[key] = value;
    }

    public void SetInt(string key, int value) {
        DeleteKey(key);
        keyMapping[key] = intValues;
        intValues[key] = value;
    }

    public void SetString(string key, string value) {
        DeleteKey(key);
        keyMapping[key] = stringValues;
        stringValues[key] = value;
    }
}
