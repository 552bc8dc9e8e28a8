/*
 * Init writes 0 for each of five suffixed keys that is not yet stored and leaves stored keys
 * alone. GetData returns 0 for a key that was never saved, and Save writes the values to disk.
 */
using UnityEngine;

// Saved ints (bests, theme, skin) kept in PlayerPrefs.
public static class Data
{
    public static int GetData(string key) => PlayerPrefs.GetInt(key);

    public static void SaveData(string key, int value) => PlayerPrefs.SetInt(key, value);

    public static void Save() => PlayerPrefs.Save();

    public static void Init()
    {
        foreach (string name in new string[] { "Classic", "Bomb", "Time", "Light", "Skin" })
        {
            if (!PlayerPrefs.HasKey(name + "entertainment010417")) SaveData(name + "entertainment010417", 0);
        }
    }
}
