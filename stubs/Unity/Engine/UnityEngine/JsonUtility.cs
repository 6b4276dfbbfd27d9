// Stand-in for Unity's JsonUtility with Unity's rules: public and [SerializeField] fields (no properties), nested [Serializable] types, arrays, List<T>, enums as ints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0, 0);
            return sb.ToString();
        }
        static void Indent(StringBuilder sb, bool pretty, int level) { if (pretty) sb.Append('\n').Append(' ', level * 4); }
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int level, int depth)
        {
            sb.Append('{'); bool first = true;
            foreach (var f in Serial.Fields(obj.GetType()))
            {
                if (!first) sb.Append(','); first = false;
                Indent(sb, pretty, level + 1);
                WriteString(sb, f.Name); sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1, depth + 1);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }
        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int level, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}'); return; }
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(Num(((float)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (t == typeof(double)) { sb.Append(Num(((double)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (t == typeof(char)) { sb.Append((int)(char)v); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            var elem = Serial.ElementType(t);
            if (elem != null)
            {
                sb.Append('['); bool first = true;
                if (v != null) foreach (var e in (IEnumerable)v)
                    {
                        if (!first) sb.Append(','); first = false;
                        Indent(sb, pretty, level + 1); WriteValue(sb, e, elem, pretty, level + 1, depth + 1);
                    }
                if (!first) Indent(sb, pretty, level);
                sb.Append(']'); return;
            }
            if (v == null && depth < 10) v = Serial.New(t);
            if (v == null) { sb.Append("{}"); return; }
            WriteObject(sb, v, pretty, level, depth);
        }
        static string Num(string s) => s.Contains('E') || s.Contains('.') || s.Contains('N') || s.Contains('I') ? s.Replace("E+", "e+").Replace("E-", "e-") : s + ".0";
        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default: if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            sb.Append('"');
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Serial.New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            // A root that is an array or a plain value leaves the target unchanged in this stub,
            // whereas Unity's JsonUtility throws an ArgumentException saying the JSON must
            // represent an object type.
            using (doc) if (doc.RootElement.ValueKind == JsonValueKind.Object) Fill(objectToOverwrite, doc.RootElement);
        }
        static void Fill(object target, JsonElement e)
        {
            foreach (var f in Serial.Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var p) && Read(p, f.FieldType, f.GetValue(target), out var v)) f.SetValue(target, v);
        }
        static bool Read(JsonElement e, Type t, object existing, out object v)
        {
            v = null;
            try
            {
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t == typeof(string)) { v = e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? "" : e.GetRawText(); return true; }
                if (t == typeof(bool)) { v = e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0; return e.ValueKind is JsonValueKind.True or JsonValueKind.False or JsonValueKind.Number; }
                if (t.IsEnum || t.IsPrimitive)
                {
                    double d;
                    if (e.ValueKind == JsonValueKind.Number) d = e.GetDouble();
                    else if (e.ValueKind == JsonValueKind.String && t.IsEnum && Enum.TryParse(t, e.GetString(), true, out var en)) { v = en; return true; }
                    else if (e.ValueKind == JsonValueKind.String && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                    else return false;
                    if (t.IsEnum) { v = Enum.ToObject(t, (long)d); return true; }
                    if (t == typeof(long) && e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var l)) { v = l; return true; }
                    if (t == typeof(ulong) && e.ValueKind == JsonValueKind.Number && e.TryGetUInt64(out var ul)) { v = ul; return true; }
                    v = t == typeof(float) || t == typeof(double) ? Convert.ChangeType(d, t, CultureInfo.InvariantCulture) : Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
                    return true;
                }
                var elem = Serial.ElementType(t);
                if (elem != null)
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                    foreach (var item in e.EnumerateArray()) list.Add(Read(item, elem, null, out var iv) ? iv : Default(elem));
                    if (t.IsArray) { var a = Array.CreateInstance(elem, list.Count); list.CopyTo(a, 0); v = a; } else v = list;
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object) return false;
                v = existing ?? Serial.New(t);
                Fill(v, e);
                return true;
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException or InvalidOperationException) { return false; }
        }
        static object Default(Type t) => t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) ? "" : null;
    }
}
