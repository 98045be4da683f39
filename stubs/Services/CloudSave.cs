// Stand-in for the cloud-save service (the player's progress kept online under a key). Each key's data
// is a file in the folder named by GAME_CLOUD_DIR (else GAME_PREFS_DIR, else ./prefs), so a second start
// finds it. A test plays another device by calling Save before the start.
using System;
using System.IO;

namespace Services
{
    public static class CloudSave
    {
        static string Folder
        {
            get
            {
                foreach (string name in new[] { "GAME_CLOUD_DIR", "GAME_PREFS_DIR" })
                {
                    string dir = Environment.GetEnvironmentVariable(name);
                    if (!string.IsNullOrEmpty(dir)) return dir;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), "prefs");
            }
        }

        static string FilePath(string key) => Path.Combine(Folder, "cloud_" + key + ".json");

        public static void Save(string key, string data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath(key), data);
        }

        /// <summary>The stored copy, or null when there is none.</summary>
        public static string Load(string key) => File.Exists(FilePath(key)) ? File.ReadAllText(FilePath(key)) : null;
    }
}
