// Stand-in for BepInEx, the mod loader that loads plugins into Risk of Rain 2: the plugin attribute,
// BaseUnityPlugin with its Logger (written to the console), and ConfigEntry for stubs/Dropitem's config.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }

        /// <summary>
        /// Keeps the value in memory only, unlike BepInEx, which binds entries to a config file.
        /// </summary>
        public ConfigEntry(T defaultValue) => Value = defaultValue;
    }
}
