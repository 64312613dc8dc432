// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the plug-in base class and its
// config file, as far as Megafon calls them. It is not BepInEx.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    /// <summary>A plug-in's behaviour, with its config file BepInEx/config/&lt;GUID&gt;.cfg under the game's folder.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A config file of "[Section]" lines and "Key = Value" lines below them.</summary>
    public class ConfigFile
    {
        readonly string path;
        public ConfigFile(string path) { this.path = path; }

        /// <summary>Gives the value written under the section and key, or writes the default there when the key is missing.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            if (File.Exists(path))
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                    else if (current == section && eq > 0 && !line.StartsWith("#") && line.Substring(0, eq).Trim() == key)
                        return new ConfigEntry<T> { Value = (T)Convert.ChangeType(line.Substring(eq + 1).Trim(), typeof(T), CultureInfo.InvariantCulture) };
                }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, $"[{section}]\n## {description}\n{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n\n");
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public class ConfigEntry<T> { public T Value { get; set; } }
}
