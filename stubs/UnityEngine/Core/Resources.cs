// Stand-in for UnityEngine.Resources: assets registered by path (by the host or tests) and loaded back.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

        // Stand-in extra: makes an asset loadable under a path such as "AudioMixer" or "Singletons/Game".
        public static void Add(string path, Object asset) => s_Assets.Add(new KeyValuePair<string, Object>(Normalize(path), asset));

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            path = Normalize(path);
            foreach (KeyValuePair<string, Object> pair in s_Assets)
                if (pair.Key == path && pair.Value is T asset && asset)
                    return asset;
            return null;
        }

        // Every asset of type T at the path or below it ("" for all).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Normalize(path);
            var found = new List<T>();
            foreach (KeyValuePair<string, Object> pair in s_Assets)
                if ((path.Length == 0 || pair.Key == path || pair.Key.StartsWith(path + "/")) && pair.Value is T asset && asset)
                    found.Add(asset);
            return found.ToArray();
        }

        static string Normalize(string path) => (path ?? "").Trim('/');

        internal static void Clear() => s_Assets.Clear();
    }
}
