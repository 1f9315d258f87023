// Stand-in for the Unity engine (not Unity's code): PlayerPrefs kept in one small file, JsonUtility.ToJson.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        /// Stand-in-only: the file that holds the preferences (the environment variable
        /// UNITY_PLAYERPREFS names it; by default it sits in the user's config folder).
        public static string EngineFilePath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "PlayerPrefs.txt");
        /// <summary>
        /// Preferences are read once, on first use, from a tab-separated text file and then kept in
        /// memory, where Unity keeps them in the platform's own store; changes made to the file
        /// later are seen only after EngineReload.
        /// </summary>
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(EngineFilePath))
                    foreach (var line in File.ReadAllLines(EngineFilePath)) { int i = line.IndexOf('\t'); if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1); }
                return values;
            }
        }
        /// Stand-in-only: forget the values read so the next read loads the file again.
        public static void EngineReload() => values = null;
        public static int GetInt(string key, int fallback = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : fallback;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Only this call writes the file in this stub; Unity also writes preferences on its own
        /// when the application quits, and Application.Quit here does not do that.
        /// </summary>
        public static void Save()
        {
            var dir = Path.GetDirectoryName(EngineFilePath); if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var lines = new List<string>(); foreach (var p in Values) lines.Add(p.Key + "\t" + p.Value);
            File.WriteAllLines(EngineFilePath, lines);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder(); WriteObject(sb, obj, prettyPrint, 0); return sb.ToString();
        }
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>(); for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) yield return f;
        }
        static void Indent(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{'); bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                var v = f.GetValue(obj);
                if (!Writable(f.FieldType)) continue;
                if (!first) sb.Append(','); first = false;
                Indent(sb, pretty, depth + 1); sb.Append('"').Append(f.Name).Append(pretty ? "\": " : "\":");
                WriteValue(sb, v, f.FieldType, pretty, depth + 1);
            }
            if (!first) Indent(sb, pretty, depth);
            sb.Append('}');
        }
        static bool Writable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray && Writable(t.GetElementType()) ||
            t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Writable(t.GetGenericArguments()[0]) ||
            t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int depth)
        {
            switch (v)
            {
                case null when type == typeof(string): sb.Append("\"\""); return;
                case null when typeof(Object).IsAssignableFrom(type): sb.Append("{\"instanceID\":0}"); return;
                case null when typeof(IList).IsAssignableFrom(type): sb.Append("[]"); return;
                case null: WriteObject(sb, Activator.CreateInstance(type), pretty, depth); return;
                case string s: sb.Append('"').Append(Escape(s)).Append('"'); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case float f: sb.Append(Number(f)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Enum e: sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture)); return;
                case Object o: sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}'); return;
                case IList list:
                    sb.Append('['); var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); Indent(sb, pretty, depth + 1); WriteValue(sb, list[i], element, pretty, depth + 1); }
                    if (list.Count > 0) Indent(sb, pretty, depth);
                    sb.Append(']'); return;
            }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            WriteObject(sb, v, pretty, depth);
        }
        static string Number(float f) => float.IsNaN(f) ? "NaN" : float.IsPositiveInfinity(f) ? "Infinity" : float.IsNegativeInfinity(f) ? "-Infinity" : f.ToString("R", CultureInfo.InvariantCulture);
        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            return sb.ToString();
        }
    }
}
