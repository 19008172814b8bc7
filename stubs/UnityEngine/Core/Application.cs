// Stand-in for UnityEngine.Application: version, quit request and the persistent data folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        const string DefaultVersion = "1.0";

        public static string version { get; set; } = DefaultVersion;

        public static bool isPlaying => true;

        // Set by Quit(); the host reads it to end the program.
        public static bool isQuitRequested { get; internal set; }

        public static void Quit() => isQuitRequested = true;

        // $GAME_DATA_PATH if set, else ~/.local/share/TwinStickGame; created on demand.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "TwinStickGame");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        internal static void ResetState()
        {
            version = DefaultVersion;
            isQuitRequested = false;
        }
    }
}
