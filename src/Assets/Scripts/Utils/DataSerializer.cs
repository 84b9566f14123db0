/*
 * Keeps settings as key-to-JSON pairs in one settings.json under the persistent data folder, with
 * GeneralSettings naming the keys. Every TryLoadValue and Save reads the whole file again; Save
 * replaces one key and writes everything back.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class DataSerializer
{
    private const string _fileName = "settings.json";

    private static string FilePath => Path.Combine(Application.persistentDataPath, _fileName);

    public static bool TryLoadValue<T>(string key, out T value)
    {
        value = default;
        if (!Load().TryGetValue(key, out JToken token))
        {
            return false;
        }

        value = token.ToObject<T>();
        return true;
    }

    public static void Save<T>(string key, T value)
    {
        // Loading first keeps the other keys; an existing key is overwritten.
        Dictionary<string, JToken> data = Load();
        data[key] = JToken.FromObject(value);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(data));
    }

    private static Dictionary<string, JToken> Load()
    {
        // A missing file reads as empty, so TryLoadValue returns false and leaves value at
        // default.
        return File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JToken>();
    }
}

public static class GeneralSettings
{
    public const string Fidelity = "Fidelity";
    public const string FFR = "FFR";
    public const string FPS = "FPS";
    public const string Sharpen = "Sharpen";
    public const string RegionName = "RegionName";
}
