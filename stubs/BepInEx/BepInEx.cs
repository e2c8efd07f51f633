// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class and the settings
// file that the loader keeps at BepInEx/config/<GUID>.cfg under the game's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it, while BepInEx by default saves the file again on each
        /// change.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly string path;
        // What a user wrote in the file, by "section.key".
        readonly Dictionary<string, string> written = new Dictionary<string, string>();
        readonly List<(string section, string text)> bound = new List<(string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    written[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice gives a new entry and a second line here, where
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            try
            {
                if (written.TryGetValue(section + "." + key, out string text))
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { }
            bound.Add((section, "## " + description + "\n# Default value: " + Text(defaultValue) + "\n" + key + " = " + Text(entry.Value) + "\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\n", bound.Select(b => b.section).Distinct()
                .Select(s => "[" + s + "]\n\n" + string.Join("\n", bound.Where(b => b.section == s).Select(b => b.text)))));
            return entry;
        }

        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
