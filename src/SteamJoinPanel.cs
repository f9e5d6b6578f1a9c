/*
 * Shows a Unity UI panel that lists Steam friends who are running this game in a lobby, with one
 * join button per friend. Update calls Refresh at most every five seconds. Refresh destroys the
 * previous buttons and clones the template for each qualifying friend. Clicking a button switches
 * the context to client mode, shows the connecting panel and connects to that friend. The Steam
 * callbacks registered in Start log lobby events, and the list handler also collects lobby IDs and
 * requests their data.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SteamJoinPanel : MonoBehaviour
{
    public Button ButtonTemplate;
    public TanxScreenStart TanxScreenStart;
    public Text FriendsPlayingTitle;

    protected Callback<LobbyMatchList_t> Callback_lobbyList;
    protected Callback<LobbyEnter_t> Callback_lobbyEnter;
    protected Callback<LobbyDataUpdate_t> Callback_lobbyInfo;

    private ulong current_lobbyID;
    private List<CSteamID> lobbyIDS;
    private List<Button> JoinButtons = new List<Button>();
    /// <summary>
    /// Starting at float.MinValue makes the difference in Update huge, so the first frame refreshes
    /// at once.
    /// </summary>
    private float lastRefresh = float.MinValue;

    private void Start()
    {
        lobbyIDS = new List<CSteamID>();

        Callback_lobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbiesList);
        Callback_lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        Callback_lobbyInfo = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyInfo);

        Debug.Log(SteamAPI.Init());
    }

    private void Refresh()
    {
        lastRefresh = Time.time;

        int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

        // Old buttons are destroyed and forgotten first, so repeated refreshes don't stack
        // duplicates.
        foreach (var button in JoinButtons)
        {
            Destroy(button.gameObject);
        }
        JoinButtons.Clear();

        int JoinButtonCount = 0;
       
        FriendGameInfo_t friendGameInfo;
        for (int i = 0; i < count ; i++)
        {
            var steamIDFriend = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);

            // A friend qualifies only when in a game whose ID matches this app's ID and while
            // holding a valid lobby.
            if (SteamFriends.GetFriendGamePlayed(steamIDFriend, out friendGameInfo) && friendGameInfo.m_gameID == new CGameID(GlobalSettings.SteamAppId) && friendGameInfo.m_steamIDLobby.IsValid())
            {
                var button = Instantiate(ButtonTemplate);
                var buttonText = "Join " + SteamFriends.GetFriendPersonaName(steamIDFriend);
                button.name = buttonText;
                button.GetComponentInChildren<Text>().text = buttonText;
                button.transform.SetParent(transform, false);
                // Each new button goes to sibling index 1, just after the panel's first child, so
                // it pushes earlier buttons down and friends appear in reverse loop order.
                button.transform.SetSiblingIndex(1);
                // The lambda captures steamIDFriend, declared inside the loop, so each button
                // connects to its own friend's Steam ID.
                button.onClick.AddListener(() =>
                {
                    TanxScreenStart.tanxContext.ConnectionType = PELDADOR.Networking2.ConnectionType.Client;
                    TanxScreenStart.ShowConnectingPanel();
                    TanxScreenStart.tanxContext.SteamConnectToServer(steamIDFriend);
                });
                button.gameObject.SetActive(true);
                JoinButtons.Add(button);
                JoinButtonCount++;
            }
        }

        FriendsPlayingTitle.text = "Friends Playing (" + JoinButtonCount + " found)";
        LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
    }

    void Update()
    {
        if (Time.time - lastRefresh > 5f)
        {
            Refresh();
        }
    }

    void OnGetLobbiesList(LobbyMatchList_t result)
    {
        Debug.Log("Found " + result.m_nLobbiesMatching + " lobbies!");

        // m_nLobbiesMatching bounds the valid indexes for GetLobbyByIndex; each found lobby's data
        // is then requested, which later raises OnGetLobbyInfo.
        for (int i = 0; i < result.m_nLobbiesMatching; i++)
        {
            CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
            lobbyIDS.Add(lobbyID);
            SteamMatchmaking.RequestLobbyData(lobbyID);
        }
    }

    void OnGetLobbyInfo(LobbyDataUpdate_t result)
    {
        Debug.Log("Lobby :: " + result.m_ulSteamIDLobby);
        Debug.Log("Lobby :: " + SteamMatchmaking.GetLobbyData(new CSteamID(result.m_ulSteamIDLobby), "name"));
    }

    void OnLobbyEntered(LobbyEnter_t result)
    {
        Debug.Log("Joined Lobby " + result.m_ulSteamIDLobby);

        string gameOwner = SteamMatchmaking.GetLobbyData(new CSteamID(result.m_ulSteamIDLobby), "id");

        Debug.Log("Game Owner: " + gameOwner);
    }
}
