// Stands in for the Steam client API (Steamworks): SteamAPI, the client's start, callback pump and
// stop. Init starts a stand-in client for the local user (see StandInClient); RunCallbacks reads
// the P2P packets that arrived and raises the queued callback records in the order they were posted.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            return StandInClient.Start();
        }

        public static void RunCallbacks()
        {
            if (!StandInClient.Running)
                return;
            StandInP2P.Pump();
            StandInClient.DispatchPosted();
        }

        public static void Shutdown()
        {
            StandInClient.Stop();
        }
    }
}
