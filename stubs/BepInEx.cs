// Stand-in for BepInEx 5, the plugin loader: the plugin attribute, and BaseUnityPlugin with a console logger and
// a settings file, BepInEx/config/<GUID>.cfg under the working directory, for bool, float and Color settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here, unlike BepInEx, whose attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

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
    public sealed class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        public void LogInfo(object data) { Console.WriteLine("[Info   :" + sourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> bound = new List<KeyValuePair<string, string>>();
        public ConfigFile(string configPath)
        {
            path = configPath; string section = "";
            if (File.Exists(path)) foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (equals > 0 && !line.StartsWith("#")) read[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) { return Bind(section, key, defaultValue, new ConfigDescription(description)); }
        /// <summary>Takes the file's value when it has one, clamps it, and writes every bound setting back.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second line here, unlike BepInEx,
            // which hands back the first entry.
            string text; object value = read.TryGetValue(section + "/" + key, out text) ? Parse(text, typeof(T)) : defaultValue;
            if (configDescription.AcceptableValues != null) value = configDescription.AcceptableValues.Clamp(value);
            bound.Add(new KeyValuePair<string, string>(section, "## " + configDescription.Description + Environment.NewLine + key + " = " + Format(value)));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(pair => pair.Key).SelectMany(group => new[] { "[" + group.Key + "]" }.Concat(group.Select(pair => pair.Value + Environment.NewLine))));
            return new ConfigEntry<T>((T)value);
        }
        private static object Parse(string text, Type type)
        {
            Func<int, float> channel = i => Convert.ToInt32(text.Substring(i * 2, 2), 16) / 255f;
            return type == typeof(Color) ? new Color(channel(0), channel(1), channel(2), channel(3)) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        private static string Format(object value)
        {
            if (!(value is Color)) return value is bool ? value.ToString().ToLowerInvariant() : ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            Color color = (Color)value;
            return string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(channel => ((int)Math.Round(channel * 255)).ToString("X2")));
        }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }
        /// <summary>
        /// Value can only be read here, unlike BepInEx, where it can also be set and raises
        /// SettingChanged.
        /// </summary>
        public T Value { get; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;
        /// <summary>
        /// There is no check that min is below max, unlike BepInEx, whose constructor throws an
        /// ArgumentException otherwise.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        public override object Clamp(object value) { return min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value; }
    }
}
