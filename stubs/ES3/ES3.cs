// Stand-in for the Easy Save 3 library: key/value saves in one JSON file under the persistent data path.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>Every call reads persistentDataPath/SaveFile.es3, and Save writes it back at once.</summary>
public static class ES3
{
    static string FilePath => Path.Combine(Application.persistentDataPath, "SaveFile.es3");

    public static void Save<T>(string key, T value)
    {
        JsonObject data = Read() ?? new JsonObject();
        data[key] = JsonSerializer.SerializeToNode(value);
        File.WriteAllText(FilePath, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>Throws FileNotFoundException without a save file and KeyNotFoundException for a missing key.</summary>
    public static T Load<T>(string key)
    {
        JsonObject data = Read() ?? throw new FileNotFoundException("No save file", FilePath);
        if (!data.TryGetPropertyValue(key, out JsonNode node))
            throw new KeyNotFoundException("Key '" + key + "' was not found in " + FilePath);
        return node == null ? default : node.Deserialize<T>();
    }

    public static T Load<T>(string key, T defaultValue)
    {
        JsonObject data = Read();
        return data != null && data.TryGetPropertyValue(key, out JsonNode node)
            ? (node == null ? default : node.Deserialize<T>())
            : defaultValue;
    }

    public static bool KeyExists(string key) => Read()?.ContainsKey(key) ?? false;

    static JsonObject Read() => File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath))?.AsObject() : null;
}
