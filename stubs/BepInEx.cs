/*
 * Stand-in for the BepInEx 6 (IL2CPP) mod loader, a host program that is not rebuilt here: the
 * plug-in attribute, the base class the loader creates, a config file read from
 * BepInEx/config/<guid>.cfg under the working directory, and a log source printing to standard
 * output as the loader's console does.
 */
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }
        public abstract void Load();
        public virtual bool Unload() => false;
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, string> _values = new();

        /// <summary>Reads <c>[Section]</c> headers and <c>Key = value</c> lines; a missing file leaves every default.</summary>
        public ConfigFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (equals > 0 && !line.StartsWith('#'))
                {
                    _values[section + "." + line[..equals].Trim()] = line[(equals + 1)..].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_values.TryGetValue(section + "." + key, out var text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            return entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}
