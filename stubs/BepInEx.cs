// Stand-in for BepInEx, the plugin loader. It is not BepInEx: it loads a plugin onto a GameObject of
// its own, binds config entries from BepInEx/config/<GUID>.cfg under the working folder and writes
// log lines to the console.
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
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Finds the plugin class by its BepInPlugin attribute and adds it to a GameObject of its own; Awake runs.</summary>
        public static BaseUnityPlugin LoadPlugin(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new GameObject(type.GetCustomAttribute<BepInPlugin>().GUID).AddComponent(type);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Reads "[Section]" headers and "Key = Value" lines; a bound entry takes the file's value, else its default.</summary>
    public sealed class ConfigFile
    {
        readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();
        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("=")) values[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }
        /// <summary>
        /// Bind never writes the config file, unlike BepInEx, which by default saves the file with
        /// the new entry and its value once it is bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(configDescription, defaultValue);
            if (values.TryGetValue((section, key), out var text))
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
            return entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        T value;
        public ConfigDescription Description { get; }
        internal ConfigEntry(ConfigDescription description, T defaultValue) { Description = description; Value = defaultValue; }
        /// <summary>Kept within the description's acceptable values.</summary>
        public T Value { get => value; set => this.value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value; }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// The tags are dropped, unlike BepInEx, which keeps them in the description's Tags
        /// property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// No check is made that minValue lies below maxValue, unlike BepInEx, whose constructor
        /// throws an ArgumentException when it does not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Lines go only to the console, unlike BepInEx, which passes every log event to its log
        /// listeners, such as its console and its log file.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine($"[{level,-5}:{SourceName}] {data}");
    }
}
