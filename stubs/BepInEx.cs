// Stand-in for BepInEx IL2CPP, Il2CppInterop and Il2CppSystem: only what the mods and the host call.
// The log prints to the console; ConfigFile reads and writes BepInEx/config/<GUID>.cfg.
using System;
using System.Collections.Generic;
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
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string name) { _name = name; }
        /// <summary>
        /// Writes only to the console, unlike BepInEx, which passes each entry to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_name}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string name) => new ManualLogSource(name);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>"[Section]", "## description" and "Key = Value" lines; the values bound are enums.</summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<string> _written = new List<string>();

        public ConfigFile(string path) { _path = path; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            string current = null;
            if (File.Exists(_path))
                foreach (string line in File.ReadAllLines(_path))
                {
                    string text = line.Trim();
                    if (text.StartsWith("["))
                        current = text.Trim('[', ']');
                    else if (current == section && text.Split('=')[0].Trim() == key)
                        entry.Value = (T)Enum.Parse(typeof(T), text.Substring(text.IndexOf('=') + 1).Trim());
                }
            _written.Add($"[{section}]\n\n## {description}\n# Default value: {defaultValue}\n{key} = {entry.Value}\n");
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, string.Join("\n", _written));
            return entry;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Behaviours that AddComponent added; the host runs them each frame.</summary>
        internal static readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(plugin.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
        }

        public abstract void Load();

        public T AddComponent<T>() where T : MonoBehaviour
        {
            // No GameObject is made and the pointer passed is zero, so the behaviour only joins
            // Components for the host to call; BepInEx instead attaches it to a Unity object.
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            Components.Add(component);
            return component;
        }
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>Nothing of it is called; the namespace is imported.</summary>
    public static class IL2CPP { }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}
