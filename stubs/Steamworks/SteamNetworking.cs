// Stands in for the Steam client API (Steamworks): SteamNetworking's P2P packets between the
// stand-in users of this machine (the transport is StandInP2P). Sending is immediate; a packet
// read into a buffer that is too small is cut to the buffer and reports its whole size.
using System;

namespace Steamworks
{
    public static class SteamNetworking
    {
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            return StandInClient.Running && StandInP2P.Send(steamIDRemote.m_SteamID, pubData, cubData, nChannel);
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            var packet = StandInClient.Running ? StandInP2P.Peek(nChannel) : null;
            pcubMsgSize = packet == null ? 0 : (uint)packet.Data.Length;
            return packet != null;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            var packet = StandInClient.Running ? StandInP2P.Take(nChannel) : null;
            pcubMsgSize = 0;
            psteamIDRemote = CSteamID.Nil;
            if (packet == null)
                return false;
            Buffer.BlockCopy(packet.Data, 0, pubDest, 0, (int)Math.Min(cubDest, (uint)packet.Data.Length));
            pcubMsgSize = (uint)packet.Data.Length;
            psteamIDRemote = new CSteamID(packet.From);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return StandInClient.Running && StandInP2P.Accept(steamIDRemote.m_SteamID);
        }

        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return StandInClient.Running && StandInP2P.CloseSession(steamIDRemote.m_SteamID);
        }
    }
}
