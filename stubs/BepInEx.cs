/*
 * Stand-in for the BepInEx mod loader: the plug-in attribute, BaseUnityPlugin with its Config and
 * Logger, and a small working config file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// BepInEx's attribute also keeps the version as a Version property, while this stub ignores
    /// the version argument.
    /// </summary>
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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The config file lies at BepInEx/config/GUID.cfg under the folder the host runs in.
        protected BaseUnityPlugin()
        {
            BepInPlugin plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
            Logger = new ManualLogSource(plugin.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info: " + sourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    // Reads "Key = value" lines under "[Section]" headers ("#" starts a comment) and, at each Bind,
    // writes the file back with every entry bound so far and its description.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        private readonly List<(string section, string lines)> entries = new List<(string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;

            if (!File.Exists(path))
                return;

            string section = "";

            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');

                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    fileValues[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        // Takes the file's value where it has the key, else the default, clamped into the range.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = fileValues.TryGetValue(section + "." + key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;

            if (configDescription.AcceptableValues != null)
                value = (T)configDescription.AcceptableValues.Clamp(value);

            text = Convert.ToString(value, CultureInfo.InvariantCulture);
            // Binding the same section and key a second time adds a second entry to the file here,
            // while BepInEx returns the entry already bound. The file also gets only the
            // description line, without the type, default and range lines that BepInEx writes.
            entries.Add((section, "\n# " + configDescription.Description + "\n" + key + " = " +
                (value is bool ? text.ToLowerInvariant() : text) + "\n"));

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Concat(entries.GroupBy(entry => entry.section).Select(
                group => "[" + group.Key + "]\n" + string.Concat(group.Select(entry => entry.lines)) + "\n")));

            return new ConfigEntry<T> { Value = value };
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it, while in BepInEx the setter also clamps the value
        /// into the acceptable range, raises SettingChanged and can save the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            return minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
        }
    }
}
