// Stand-in for UnityEngine's JsonUtility: JSON of an object's serialized fields, by Unity's rules.
// Fields: public or [SerializeField], not static, readonly or [NonSerialized], in declaration order
// (base class first). Types: numbers, bool, string, enums (as numbers), arrays and List<T> of those,
// nested [Serializable] classes and structs; others (dictionaries, engine objects...) are skipped.
// A null string is written as "", a null list as [], a null nested object as a default one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Nesting levels written before nested objects are left out (stops self-referencing types).
        const int MaxDepth = 10;

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            int i = 0;
            SkipSpace(json, ref i);
            if (Peek(json, i) != '{') throw Error(i, "JSON must represent an object type");
            object result = ReadObject(json, ref i, typeof(T));
            SkipSpace(json, ref i);
            if (i < json.Length) throw Error(i, "unexpected text after the object");
            return (T)result;
        }

        static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSupported(f.FieldType, true))
                        fields.Add(f);
            return fields;
        }

        static bool IsSupported(Type t, bool allowList)
        {
            if (t == typeof(string) || t == typeof(bool) || t.IsEnum || IsNumber(t)) return true;
            Type element = ElementType(t);
            if (element != null) return allowList && IsSupported(element, false);
            return IsSerializableObject(t);
        }

        static bool IsNumber(Type t)
        {
            TypeCode code = Type.GetTypeCode(t);
            return !t.IsEnum && code >= TypeCode.SByte && code <= TypeCode.Double;
        }

        // The element type of a one-dimensional array or a List<T>, else null.
        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool IsSerializableObject(Type t)
        {
            if (t.IsArray || t.IsInterface || t.IsAbstract || t.IsPointer || t.IsPrimitive || t.ContainsGenericParameters) return false;
            if ((t.Attributes & TypeAttributes.Serializable) == 0 || typeof(Object).IsAssignableFrom(t)) return false;
            string ns = t.Namespace ?? "";
            return ns != "System" && !ns.StartsWith("System.");
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return FormatterServices.GetUninitializedObject(t);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int level)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (level >= MaxDepth && IsSerializableObject(ElementType(f.FieldType) ?? f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, level + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, level + 1);
            }
            if (!first) NewLine(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int level)
        {
            Type element = ElementType(type);
            if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type.IsEnum) sb.Append(Convert.ToString(Convert.ChangeType(value, Enum.GetUnderlyingType(type)), CultureInfo.InvariantCulture));
            else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (IsNumber(type)) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (element != null)
            {
                sb.Append('[');
                int count = 0;
                if (value != null)
                    foreach (object item in (IList)value)
                    {
                        if (count++ > 0) sb.Append(',');
                        NewLine(sb, pretty, level + 1);
                        WriteValue(sb, item, element, pretty, level + 1);
                    }
                if (count > 0) NewLine(sb, pretty, level);
                sb.Append(']');
            }
            else WriteObject(sb, value ?? NewInstance(type), pretty, level);
        }

        static void NewLine(StringBuilder sb, bool pretty, int level)
        {
            if (pretty) sb.Append('\n').Append(' ', level * 4);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static object ReadObject(string s, ref int i, Type type)
        {
            object obj = NewInstance(type);
            var fields = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo f in SerializedFields(type)) fields[f.Name] = f;
            Expect(s, ref i, '{');
            SkipSpace(s, ref i);
            if (Peek(s, i) == '}') { i++; return obj; }
            while (true)
            {
                SkipSpace(s, ref i);
                string name = ReadString(s, ref i);
                Expect(s, ref i, ':');
                if (!fields.TryGetValue(name, out FieldInfo field)) SkipValue(s, ref i);
                else if (ReadValue(s, ref i, field.FieldType, out object value)) field.SetValue(obj, value);
                SkipSpace(s, ref i);
                if (Peek(s, i) != ',') break;
                i++;
            }
            Expect(s, ref i, '}');
            return obj;
        }

        // False for a JSON null where the type cannot hold one (the field keeps its value).
        static bool ReadValue(string s, ref int i, Type type, out object value)
        {
            SkipSpace(s, ref i);
            Type element = ElementType(type);
            value = null;
            if (Peek(s, i) == 'n')
            {
                int at = i;
                if (ReadWord(s, ref i) != "null") throw Error(at, "unknown word");
                return !type.IsValueType;
            }
            if (type == typeof(string)) value = ReadString(s, ref i);
            else if (type == typeof(bool))
            {
                int at = i;
                string word = ReadWord(s, ref i);
                if (word != "true" && word != "false") throw Error(at, "expected true or false");
                value = word == "true";
            }
            else if (type.IsEnum) value = Enum.ToObject(type, ReadNumber(s, ref i, Enum.GetUnderlyingType(type)));
            else if (IsNumber(type)) value = ReadNumber(s, ref i, type);
            else if (element != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                Expect(s, ref i, '[');
                SkipSpace(s, ref i);
                if (Peek(s, i) == ']') i++;
                else
                {
                    while (true)
                    {
                        list.Add(ReadValue(s, ref i, element, out object item) ? item : element.IsValueType ? NewInstance(element) : null);
                        SkipSpace(s, ref i);
                        if (Peek(s, i) != ',') break;
                        i++;
                    }
                    Expect(s, ref i, ']');
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    value = array;
                }
                else value = list;
            }
            else value = ReadObject(s, ref i, type);
            return true;
        }

        static object ReadNumber(string s, ref int i, Type type)
        {
            int at = i;
            string word = ReadWord(s, ref i);
            if (type == typeof(float) && float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            if (type == typeof(double) && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            if (type != typeof(float) && type != typeof(double) && decimal.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal m))
            {
                try { return Convert.ChangeType(decimal.Truncate(m), type, CultureInfo.InvariantCulture); }
                catch (OverflowException) { throw Error(at, "number out of range for " + type.Name); }
            }
            throw Error(at, "expected a number");
        }

        static void SkipValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            char c = Peek(s, i);
            if (c == '"') { ReadString(s, ref i); return; }
            if (c != '{' && c != '[')
            {
                if (ReadWord(s, ref i).Length == 0) throw Error(i, "expected a value");
                return;
            }
            char close = c == '{' ? '}' : ']';
            i++;
            SkipSpace(s, ref i);
            if (Peek(s, i) == close) { i++; return; }
            while (true)
            {
                if (c == '{')
                {
                    SkipSpace(s, ref i);
                    ReadString(s, ref i);
                    Expect(s, ref i, ':');
                }
                SkipValue(s, ref i);
                SkipSpace(s, ref i);
                if (Peek(s, i) != ',') break;
                i++;
            }
            Expect(s, ref i, close);
        }

        static string ReadString(string s, ref int i)
        {
            if (Peek(s, i) != '"') throw Error(i, "expected a string");
            var sb = new StringBuilder();
            i++;
            while (true)
            {
                if (i >= s.Length) throw Error(i, "unterminated string");
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) throw Error(i, "unterminated string");
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                            throw Error(i, "bad \\u escape");
                        sb.Append((char)code);
                        i += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }

        // A bare token: a number, true, false, null (and NaN/Infinity as floats are written).
        static string ReadWord(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.')) i++;
            return s.Substring(start, i - start);
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        static char Peek(string s, int i) { return i < s.Length ? s[i] : '\0'; }

        static void Expect(string s, ref int i, char c)
        {
            SkipSpace(s, ref i);
            if (Peek(s, i) != c) throw Error(i, "expected '" + c + "'");
            i++;
        }

        static ArgumentException Error(int position, string what)
        {
            return new ArgumentException("JSON parse error at position " + position + ": " + what);
        }
    }
}
