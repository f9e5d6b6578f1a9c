// Stands in for the Steam client API (Steamworks): SteamUtils, the running game's app id
// (STEAM_STANDIN_APPID, see StandInClient); 0 while the client does not run.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(StandInClient.Running ? StandInClient.Me.AppId : 0);
        }
    }
}
