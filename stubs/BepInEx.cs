// Stand-in for BepInEx: the plug-in attribute, the plug-in base class and its config file, read
// from BepInEx/config/<GUID>.cfg under the current directory. The user writes that file.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; }

        public BaseUnityPlugin()
        {
            Config = new Configuration.ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path) { this.path = path; }

        // The value under [section] as "key = value", converted to T; the default when there is none.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            string current = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]")) current = text[1..^1].Trim();
                else if (current == section && text.Split('=', 2) is [string k, string v] && k.Trim() == key)
                {
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(v.Trim(), typeof(T), CultureInfo.InvariantCulture) };
                }
            }
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
