// Stand-in for the BepInEx plug-in loader API used by the mod (BepInEx, BepInEx.Configuration,
// BepInEx.Logging): the plug-in attribute and base class, the folder paths, a log source that
// writes to the console, and the .cfg settings file with typed entries, acceptable-value ranges,
// change events, save-on-set, and values kept for keys nobody has bound (orphans).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>Base of every plug-in. The config file and logger come from the subclass's
    /// [BepInPlugin] attribute and exist before Awake runs.</summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute.");
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        private static string _root;

        /// <summary>Defaults to ./BepInEx under the current directory; set null to go back to it.</summary>
        public static string BepInExRootPath { get => _root ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx"); set => _root = value; }

        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each message as one console line: "[Info   :Source] text".</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogError(object data) { Write("Error", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogMessage(object data) { Write("Message", data); }
        public void LogInfo(object data) { Write("Info", data); }
        public void LogDebug(object data) { Write("Debug", data); }

        private void Write(string level, object data) { Console.Out.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Section and key of one setting; compared by value (ordinal).</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { (Section, Key) = (section, key); }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other is object && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Section) * 397 ^ StringComparer.Ordinal.GetHashCode(Key);
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            (Description, AcceptableValues, Tags) = (description ?? "", acceptableValues, tags ?? new object[0]);
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public Type ValueType { get; }
        public abstract object Clamp(object value);
        /// <summary>The "# Acceptable ..." comment line written to the file.</summary>
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T)) { (MinValue, MaxValue) = (minValue, maxValue); }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            !(value is T v) || v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + ConfigText.Write(MinValue) + " to " + ConfigText.Write(MaxValue);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            (ConfigFile, Definition, SettingType, DefaultValue) = (configFile, definition, settingType, defaultValue);
            Description = description ?? ConfigDescription.Empty;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => ConfigText.Write(BoxedValue);

        /// <summary>Text that can't be read as the setting's type leaves the value as it is.</summary>
        public void SetSerializedValue(string value) { if (ConfigText.TryRead(value, SettingType, out object v)) BoxedValue = v; }

        protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { _value = (T)ClampValue(defaultValue); }

        /// <summary>Raised after each real change (sender = this entry), before the file is saved.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                var v = (T)ClampValue(value);
                if (Equals(v, _value)) return;
                _value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Changed();
            }
        }

        /// <summary>Other boxed types (an int for a float, a name for an enum) are converted.</summary>
        public override object BoxedValue { get => _value; set => Value = value is T t ? t : (T)ConfigText.Convert(value, typeof(T)); }

        public override string ToString() => Definition + " = " + GetSerializedValue();
    }

    /// <summary>Text form of setting values: invariant numbers, lower-case bools, enum names, and
    /// one-line strings (backslash, CR and LF escaped).</summary>
    internal static class ConfigText
    {
        public static string Write(object value) => value switch
        {
            null => "",
            string s => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n"),
            bool b => b ? "true" : "false",
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            _ => System.Convert.ToString(value, CultureInfo.InvariantCulture),   // enums give their name
        };

        public static bool TryRead(string text, Type type, out object value)
        {
            try { value = type == typeof(string) ? Unescape(text ?? "") : Convert(text, type); return true; }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException) { value = null; return false; }
        }

        /// <summary>Turns a value (string, number, other boxed type) into the given type.</summary>
        public static object Convert(object value, Type type) =>
            type.IsEnum ? (value is string s ? Enum.Parse(type, s.Trim(), true) : Enum.ToObject(type, value))
            : type == typeof(bool) && value is string b ? bool.Parse(b.Trim())
            : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        private static string Unescape(string s) =>
            Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value);
    }

    /// <summary>One .cfg file. Entries enumerate in bind order; Save writes sections by name.</summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _byDef = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _owner;
        private bool _quiet;   // no saves while the file is being read

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>On: every real value change and every newly bound entry writes the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Binding the same section and key again returns the first entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            if (_byDef.TryGetValue(def, out var old)) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            if (_orphans.TryGetValue(def, out string text) && _orphans.Remove(def)) Quietly(() => entry.SetSerializedValue(text));
            _entries.Add(entry);
            _byDef.Add(def, entry);
            Changed();
            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values (raising SettingChanged),
        /// unknown keys are kept as orphans. Does nothing when the file is missing.</summary>
        public void Reload()
        {
            if (!File.Exists(ConfigFilePath)) return;
            var read = new List<KeyValuePair<ConfigDefinition, string>>();
            string section = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0 || string.IsNullOrEmpty(section)) continue;
                read.Add(new KeyValuePair<ConfigDefinition, string>(new ConfigDefinition(section, line.Substring(0, eq).Trim()), line.Substring(eq + 1).Trim()));
            }
            _orphans.Clear();
            Quietly(() =>
            {
                foreach (var kv in read)
                    if (_byDef.TryGetValue(kv.Key, out var entry)) entry.SetSerializedValue(kv.Value);
                    else _orphans[kv.Key] = kv.Value;
            });
        }

        /// <summary>Writes every entry (and orphan) to the file, creating its folder if needed.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null)
                sb.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version)
                  .AppendLine("## Plugin GUID: " + _owner.GUID).AppendLine();
            var sections = _entries.Select(e => e.Definition.Section).Concat(_orphans.Keys.Select(d => d.Section))
                .Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                sb.AppendLine("[" + section + "]");
                foreach (var e in _entries.Where(e => e.Definition.Section == section))
                {
                    sb.AppendLine();
                    if (e.Description.Description.Length > 0)
                        foreach (string line in e.Description.Description.Replace("\r\n", "\n").Split('\n')) sb.AppendLine("## " + line);
                    sb.AppendLine("# Setting type: " + e.SettingType.Name).AppendLine("# Default value: " + ConfigText.Write(e.DefaultValue));
                    if (e.Description.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    sb.AppendLine(e.Definition.Key + " = " + e.GetSerializedValue());
                }
                foreach (var o in _orphans.Where(o => o.Key.Section == section)) sb.AppendLine().AppendLine(o.Key.Key + " = " + o.Value);
                sb.AppendLine();
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>Called after a real value change or a new bind: saves when SaveOnConfigSet is on.</summary>
        internal void Changed() { if (SaveOnConfigSet && !_quiet) Save(); }

        private void Quietly(Action action) { bool was = _quiet; _quiet = true; try { action(); } finally { _quiet = was; } }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() =>
            _entries.Select(e => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(e.Definition, e)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>The loader's start: one manager object that holds every plug-in, the given ones
    /// and each [BepInPlugin] class found in the plugins folder's assemblies.</summary>
    public static class Chainloader
    {
        public static UnityEngine.GameObject ManagerObject { get; private set; }

        public static List<BaseUnityPlugin> Start(params Type[] plugins)
        {
            ManagerObject = new UnityEngine.GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            var types = new List<Type>(plugins);
            if (Directory.Exists(Paths.PluginPath))
                foreach (var dll in Directory.GetFiles(Paths.PluginPath, "*.dll"))
                    types.AddRange(Assembly.LoadFrom(dll).GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null));
            return types.Select(t => (BaseUnityPlugin)ManagerObject.AddComponent(t)).ToList();
        }
    }
}
