// Stand-in for UnityEngine's PlayerPrefs: typed settings kept in Application.persistentDataPath/PlayerPrefs.txt,
// one "type<TAB>key<TAB>value" line each, read on first use and written on every Set.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        public static bool HasKey(string key) { return Prefs().ContainsKey(key); }

        public static int GetInt(string key) { return Prefs().TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static float GetFloat(string key) { return Prefs().TryGetValue(key, out object v) && v is float f ? f : 0f; }
        public static string GetString(string key) { return Prefs().TryGetValue(key, out object v) && v is string s ? s : ""; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        // Loaded again when the data folder changes (a test or host pointing it elsewhere).
        static Dictionary<string, object> Prefs()
        {
            string path = FilePath;
            if (prefs != null && loadedFrom == path) return prefs;
            prefs = new Dictionary<string, object>();
            loadedFrom = path;
            if (!File.Exists(path)) return prefs;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "int":
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) prefs[key] = i;
                        break;
                    case "float":
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) prefs[key] = f;
                        break;
                    case "string":
                        prefs[key] = value;
                        break;
                }
            }
            return prefs;
        }

        static void Set(string key, object value)
        {
            Prefs()[key] = value;
            var sb = new StringBuilder();
            foreach (var pair in prefs)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                string text = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                    : pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(loadedFrom, sb.ToString());
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
