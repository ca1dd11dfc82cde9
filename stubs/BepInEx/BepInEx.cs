// Stand-in for the BepInEx plug-in loader, written for MagicOverhaul from how the plugin calls it:
// the plugin base class and attribute, the game's root path and a settings file that binds
// entries and saves them. It is not BepInEx's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; protected set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : System.Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>Set by the host to the game's folder.</summary>
        public static string GameRootPath { get; set; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description) { Description = description; }
        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal override string Text
        {
            get => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            set => Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A settings file of "[Section]" headers and "Key = Value" lines. Bind takes the value the file
    /// already holds for the key, else the default; Save writes every bound entry.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (File.Exists(path))
            {
                string section = "";
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Contains('=')) stored[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;
            entry = new ConfigEntry<T> { Section = section, Key = key, Value = defaultValue };
            if (stored.TryGetValue((section, key), out var text)) entry.Text = text;
            entries.Add(entry);
            return entry;
        }

        public void Save()
        {
            foreach (var e in entries) stored[(e.Section, e.Key)] = e.Text;
            var lines = new List<string>();
            foreach (var section in stored.Keys.Select(k => k.Item1).Distinct())
            {
                lines.Add("[" + section + "]");
                lines.AddRange(stored.Where(p => p.Key.Item1 == section).Select(p => p.Key.Item2 + " = " + p.Value));
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines);
        }
    }
}
