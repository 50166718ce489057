/// <summary>
/// Key-value save store for floats, ints and strings, each read with a default value, plus key
/// checks and deletion.
/// </summary>
public interface ISaveService {
    float GetFloat(string key, float defaultValue);
    int GetInt(string key, int defaultValue);
    string GetString(string key, string defaultValue);
    void SetFloat(string key, float value);
    void SetInt(string key, int value);
    void SetString(string key, string value);
    bool HasKey(string key);
    void DeleteKey(string key);
    void DeleteAll();
}
