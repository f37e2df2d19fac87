// Stand-in for BepInEx.Configuration: a settings file really written and read (sections, keys, commented descriptions, defaults, accepted values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// BepInEx also rejects a section or key that contains characters such as =, [, ], quotes
        /// or line breaks; this stub only rejects null.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => Section.GetHashCode() * 31 + Key.GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        // The value to store for a given one; the entry's default stands in where a value cannot be brought into range.
        internal abstract object Clamp(object value, object defaultValue);
        internal abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (minValue.CompareTo(maxValue) > 0) throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        internal override object Clamp(object value, object defaultValue)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        internal override string ToDescriptionString() => $"# Acceptable value range: From {ConfigConvert.Write(MinValue)} to {ConfigConvert.Write(MaxValue)}";
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues)
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("At least one acceptable value is needed");
            AcceptableValues = acceptableValues;
        }

        /// <summary>
        /// A value outside the list falls back to the entry's default here, whereas BepInEx's
        /// AcceptableValueList falls back to the first acceptable value.
        /// </summary>
        internal override object Clamp(object value, object defaultValue) => value is T v && AcceptableValues.Contains(v) ? value : defaultValue;

        internal override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(v => ConfigConvert.Write(v)));
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description ?? new ConfigDescription("");
            DefaultValue = defaultValue;
        }

        protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value, DefaultValue) ?? value;

        public string GetSerializedValue() => ConfigConvert.Write(BoxedValue);
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = ConfigConvert.Read(value, SettingType); }
            catch (Exception e) { Console.WriteLine($"[Warning:    Config] Value \"{value}\" of {Definition} is not a {SettingType.Name}, default kept: {e.Message}"); }
        }

        internal void Write(StringBuilder sb)
        {
            if (Description.Description.Length > 0)
                sb.AppendLine("## " + Description.Description.Replace("\n", "\n## "));
            sb.AppendLine("# Setting type: " + SettingType.Name);
            sb.AppendLine("# Default value: " + ConfigConvert.Write(DefaultValue));
            if (Description.AcceptableValues != null)
                sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
            sb.AppendLine(Definition.Key + " = " + GetSerializedValue());
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = (T)ClampValue(defaultValue);
        }

        public T Value
        {
            get => _value;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                // No SettingChanged event is raised on the entry or the file here, unlike BepInEx;
                // a change only leads to a save when SaveOnConfigSet is on.
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file for keys nobody has bound yet; Bind takes them up, Save writes them back.
        readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!ConfigConvert.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
            if (entries.TryGetValue(configDefinition, out var existing))
                return existing as ConfigEntry<T> ?? throw new ArgumentException($"{configDefinition} is already bound as {existing.SettingType.Name}");

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            if (orphans.TryGetValue(configDefinition, out var stored))
            {
                orphans.Remove(configDefinition);
                var save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entry.SetSerializedValue(stored);
                SaveOnConfigSet = save;
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
            => TryGetEntry(new ConfigDefinition(section, key), out entry);

        public bool TryGetEntry<T>(ConfigDefinition key, out ConfigEntry<T> entry)
        {
            entry = entries.TryGetValue(key, out var found) ? found as ConfigEntry<T> : null;
            return entry != null;
        }

        public bool Remove(ConfigDefinition key)
        {
            if (!entries.Remove(key)) return false;
            if (SaveOnConfigSet) Save();
            return true;
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }

        public void Save()
        {
            var values = entries.Values.Select(e => (def: e.Definition, entry: e, raw: (string)null))
                .Concat(orphans.Select(o => (def: o.Key, entry: (ConfigEntryBase)null, raw: o.Value)));
            var sb = new StringBuilder();
            foreach (var section in values.GroupBy(v => v.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var v in section)
                {
                    if (v.entry != null) v.entry.Write(sb);
                    else sb.AppendLine(v.def.Key + " = " + v.raw);
                    sb.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        public void Reload()
        {
            orphans.Clear();
            var save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                var value = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                else orphans[def] = value;
            }
            SaveOnConfigSet = save;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Text form of setting values: invariant numbers, lower-case booleans, enum names, Vector3 as "x, y, z".
    static class ConfigConvert
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only string, bool, enums, Vector3 and primitive convertible types are accepted, so
        /// binding a Color, Vector2, Vector4, Quaternion or decimal setting throws here, though
        /// BepInEx converts them.
        /// </summary>
        internal static bool CanConvert(Type t) => t == typeof(string) || t == typeof(bool) || t == typeof(Vector3) || t.IsEnum
            || (t.IsPrimitive && typeof(IConvertible).IsAssignableFrom(t));

        internal static string Write(object value)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("R", Inv);
                case double d: return d.ToString("R", Inv);
                // BepInEx writes a Vector3 as JSON with x, y and z fields; files saved by this
                // stub hold bare numbers instead, which BepInEx itself would not read back.
                case Vector3 v: return string.Join(", ", new[] { v.x, v.y, v.z }.Select(c => c.ToString("R", Inv)));
                case IFormattable f: return f.ToString(null, Inv);
                default: return value.ToString();
            }
        }

        internal static object Read(string text, Type type)
        {
            if (type == typeof(string))
            {
                var sb = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '\\' && i + 1 < text.Length)
                    {
                        char c = text[++i];
                        sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                    }
                    else sb.Append(text[i]);
                }
                return sb.ToString();
            }
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector3))
            {
                // Also reads BepInEx's own {"x":1.0,"y":2.0,"z":3.0}.
                var parts = new string(text.Where(c => char.IsDigit(c) || ".,-+eE".IndexOf(c) >= 0).ToArray())
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3) throw new FormatException("three numbers expected");
                return new Vector3 { x = float.Parse(parts[0], Inv), y = float.Parse(parts[1], Inv), z = float.Parse(parts[2], Inv) };
            }
            return Convert.ChangeType(text, type, Inv);
        }
    }
}
