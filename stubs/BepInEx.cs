// Stand-in for BepInEx, the mod loader that loads RenlaLin inside the game. Plain, but its config
// file is really read and written, in BepInEx's text form, under BepInEx/config/ of the current
// folder, which stands for the game's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Only marks the dependency; this loader has no other plugins to check it against.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    /// <summary>
    /// Gives the plugin a logger named after it and its config file, BepInEx/config/GUID.cfg.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal string Description;
        internal object DefaultValue;

        internal abstract Type SettingType { get; }
        internal abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal override Type SettingType => typeof(T);

        internal override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>
    /// Each bound entry takes the value saved in the file, else its default, and the file is
    /// written again with every bound entry.
    /// </summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// The values in the file as last read, which Bind and Reload give to the entries.
        /// </summary>
        private Dictionary<string, string> saved;

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            saved = ReadFile();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>
            {
                Section = section,
                Key = key,
                Description = description,
                DefaultValue = defaultValue
            };

            entries.Add(entry);
            Load(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again into every bound entry, as after the player edits it.
        /// </summary>
        public void Reload()
        {
            saved = ReadFile();

            foreach (ConfigEntryBase entry in entries)
            {
                Load(entry);
            }
        }

        public void Save()
        {
            var lines = new List<string>();
            string section = null;

            foreach (ConfigEntryBase entry in entries)
            {
                if (entry.Section != section)
                {
                    section = entry.Section;
                    lines.Add("[" + section + "]");
                    lines.Add(string.Empty);
                }

                lines.Add("## " + entry.Description);
                lines.Add(entry.Key + " = " + ToText(entry.BoxedValue));
                lines.Add(string.Empty);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Load(ConfigEntryBase entry)
        {
            if (!saved.TryGetValue(entry.Section + "\n" + entry.Key, out string text))
            {
                entry.BoxedValue = entry.DefaultValue;
            }
            else if (entry.SettingType.IsEnum)
            {
                entry.BoxedValue = Enum.Parse(entry.SettingType, text, true);
            }
            else
            {
                entry.BoxedValue = Convert.ChangeType(text, entry.SettingType, CultureInfo.InvariantCulture);
            }
        }

        private static string ToText(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return value is bool ? text.ToLowerInvariant() : text;
        }

        private Dictionary<string, string> ReadFile()
        {
            var saved = new Dictionary<string, string>();

            if (!File.Exists(ConfigFilePath))
            {
                return saved;
            }

            string section = string.Empty;

            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    saved[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            return saved;
        }
    }
}
