// Stands in for the Steam client API (Steamworks): the id types. A CSteamID names a user or a
// lobby (0 is Nil, the invalid id); a CGameID names a game by its app id, which AppId_t carries.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID(0);

        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public bool IsValid() { return m_SteamID != 0; }

        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object other) { return other is CSteamID id && Equals(id); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint id) { m_AppId = id; }
    }

    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        public CGameID(ulong id) { m_GameID = id; }
        public CGameID(AppId_t app) { m_GameID = app.m_AppId; }

        public static explicit operator ulong(CGameID id) { return id.m_GameID; }
        public static bool operator ==(CGameID a, CGameID b) { return a.m_GameID == b.m_GameID; }
        public static bool operator !=(CGameID a, CGameID b) { return a.m_GameID != b.m_GameID; }
        public bool Equals(CGameID other) { return m_GameID == other.m_GameID; }
        public override bool Equals(object other) { return other is CGameID id && Equals(id); }
        public override int GetHashCode() { return m_GameID.GetHashCode(); }
        public override string ToString() { return m_GameID.ToString(); }
    }
}
