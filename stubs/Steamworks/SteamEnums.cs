// Stands in for the Steam client API (Steamworks): the enumerations the game reads or passes, with
// the values Steam gives them.
namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8,
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
    }

    [System.Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum EP2PSend
    {
        k_EP2PSendReliable = 2,
    }

    public enum EP2PSessionError
    {
        k_EP2PSessionErrorDestinationNotLoggedIn = 3,
        k_EP2PSessionErrorTimeout = 4,
    }
}
