// Stands in for the Steam client API (Steamworks): the running client behind the Steam* classes.
// Settings (environment variables): STEAM_STANDIN_ID the local user's id (default
// 76561190000000001), STEAM_STANDIN_NAME the user's name (default "Player"), STEAM_STANDIN_APPID
// the running game's app id (default 778840, the id the game looks for in its friends' games),
// STEAM_STANDIN_DIR the folder shared by the stand-in users of this machine (default
// <temp>/steam-standin). Each running user has users/<id>.txt there (id, name, process, P2P port,
// app, lobby and lobby data); every user on the machine is a friend of every other one. Stats and
// achievements are kept in stats/<id>.txt; achievements.txt may hold display attributes
// (lines API_NAME.name=... and API_NAME.desc=...). Files are lines of key=value.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
    internal class StandInUser
    {
        public ulong Id;
        public string Name = "";
        public int ProcessId;
        public int Port;
        public uint AppId;
        public ulong Lobby;
        public Dictionary<string, string> LobbyData = new Dictionary<string, string>();

        public bool Alive
        {
            get
            {
                try { using (var process = Process.GetProcessById(ProcessId)) return !process.HasExited; }
                catch (Exception) { return false; }
            }
        }
    }

    internal static class StandInClient
    {
        public static bool Running { get; private set; }
        public static StandInUser Me;
        public static string Folder;
        /// <summary>Raised when the client stops: the callback registrations end with it.</summary>
        public static event Action Stopped;

        private static readonly Queue<Action> posted = new Queue<Action>();
        private static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
        private static bool exitHooked;
        private static ushort lobbyCounter;

        public static ulong GameId { get { return (ulong)new CGameID(new AppId_t(Me.AppId)); } }

        public static bool Start()
        {
            if (Running)
                return true;
            ulong id;
            if (!ulong.TryParse(Setting("STEAM_STANDIN_ID"), NumberStyles.None, CultureInfo.InvariantCulture, out id) || id == 0)
                id = 76561190000000001;
            uint app;
            if (!uint.TryParse(Setting("STEAM_STANDIN_APPID"), NumberStyles.None, CultureInfo.InvariantCulture, out app))
                app = 778840;
            Folder = Path.GetFullPath(Setting("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-standin"));
            Directory.CreateDirectory(Path.Combine(Folder, "users"));
            Directory.CreateDirectory(Path.Combine(Folder, "stats"));

            int processId;
            using (var process = Process.GetCurrentProcess()) processId = process.Id;
            var same = ReadUser(id);
            if (same != null && same.ProcessId != processId && same.Alive)
                return false; // this user already runs a game on this machine

            Me = new StandInUser { Id = id, Name = Setting("STEAM_STANDIN_NAME") ?? "Player", ProcessId = processId, AppId = app };
            Me.Port = StandInP2P.Open();
            Running = true;
            WriteMe();
            if (!exitHooked)
            {
                exitHooked = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
            }
            return true;
        }

        public static void Stop()
        {
            if (!Running)
                return;
            Running = false;
            StandInP2P.Close();
            SteamUserStats.Unload();
            lock (posted) posted.Clear();
            names.Clear();
            Stopped?.Invoke();
            try { File.Delete(UserPath(Me.Id)); } catch (IOException) { }
        }

        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static void Post<T>(T record) where T : struct
        {
            lock (posted) posted.Enqueue(() => Callback<T>.Dispatch(record));
        }

        /// <summary>Raises the records posted before this call; those that handlers post wait for the next one.</summary>
        public static void DispatchPosted()
        {
            int count;
            lock (posted) count = posted.Count;
            for (; count > 0; count--)
            {
                Action raise;
                lock (posted)
                {
                    if (posted.Count == 0)
                        return;
                    raise = posted.Dequeue();
                }
                raise();
            }
        }

        public static ulong NewLobbyId()
        {
            if (++lobbyCounter == 0)
                lobbyCounter = 1;
            return (0x0186UL << 48) | ((Me.Id & 0xFFFFUL) << 32) | ((ulong)(Me.ProcessId & 0xFFFF) << 16) | lobbyCounter;
        }

        // ---- the users of this machine

        private static string UserPath(ulong id) { return Path.Combine(Folder, "users", id.ToString(CultureInfo.InvariantCulture) + ".txt"); }

        public static void WriteMe()
        {
            var pairs = new List<KeyValuePair<string, string>>
            {
                Pair("id", Me.Id), Pair("name", Me.Name), Pair("pid", Me.ProcessId), Pair("port", Me.Port),
                Pair("app", Me.AppId), Pair("lobby", Me.Lobby),
            };
            pairs.AddRange(Me.LobbyData.Select(d => new KeyValuePair<string, string>("data." + d.Key, d.Value)));
            WritePairs(UserPath(Me.Id), pairs);
        }

        private static KeyValuePair<string, string> Pair(string key, object value)
        {
            return new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public static StandInUser ReadUser(ulong id)
        {
            return ReadUserFile(UserPath(id));
        }

        private static StandInUser ReadUserFile(string path)
        {
            var pairs = ReadPairs(path);
            string text;
            var user = new StandInUser();
            if (pairs == null || !pairs.TryGetValue("id", out text) || !ulong.TryParse(text, out user.Id))
                return null;
            user.Name = pairs.TryGetValue("name", out text) ? text : "";
            if (pairs.TryGetValue("pid", out text)) int.TryParse(text, out user.ProcessId);
            if (pairs.TryGetValue("port", out text)) int.TryParse(text, out user.Port);
            if (pairs.TryGetValue("app", out text)) uint.TryParse(text, out user.AppId);
            if (pairs.TryGetValue("lobby", out text)) ulong.TryParse(text, out user.Lobby);
            foreach (var pair in pairs.Where(p => p.Key.StartsWith("data.", StringComparison.Ordinal)))
                user.LobbyData[pair.Key.Substring(5)] = pair.Value;
            lock (names) names[user.Id] = user.Name;
            return user;
        }

        /// <summary>The other users running a game on this machine, by id.</summary>
        public static List<StandInUser> Friends()
        {
            return Directory.GetFiles(Path.Combine(Folder, "users"), "*.txt")
                .Select(ReadUserFile)
                .Where(u => u != null && u.Id != Me.Id && u.Alive)
                .OrderBy(u => u.Id)
                .ToList();
        }

        /// <summary>A user's name, remembered once seen, so a user who has left keeps it.</summary>
        public static string NameOf(ulong id)
        {
            if (id == Me.Id)
                return Me.Name;
            string name;
            lock (names)
                if (names.TryGetValue(id, out name))
                    return name;
            var user = ReadUser(id);
            return user != null ? user.Name : "[unknown]";
        }

        // ---- key=value files

        public static Dictionary<string, string> ReadPairs(string path)
        {
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
            var pairs = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    pairs[Unescape(line.Substring(0, split))] = Unescape(line.Substring(split + 1));
            }
            return pairs;
        }

        /// <summary>Writes a new file and then puts it in place, so a reader sees the old or the new one whole.</summary>
        public static void WritePairs(string path, IEnumerable<KeyValuePair<string, string>> pairs)
        {
            string temp = path + "." + Me.ProcessId + ".tmp";
            File.WriteAllLines(temp, pairs.Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("=", "\\e").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    c = text[++i];
                    c = c == 'e' ? '=' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }
}
