// Stands in for the Steam client API (Steamworks): SteamUserStats, the local user's int stats and
// achievements, kept in stats/<id>.txt of the stand-in folder (see StandInClient). RequestCurrentStats
// loads them and raises UserStatsReceived_t; Get/Set work on the loaded copy; StoreStats writes it
// and raises UserStatsStored_t, then UserAchievementStored_t for each achievement set since the last
// store. Every achievement name counts as registered; its display attributes come from
// achievements.txt in the folder, else the name is the API name and other attributes are empty.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private const string StatPrefix = "stat.", AchievementPrefix = "ach.";

        private static bool loaded;
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly HashSet<string> achieved = new HashSet<string>();
        private static readonly List<string> newlyAchieved = new List<string>();
        private static Dictionary<string, string> attributes = new Dictionary<string, string>();

        private static string StatsPath
        {
            get { return Path.Combine(StandInClient.Folder, "stats", StandInClient.Me.Id.ToString(CultureInfo.InvariantCulture) + ".txt"); }
        }

        internal static void Unload()
        {
            loaded = false;
            stats.Clear();
            achieved.Clear();
            newlyAchieved.Clear();
        }

        public static bool RequestCurrentStats()
        {
            if (!StandInClient.Running)
                return false;
            bool ok = Load();
            StandInClient.Post(new UserStatsReceived_t
            {
                m_nGameID = StandInClient.GameId,
                m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail,
            });
            return true;
        }

        private static bool Load()
        {
            Unload();
            string path = StatsPath;
            var pairs = File.Exists(path) ? StandInClient.ReadPairs(path) : new Dictionary<string, string>();
            if (pairs == null)
                return false;
            foreach (var pair in pairs)
            {
                int value;
                if (pair.Key.StartsWith(StatPrefix, System.StringComparison.Ordinal) && int.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    stats[pair.Key.Substring(StatPrefix.Length)] = value;
                else if (pair.Key.StartsWith(AchievementPrefix, System.StringComparison.Ordinal) && pair.Value == "1")
                    achieved.Add(pair.Key.Substring(AchievementPrefix.Length));
            }
            attributes = StandInClient.ReadPairs(Path.Combine(StandInClient.Folder, "achievements.txt")) ?? new Dictionary<string, string>();
            loaded = true;
            return true;
        }

        private static void Save()
        {
            StandInClient.WritePairs(StatsPath,
                stats.OrderBy(s => s.Key).Select(s => new KeyValuePair<string, string>(StatPrefix + s.Key, s.Value.ToString(CultureInfo.InvariantCulture)))
                .Concat(achieved.OrderBy(a => a).Select(a => new KeyValuePair<string, string>(AchievementPrefix + a, "1"))));
        }

        private static bool Ready(string name)
        {
            return StandInClient.Running && loaded && !string.IsNullOrEmpty(name);
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!Ready(pchName))
                return false;
            stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!Ready(pchName))
                return false;
            stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Ready(pchName) && achieved.Contains(pchName);
            return Ready(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            if (!Ready(pchName))
                return false;
            if (achieved.Add(pchName))
                newlyAchieved.Add(pchName);
            return true;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            if (!Ready(pchName) || string.IsNullOrEmpty(pchKey))
                return "";
            string value;
            if (attributes.TryGetValue(pchName + "." + pchKey, out value))
                return value;
            return pchKey == "name" ? pchName : "";
        }

        public static bool StoreStats()
        {
            if (!StandInClient.Running || !loaded)
                return false;
            Save();
            ulong game = StandInClient.GameId;
            StandInClient.Post(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
            foreach (var name in newlyAchieved)
                StandInClient.Post(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = name });
            newlyAchieved.Clear();
            return true;
        }

        /// <summary>Clears the stored stats (and the achievements too when asked) at once.</summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!StandInClient.Running || (!loaded && !Load()))
                return false;
            stats.Clear();
            if (bAchievementsToo)
            {
                achieved.Clear();
                newlyAchieved.Clear();
            }
            Save();
            return true;
        }
    }
}
