/*
 * Drives one local player's lobby and in-game flow on top of the shared networked state held in
 * tanxContext. Update keeps calling Load until one-time setup has run. After that, each frame it
 * handles chat keys, runs UpdateState and runs the cheat keys. UpdateState drives the lobby menus
 * when GameState is 0, and the camera, HUD and round-end detection when it is 1. On the server,
 * StartGame builds the map and players, and SpawnWave adds enemies. When a round ends,
 * WaitThenSwitchState either starts the next wave or calls ReturnToLobby, which uses ClearGame to
 * tear the round down. GameStateChanged reacts on every peer when GameState flips. Map progress is
 * kept as an int triple [difficulty, planet, waveset] in PlayerInfo.LastUnlockedMap, which
 * CheckMapUnlockedStatus reads and UnlockNextMap advances.
 */
using PELDADOR.Networking2;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class TanxController : MonoBehaviour
{
    /// <summary>
    /// Start fills EventSys with FindObjectOfType. UpdateChatMessages then uses it to give focus
    /// back to the lobby chat input field after a message is sent with Enter.
    /// </summary>
    [Header("Camera Positioning")]
    public EventSystem EventSys;
    /// <summary>
    /// Set to false whenever a game starts or is joined in progress. UpdateState then snaps the
    /// camera rig to the player once and sets it to true, and from then on LateUpdate eases the rig
    /// toward its target.
    /// </summary>
    public bool camInitialized;
    /// <summary>
    /// The camera rig sits camY units up and camZ units behind the tracked object on z. For
    /// example, a target at (5, 0, 3) puts the rig at (5, 20, -7.5).
    /// </summary>
    public float camY = 20.0f;
    public float camZ = 10.5f;
    /// <summary>
    /// StartGame clears this. SpawnWave sets it once enemies exist, and brawl sets it at once. The
    /// server's round-end check in UpdateState requires it, so a map that has no enemies yet is not
    /// read as a cleared wave.
    /// </summary>
    public bool roundBegun = false;

    /// <summary>
    /// Mode 1 is brawl; UpdateState titles mode 0 as campaign.
    /// </summary>
    public bool BrawlMode => tanxContext.CurrentGameMode.Value == 1;

    public TanxContext tanxContext;

    /// <summary>
    /// Returns null when there is no local PlayerInfo, when the stored index is -1 or past the end
    /// of AvailableAvatars, or when that slot holds no entry.
    /// </summary>
    public AvatarInstance SelectedAvatar
    {
        get
        {
            if (MyPlayerInfo == null)
                return null;
            if (MyPlayerInfo.SelectedAvatarIndex.Value >= MyPlayerInfo.AvailableAvatars.Count.Value ||
                MyPlayerInfo.SelectedAvatarIndex.Value == -1)
            {
                return null;
            }

            if (MyPlayerInfo.AvailableAvatars[MyPlayerInfo.SelectedAvatarIndex.Value] == null)
                return null;
            else
                return MyPlayerInfo.AvailableAvatars[MyPlayerInfo.SelectedAvatarIndex.Value].Value;
        }
    }

    /// <summary>
    /// An entry of -1 in EquippedCoreIndexes marks an empty slot and gives null. Any other value
    /// indexes AvailableCores. MyPlayerInfo must be non-null, and index must be a valid slot.
    /// </summary>
    public CoreInstance GetEquippedCore(int index)
    {
        if (MyPlayerInfo.EquippedCoreIndexes[index].Value == -1)
            return null;
        else
            return MyPlayerInfo.AvailableCores[MyPlayerInfo.EquippedCoreIndexes[index].Value].Value;
    }
    private Transform cameraTrackedObject;
    private bool CoresInitialized;
    public GameObject healthbar;
    /// <summary>
    /// Maps team id to whether any object on that team has health above zero. The server clears and
    /// rebuilds it every in-game frame in UpdateState. It starts with room for 30 teams.
    /// </summary>
    private Dictionary<int, bool> aliveDictionary = new Dictionary<int, bool>(30);

    /// <summary>
    /// Compares the planet element first and the waveset element second; map[0], the difficulty, is
    /// never compared. With an unlocked triple of {0,2,3}: {_,1,7} gives true (lower planet),
    /// {_,2,3} gives true, {_,2,4} gives false and {_,3,0} gives false. The UnlockAllMaps setting
    /// skips the comparison entirely.
    /// </summary>
    public static bool CheckMapUnlockedStatus(PlayerInfo info, int[] map)
    {
        if(GlobalSettings.Instance.UnlockAllMaps)
            return true;
        // Copies the three networked values into a plain array so the comparisons below read
        // stable ints.
        var highestMap = new int[]
        {
            info.LastUnlockedMap[0].Value,
            info.LastUnlockedMap[1].Value,
            info.LastUnlockedMap[2].Value
        };

        //Our world is higher than the unlocked world
        if (map[1] > highestMap[1])
            return false;

        //Our world is lower than the unlocked world
        if (map[1] < highestMap[1])
            return true;

        //If our waveset is higher, return false
        if (map[2] > highestMap[2])
            return false;

        return true;
    }

    /// <summary>
    /// Reads the current frontier from PlayerInfos[0] and writes the advanced triple into every
    /// PlayerInfo, so all players share the first player's progress.
    /// </summary>
    public void UnlockNextMap()
    {
        var highestMap = new int[3];

        for (int i = 0; i < 3; i++)
        {
            highestMap[i] = tanxContext.PlayerInfos[0].Value.LastUnlockedMap[i].Value;
        }

        int[] newHighest;

        //Move to the next map, or to the first map of the next planet after the last one (7)
        if (highestMap[2] < 7)
        {
            // For example, {1,2,3} becomes {1,2,4}, and {1,2,7} falls to the branch below and
            // becomes {1,3,0}.
            newHighest = new int[] { highestMap[0], highestMap[1], highestMap[2] + 1 };
        }
        else
        {
            newHighest = new int[] { highestMap[0], highestMap[1] + 1, 0 };
        }

        //If the new planet index is higher than the number of planets, skip
        if (newHighest[1] >= MapHolder.instance.planets.Length)
            return;

        // Only reached when the new planet exists, so finishing the last planet's last waveset
        // leaves the stored progress unchanged.
        foreach (var info in tanxContext.PlayerInfos)
        {
            for (int i = 0; i < newHighest.Length; i++)
            {
                info.Value.LastUnlockedMap[i].Value = newHighest[i];
            }
        }
    }

    /// <summary>
    /// Both arrays are indexed by action slot. EquipCore, UnequipCore and InitializeCoreInfo always
    /// update the two together, so the core selector and the loadout view show the same cores.
    /// </summary>
    [Header("Core Selector")]
    public Button[] selectedCoreButtons;
    public Button[] loadoutSelectedCoreButtons;
    public GameObject coreBtnPrefab;
    public UIButtonExtended SellCoreBtn;
    public Text SellCorePrice;

    [Header("Map Selector")]
    public Transform mapBtnHolder;
    public GameObject mapBtnPrefab;
    public Text mapName;
    public Image mapThumbnail;
    public GameObject mapLocked;
    public Text lockedText;
    public Button planetForward;
    public Button planetBackward;
    public Button brawlForward;
    public Button brawlBackward;
    public Button mapSelectBtn;
    public Button backToPlanetSelectBtn;
    public Sprite disabledMapBtn;
    public Sprite enabledMapBtn;

    [Header("Avatar Selector")]
    public AvatarButton AvatarButton;
    public GameObject avatarBtnPrefab;
    public Transform squadHolder;
    public Button ChangeAvatarButton;
    public UIButtonExtended SellAvatarBtn;
    public Text SellAvatarPrice;
    /// <summary>
    /// MapIndex runs 0–7 and covers two maps of four wavesets each: 0–3 select a waveset of
    /// Maps[0], and 4–7 select one of Maps[1] after subtracting 4. For example, MapIndex 6 gives
    /// waveset 2 of the second map. This matches the j * 4 + i layout of the map buttons.
    /// </summary>
    public int WaveSetIndex
    {
        get
        {
            if(tanxContext.MapIndex.Value > 3)
                return tanxContext.MapIndex.Value - 4;
            return tanxContext.MapIndex.Value;
        }
    }
    /// <summary>
    /// Only wraps the serialized field below; SelectedAvatar reads MyPlayerInfo.SelectedAvatarIndex
    /// instead, not this value.
    /// </summary>
    public int SelectedAvatarIndex
    {
        get
        {
            return _SelectedAvatarIndex;
        }
        set
        {
            _SelectedAvatarIndex = value;
        }
    }
    [HideInInspector]
    public int _SelectedAvatarIndex;

    /// <summary>
    /// The map half follows the same MapIndex &gt; 3 split as WaveSetIndex, so map and
    /// CurrentWaveSet always agree.
    /// </summary>
    public Map map
    {
        get
        {
            if (TutorialInProgress)
            {
                return TrainingMap;
            }
            if (tanxContext.MapIndex.Value > 3)
            {
                return planet.Maps[1];
            }
            else
            {
                return planet.Maps[0];
            }
        }
    }

    /// <summary>
    /// Looked up from MapHolder on each access, so a change to PlanetIndex at once changes planet,
    /// map, CurrentWaveSet and CurrentWave.
    /// </summary>
    public Planet planet
    {
        get
        {
            return MapHolder.instance.planets[tanxContext.PlanetIndex.Value];
        }
    }

    public GameInputManager GameInputManager { get; set; }

    public GameObject CurrentMapObject;

    public bool TutorialInProgress => false;

    [Header("Misc")]
    public PlayerOverlayUI playerOverlayUI;
    public Button startGameButton;
    public Text messageText;

    public GameObject LoadoutScene;
    public bool UpdateLoadout;
    Texture2D loadoutImage;

    /// <summary>
    /// Both are resolved at access time from the current map, WaveSetIndex and CurrentWaveIndex;
    /// nothing is cached.
    /// </summary>
    public WaveSet CurrentWaveSet => map.WaveSets[WaveSetIndex];
    public Wave CurrentWave => map.WaveSets[WaveSetIndex].Waves[tanxContext.CurrentWaveIndex.Value];

    /// <summary>
    /// Load sets this to 0. It is cast to int as the first element of every map triple, and
    /// ReturnToLobby multiplies earned credits by Difficulty + 1.
    /// </summary>
    public float Difficulty { get; set; }

    public bool giveMaxExp = false;

    public AudioClip postGameMusic;
    public AudioClip bgMusic;

    public Color clipFullColor;
    public Color clipNotFullColor;
    public GameObject inGameBGCanvas;
    public Sprite AvatarTypeIcon;
    public Sprite ArtilleryTypeIcon;
    public Sprite HullTypeIcon;
    public Sprite TechTypeIcon;
    public Sprite UltimateTypeIcon;
    public GameObject upperNotification;
    public GameObject lowerNotification;
    /// <summary>
    /// Grows when GiveCreditsToAll runs in game with its bonus flag set. StartGame zeroes it on a
    /// fresh map, and ReturnToLobby turns it, plus bonusExp, into creditsEarned.
    /// </summary>
    public float totalMapExp;
    public float bonusExp;
    public Text ItemToSell;
    public Text ItemToSellCredits;
    public SimpleTutorial SimpleTutorial;
    public StoreScript StoreScript;
    public Fader fader;

    /// <summary>
    /// Latches the end of a round so the server's end check in UpdateState fires once per round.
    /// StartGame clears it as its last step.
    /// </summary>
    [HideInInspector]
    public bool roundComplete = false;
    [HideInInspector]
    public bool selectingCores = false;
    [HideInInspector]
    public bool changeTeam = false;

    /// <summary>
    /// Holds the pending round-end transition so that ExitToMainMenu can stop it before starting
    /// its own canceled transition.
    /// </summary>
    public Coroutine SwitchingStateCoroutine;

    public bool GameJustCompleted;

    public int EndlessStartLevel;

    public Map TrainingMap;

    public Camera guiCam;
    public List<Item> Items;
    public bool LootScreenActive;
    public Transform CenterDisplayPos;
    public LootChest LootChest;
    public BonusEventHolder BonusEventHolder;
    /// <summary>
    /// False while SpawnWave waits out the intro delay. In campaign, the round-end check does not
    /// run until this turns true.
    /// </summary>
    public bool waveSpawned;
    public bool PlayerLoadComplete;

    /// <summary>
    /// StartGame rebuilds this list on each fresh map. It holds the colliders whose
    /// CollisionMaterials include the map or boundary material.
    /// </summary>
    public List<Collider> CurrentMapObjects = new List<Collider>();

    public CollisionMaterial MapCollisionMat;

    /// <summary>
    /// ConnectionId is used directly as the index into PlayerInfos. The result is null when the
    /// context is missing, the id is negative or the list is not that long yet, so callers that run
    /// early must allow for null.
    /// </summary>
    public PlayerInfo MyPlayerInfo
    {
        get
        {
            if (tanxContext == null)
            {
                return null;
            }
            int id = tanxContext.ConnectionId;
            if (id < 0)
                return null;
            if (tanxContext == null || tanxContext.PlayerInfos == null || tanxContext.PlayerInfos.Count.Value <= id)
            {
                return null;
            }
            return tanxContext.PlayerInfos[id].Value;
        }
    }

    public GameObject _MyPlayerGameObject;
    /// <summary>
    /// Lazily finds and caches the first actor that is not AI and is Owned. Because the check uses
    /// Unity's object truth test, a destroyed cached object counts as missing and triggers a new
    /// search on the next access.
    /// </summary>
    public GameObject MyPlayerGameObject
    {
        get
        {
            if (!_MyPlayerGameObject)
            {
                for (int i = 0; i < tanxContext.AllPlayerObjects.Count.Value; i++)
                {
                    if (tanxContext.AllPlayerObjects[i] != null)
                    {
                        if (tanxContext.AllPlayerObjects[i].Value != null)
                        {
                            if (!tanxContext.AllPlayerObjects[i].Value.GetComponent<AI>() &&
                                tanxContext.AllPlayerObjects[i].Value.Owned)
                            {
                                _MyPlayerGameObject = tanxContext.AllPlayerObjects[i].Value.gameObject;
                                break;
                            }
                        }
                    }
                }
            }
            return _MyPlayerGameObject;
        }
    }

    /// <summary>
    /// Builds a new list on each access, adding null for each -1 entry so that list position equals
    /// slot index. InitializeCoreInfo relies on that.
    /// </summary>
    public List<CoreInstance> EquippedCoreInstances
    {
        get
        {
            var instances = new List<CoreInstance>();

            foreach (var index in MyPlayerInfo.EquippedCoreIndexes)
            {
                if (index.Value == -1)
                {
                    instances.Add(null);
                    continue;
                }

                instances.Add(MyPlayerInfo.AvailableCores[index.Value].Value);
            }

            return instances;
        }
    }

    public bool Loaded { get { return _loaded; } }
    private bool _loaded;
    /// <summary>
    /// Load adds frame time here and goes on only once about one second has built up while a
    /// PlayerInfo is available.
    /// </summary>
    private float loadDelay;

    /// <summary>
    /// Server only. Moves that would step below 0 or past the last planet are ignored. After the
    /// move it refreshes the arrows and lock text, then lets SelectPlanet choose the furthest
    /// unlocked map on the new planet.
    /// </summary>
    public void SwitchPlanet(int direction)
    {
        if (!tanxContext.IsServer)
            return;
        if (tanxContext.PlanetIndex.Value == 0 && direction < 0)
            return;

        if (tanxContext.PlanetIndex.Value == MapHolder.instance.planets.Length - 1 && direction > 0)
            return;

        int newIndex = tanxContext.PlanetIndex.Value + direction;

        tanxContext.PlanetIndex.Value = newIndex;
        RefreshPlanetInfo();

        SelectPlanet();
    }

    /// <summary>
    /// Server only. Walks the map buttons in MapIndex order and keeps the last unlocked one,
    /// stopping at the first locked one. Turning that toggle on fires the listener added in Load,
    /// which calls SelectMap. RefreshUnlockedMaps is then started by name through Invoke after 0.1
    /// s, so renaming that method breaks this call.
    /// </summary>
    public void SelectPlanet()
    {
        if (!tanxContext.IsServer)
            return;
        Toggle lastUnlockedMapToggle = null;
        bool leave = false;
        for (int j = 0; j < planet.Maps.Length; j++)
        {
            for (int i = 0; i < planet.Maps[j].WaveSets.Length; i++)
            {
                // When lockMaps is off, every map counts as unlocked.
                if (CheckMapUnlockedStatus(MyPlayerInfo, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, j * 4 + i)) || !lockMaps)
                {

                    lastUnlockedMapToggle = mapBtnHolder.GetChild(j * 4 + i).GetComponent<Toggle>();
                }
                else
                {
                    leave = true;
                    break;
                }
            }
            if (leave)
                break;
        }
        if (lastUnlockedMapToggle)
        {
            lastUnlockedMapToggle.isOn = true;
        }
        // The delayed call re-selects the highest unlocked button after the toggle group has
        // settled.
        Invoke("RefreshUnlockedMaps", 0.1f);
    }

    public static int[] CreateMapArray(int difficulty, int world, int waveset)
    {
        return new int[] { difficulty, world, waveset };
    }

    /// <summary>
    /// Returns early when the buttons have not been built yet. Otherwise it keeps scanning past
    /// locked buttons and selects the unlocked one with the highest sibling index, which is the
    /// same number as its MapIndex.
    /// </summary>
    public void RefreshUnlockedMaps()
    {
        if (mapBtnHolder.childCount == 0)
        {
            return;
        }
        int last = 0;
        for (int j = 0; j < planet.Maps.Length; j++)
        {
            for (int i = 0; i < planet.Maps[j].WaveSets.Length; i++)
            {
                Transform trans = mapBtnHolder.GetChild(j * 4 + i);
                if (CheckMapUnlockedStatus(MyPlayerInfo, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, j * 4 + i)) || !lockMaps)
                {
                    last = trans.GetSiblingIndex();
                }
            }
        }

        SelectMap(last);
    }

    /// <summary>
    /// The index is the button's sibling index, 0–7, and becomes the networked MapIndex. The
    /// background image is read through map before MapIndex is written.
    /// </summary>
    private void SelectMap(int index)
    {
        playerOverlayUI.BgCanvas.transform.GetChild(0).GetComponent<Image>().sprite = map.LevelBackground;
        tanxContext.MapIndex.Value = index;
    }


    /// <summary>
    /// Does nothing outside brawl. BrawlMapIndex counts every map of every planet in order: planet
    /// = index / 2 and side = index % 2. For example, 5 gives planet 2, Maps[1]. The forward arrow
    /// is hidden at planets * 2 - 1, the last valid index. Map select and lock overlays are hidden
    /// because brawl offers every map.
    /// </summary>
    public void RefreshBrawlMap()
    {
        if (!BrawlMode)
            return;

        int mapIndex = tanxContext.BrawlMapIndex.Value % 2 == 0 ? 0 : 1;

        brawlBackward.gameObject.SetActive(tanxContext.IsServer && tanxContext.BrawlMapIndex.Value != 0);
        brawlForward.gameObject.SetActive(tanxContext.IsServer && tanxContext.BrawlMapIndex.Value < MapHolder.instance.planets.Length * 2 - 1);
        Map map = MapHolder.instance.planets[Mathf.FloorToInt(tanxContext.BrawlMapIndex.Value / 2)].Maps[mapIndex];

        mapName.text = map.Name;
        mapThumbnail.sprite = map.Thumbnail;
        mapSelectBtn.gameObject.SetActive(false);
        mapLocked.SetActive(false);

    }

    /// <summary>
    /// Campaign only, and needs the local PlayerInfo. The arrows show only on the server, and only
    /// where a move is possible.
    /// </summary>
    public void RefreshPlanetInfo()
    {
        if (BrawlMode)
            return;
        if (!MyPlayerInfo)
            return;
        planetBackward.gameObject.SetActive(tanxContext.IsServer && tanxContext.PlanetIndex.Value != 0);
        planetForward.gameObject.SetActive(tanxContext.IsServer && tanxContext.PlanetIndex.Value < MapHolder.instance.planets.Length - 1);
        Planet p = MapHolder.instance.planets[tanxContext.PlanetIndex.Value];
        mapName.text = p.PlanetName;

        // The lock overlay shows on the server when the planet's first waveset is locked. Planet 0
        // always passes this check when the stored planet is non-negative, so when the overlay is
        // up PlanetIndex - 1 indexes a real planet for the text below.
        mapLocked.SetActive(!CheckMapUnlockedStatus(MyPlayerInfo, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, 0)) && tanxContext.IsServer);

        if (mapLocked.activeSelf)
        {
            lockedText.text = "Defeat <color=#FFEA90FF>" + MapHolder.instance.planets[tanxContext.PlanetIndex.Value - 1].PlanetName + "</color> to unlock!";
        }
    }

    /// <summary>
    /// GameInputManager lives on its own GameObject made in Load and is not parented here, so it
    /// has to be destroyed explicitly.
    /// </summary>
    public void OnDestroy()
    {
        if (GameInputManager)
        {
            Destroy(GameInputManager.gameObject);
        }
    }

    private void Start()
    {
        // The world-space overlay canvas is moved to the UI layer.
        EventSys = FindObjectOfType<EventSystem>();
        TanxContext.SetLayerRecursively(playerOverlayUI.WorldCanvas.gameObject, LayerMask.NameToLayer("UI"));
        tanxContext.EndlessFadeIn.Value = false;

        if (tanxContext.PlayingSingle)
        {
            playerOverlayUI.MenusChatPanel.SetActive(false);
            playerOverlayUI.sendBtn.gameObject.SetActive(false);
        }

        // The server sets the networked difficulty to the stored difficulty plus 1. In endless
        // mode it picks the starting level from the test setting or from the saved best level.
        if (tanxContext.IsServer)
        {
            tanxContext.currentDifficulty.Value = MyPlayerInfo.LastUnlockedMap[0].Value + 1;
            if(tanxContext.endlessMode.Value)
            {
                if (GlobalSettings.Instance.EndlessTestMode)
                {
                    tanxContext.endlessLevel.Value = GlobalSettings.Instance.testStartingLevel;
                }
                else
                {
                    // The saved best level is passed through RoundDownToNearest with step 5, the
                    // same step used for endless checkpoints.
                    tanxContext.endlessLevel.Value = (int)StaticFunctions.RoundDownToNearest(MyPlayerInfo.EndlessLevel.Value, 5);
                }

            }
        }

        // The loadout preview objects take this controller's layer, and the preview camera's
        // culling mask keeps only that layer, so the preview render shows only loadout objects.
        TanxContext.SetLayerRecursively(LoadoutScene, gameObject.layer);
        LoadoutScene.GetComponentInChildren<Camera>().cullingMask = 1 << gameObject.layer;

        // A peer that joins mid-game sees GameState already at 1, so no change event fires; this
        // applies the in-game UI directly instead.
        if (tanxContext.GameState.Value == 1)
        {
            UpdateGameInProgress();
        }
    }

    /// <summary>
    /// Called every frame from Update. The one-time setup below runs once, after the context and
    /// the local PlayerInfo exist and about one second has passed (unless delay is false). Until
    /// then the overlay is kept hidden.
    /// </summary>
    public void Load(bool delay = true)
    {
        if (_loaded)
            return;
        playerOverlayUI.gameObject.SetActive(false);

        if (tanxContext == null)
            return;
        if (MyPlayerInfo == null)
            return;

        // Frame time builds up across calls; for example, at 60 fps loading goes on after about 60
        // frames.
        if (delay && loadDelay < 1)
        {
            loadDelay += Time.deltaTime;
            return;
        }

        _loaded = true;
        tanxContext.startScreen.gameObject.SetActive(false);
        playerOverlayUI.gameObject.SetActive(true);

        // Copies the locally stored player name into the networked PlayerInfo before saving.
        MyPlayerInfo.Name.Value = PlayerPrefs.GetString("PlayerName");
        tanxContext.SaveHelper();

        // Campaign setup. Only the server shows planet arrows and wires the map buttons; brawl
        // arrows are hidden.
        if (tanxContext.CurrentGameMode.Value == 0)
        {
            planetForward.gameObject.SetActive(tanxContext.IsServer);
            planetBackward.gameObject.SetActive(tanxContext.IsServer);
            brawlForward.gameObject.SetActive(false);
            brawlBackward.gameObject.SetActive(false);
            if (tanxContext.IsServer)
            {
                RefreshPlanetInfo();
            }

            if (TutorialInProgress)
            {
                playerOverlayUI.WaitForLoadThenStartTutorial();
            }

            if (tanxContext.IsServer)
            {
                tanxContext.WaveMod.Value = GlobalSettings.Instance.WaveIndex;
            }

            for (int j = 0; j < planet.Maps.Length; j++)
            {
                for (int i = 0; i < planet.Maps[j].WaveSets.Length; i++)
                {
                    // Assumes the holder has four button children per map, laid out as map * 4 +
                    // waveset, and labels them 1 to 8.
                    GameObject mapButton = mapBtnHolder.GetChild(j * 4 + i).gameObject;

                    var mapNumber = mapButton.transform.GetChild(0).GetComponent<Text>();
                    mapNumber.text = (j * 4 + i + 1).ToString();
                    Toggle toggle = mapButton.GetComponent<Toggle>();
                    // Clients lose their Toggle components, so their buttons only display state.
                    // UpdateState then shows lock state by swapping sprites instead.
                    if (!tanxContext.IsServer)
                    {
                        Destroy(toggle);
                        continue;
                    }
                    // toggle is declared inside the loop, so each listener captures its own
                    // button. Only a toggle turning on selects a map.
                    toggle.onValueChanged.AddListener(delegate (bool value)
                    {
                        if (value)
                        {
                            SelectMap(toggle.transform.GetSiblingIndex());
                        }
                    });
                    // Sharing one ToggleGroup keeps at most one map button on at a time.
                    toggle.group = mapBtnHolder.GetComponent<ToggleGroup>();
                }
            }
        }
        else
        {
            // Brawl setup. The server resets the brawl map to the first entry before the display
            // is refreshed.
            mapSelectBtn.gameObject.SetActive(false);
            planetForward.gameObject.SetActive(false);
            planetBackward.gameObject.SetActive(false);
            brawlForward.gameObject.SetActive(tanxContext.IsServer);
            brawlBackward.gameObject.SetActive(tanxContext.IsServer);
            if (tanxContext.IsServer)
            {
                tanxContext.BrawlMapIndex.Value = 0;
            }

            RefreshBrawlMap();
        }


        // Subscribed once, because the _loaded guard stops this body from running a second time.
        tanxContext.GameState.OnChange += GameStateChanged;
        tanxContext.BrawlMapIndex.OnChange += BrawlIndexChanged;

        RefreshCreditDisplay();

        // Items collects every core and avatar definition; GenerateLoot filters it by rarity.
        foreach (var core in CoreHolder.instance.cores)
        {
            Items.Add(core);
        }

        foreach (var avatar in AvatarHolder.instance.avatars)
        {
            Items.Add(avatar);
        }

        // The input manager gets its own GameObject, which OnDestroy removes.
        GameInputManager = new GameObject
        {
            name = "My Player Input"

        }.AddComponent<GameInputManager>();

        GameInputManager.TanxContext = tanxContext;
        playerOverlayUI.GetComponent<Canvas>().worldCamera = tanxContext.ContextCamera;
        playerOverlayUI.BgCanvas.worldCamera = tanxContext.ContextCamera;
        RefreshPlanetInfo();

        Difficulty = 0;

        // Adds a click sound and a hover sound to every button that is interactable at this
        // moment, including inactive ones. Buttons that are not interactable now get neither.
        foreach (var btn in GetComponentsInChildren<Button>(true))
        {
            if (btn.interactable)
            {
                btn.onClick.AddListener(() =>
                {
                    GUISoundPlayer.Instance.PlayClickSound();
                });
                EventTrigger event_trigger = btn.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                entry.callback.AddListener((eventData) => { GUISoundPlayer.Instance.PlayMouseOverSound(); });
                event_trigger.triggers.Add(entry);
            }
        }

        // Selects the first owned avatar, so AvailableAvatars must not be empty here.
        playerOverlayUI.SelectAvatar(MyPlayerInfo, MyPlayerInfo.AvailableAvatars[0].Value);
        RefreshCreditDisplay();
    }

    /// <summary>
    /// Not clamped here. RefreshBrawlMap hides the arrows at the ends, and the change reaches
    /// BrawlIndexChanged through the OnChange subscription made in Load.
    /// </summary>
    public void ChangeBrawlMapIndex(int direction)
    {
        tanxContext.BrawlMapIndex.Value += direction;
    }

    public void BrawlIndexChanged(int oldValue, int newValue)
    {
        RefreshBrawlMap();
    }

    /// <summary>
    /// Runs on every peer when GameState changes. 0 is the lobby and 1 is in game.
    /// </summary>
    public void GameStateChanged(int oldValue, int newValue)
    {
        // Back to the lobby: menus are closed, the loadout camera comes back, the audio listener
        // moves to the origin, the camera rig is parked at (0, 10, 0) and post-processing is
        // switched off.
        if (newValue == 0)
        {
            tanxContext.startedEndless = false;
            tanxContext.GUICamera.enabled = false;
            playerOverlayUI.CloseAllMenus();
            tanxContext.loadoutCam.gameObject.SetActive(true);
            AudioListenerHelper.AudioListener.transform.position = Vector3.zero;
            cameraTrackedObject = null;
            AudioClipHolder.instance.bonusAudioQueue.Clear();
            playerOverlayUI.DeactivateImmediate(playerOverlayUI.PausePanel);
            playerOverlayUI.DeactivateImmediate(playerOverlayUI.QuickChatPanel.gameObject);
            playerOverlayUI.DeactivateImmediate(playerOverlayUI.InGameChatPanel.gameObject);
            tanxContext.ContextCamera.transform.parent.position = new Vector3(0, 10, 0);
            tanxContext.ContextCamera.GetComponent<PostProcessingBehaviour>().enabled = false;

            // The server clears the wave-complete marker and unreadies every player except index
            // 0, so each client must ready up again.
            if (tanxContext.IsServer)
            {
                tanxContext.WaveCompletedValue.Value = -1;
                
                for (int i = 1; i < tanxContext.PlayerInfos.Count.Value; i++)
                {
                    tanxContext.PlayerInfos[i].Value.Ready.Value = false;
                }
            }
            // Asks LateUpdate to render a fresh loadout preview.
            UpdateLoadout = true;
            playerOverlayUI.RefreshAll();
            if (tanxContext.PlayingSingle)
                playerOverlayUI.UpdateProgressViewer();
        }
        // Entering a game: HUD bars are reset and the camera switches to the game view.
        if (newValue == 1)
        {
            playerOverlayUI.InGameCanvasGroup.alpha = 1f;
            tanxContext.GUICamera.enabled = true;
            playerOverlayUI.CurDamageBar.GetComponent<Image>().fillAmount = 1f;
            playerOverlayUI.waveMeterFill.GetComponent<Image>().fillAmount = 0;
            // Consumable and drop deadlines are absolute Time.time values, set a random wait after
            // the start.
            NextDropSpawn = Time.time + Random.Range(GlobalSettings.Instance.MinDropWaitTime, GlobalSettings.Instance.MaxDropWaitTime);
            NextConsumableSpawn = Time.time + Random.Range(GlobalSettings.Instance.MinConsumableWaitTime, GlobalSettings.Instance.MaxConsumableWaitTime);
            tanxContext.loadoutCam.gameObject.SetActive(false);
            tanxContext.ContextCamera.GetComponent<PostProcessingBehaviour>().enabled = true;
            playerOverlayUI.RefreshWaveMeterDisplay(true);
            playerOverlayUI.ClearInGameChat();

            string hardcoreString = "";
            if (tanxContext.CurrentSave.IsHardcore)
            {
                hardcoreString = "<color=#FF0000> (Hardcore)</color>";
            }

            playerOverlayUI.difficultyText.text = "<color=#FFFFFF>Difficulty: </color>";
            // Endless games show "Endless". Otherwise the label comes from difficultySets at the
            // stored difficulty plus 1, the same offset Start uses for currentDifficulty.
            playerOverlayUI.difficultyText.text += tanxContext.endlessMode.Value ?
                "Endless" :
                GlobalSettings.Instance.difficultySets[MyPlayerInfo.LastUnlockedMap[0].Value + 1].difficultyName;
            playerOverlayUI.difficultyText.text += hardcoreString;

            if (!tanxContext.PlayingSingle)
                StartCoroutine(playerOverlayUI.DisplayChatTip());

            if (playerOverlayUI.CoreTypeTooltip.activeSelf)
            {
                playerOverlayUI.CoreTypeTooltip.SetActive(false);
            }

            playerOverlayUI.QuickChatActiveCat = -1;
            playerOverlayUI.InGameChatPanel.SetActive(false);

            // Resets the time scale in case the game was left paused, and re-arms the camera snap.
            Time.timeScale = 1;
            camInitialized = false;

            tanxContext.ProcessActionCooldownDisplay();
            GameInputManager.DisableInput = false;

            // The tutorial starts only for a profile that has not finished it, and only while
            // saving is enabled.
            if (!MyPlayerInfo.TutorialComplete.Value && !GlobalSettings.Instance.DisableSaving)
            {
                SimpleTutorial.StartSimpleTutorial();
            }
        }
    }

    /// <summary>
    /// The in-game setup for a peer that joins while a game is already running. Unlike
    /// GameStateChanged, it does not set spawn deadlines or the difficulty label.
    /// </summary>
    public void UpdateGameInProgress()
    {
        playerOverlayUI.InGameCanvasGroup.alpha = 1f;
        tanxContext.GUICamera.enabled = true;
        tanxContext.loadoutCam.gameObject.SetActive(false);
        tanxContext.ContextCamera.GetComponent<PostProcessingBehaviour>().enabled = true;
        playerOverlayUI.RefreshWaveMeterDisplay(true);
        playerOverlayUI.ClearInGameChat();
        StartCoroutine(playerOverlayUI.DisplayChatTip());

        playerOverlayUI.CoreTypeTooltip.SetActive(false);

        playerOverlayUI.QuickChatActiveCat = -1;
        playerOverlayUI.InGameChatPanel.SetActive(false);

        Time.timeScale = 1;
        camInitialized = false;
    }

    /// <summary>
    /// Per-frame chat handling; does nothing in single player.
    /// </summary>
    public void UpdateChatMessages()
    {
        if (tanxContext.PlayingSingle)
        {
            return;
        }
        // Lobby: rebuilds the chat text every frame by joining the messages with newlines.
        if (tanxContext.GameState.Value == 0)
        {
            playerOverlayUI.MenusChatTextHolder.text = "";
            for (int i = 0; i < playerOverlayUI.MenusChatMessages.Count; i++)
            {
                string message = playerOverlayUI.MenusChatMessages[i];
                if (i == 0)
                {
                    playerOverlayUI.MenusChatTextHolder.text = message;
                }
                else
                {
                    playerOverlayUI.MenusChatTextHolder.text += "\n" + message;
                }
            }
            // Drops one oldest message per frame while there are more than 15, so an overfull list
            // shrinks back to 15 over a few frames.
            if (playerOverlayUI.MenusChatMessages.Count > 15)
            {
                playerOverlayUI.MenusChatMessages.RemoveAt(0);
            }
            // Enter sends only when the field has text. Focus and a click event then return to the
            // field so typing can go on.
            if (!string.IsNullOrEmpty(playerOverlayUI.MenusChatInputField.text))
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    playerOverlayUI.SendChatText();
                    EventSys.SetSelectedGameObject(playerOverlayUI.MenusChatInputField.gameObject, null);
                    playerOverlayUI.MenusChatInputField.OnPointerClick(
                        new PointerEventData(EventSystem.current));

                }
            }
        }
        if (tanxContext.GameState.Value == 1)
        {
            playerOverlayUI.CloseOptions();
            // Caps the in-game chat holder by destroying the child at index 8 whenever a ninth
            // appears.
            if (playerOverlayUI.InGameChatTextHolder.transform.childCount == 9)
            {
                Destroy(playerOverlayUI.InGameChatTextHolder.transform.GetChild(8).gameObject);
            }
            // Enter sends any typed text, then always closes the chat panel and gives input back
            // to the player.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (!string.IsNullOrEmpty(playerOverlayUI.InGameChatInputField.text))
                {
                    playerOverlayUI.SendChatText();
                }
                playerOverlayUI.InGameChatPanel.SetActive(false);
                GameInputManager.DisableInput = false;

            }
            // Y opens in-game chat if it is closed.
            if (Input.GetKeyDown(KeyCode.Y))
            {
                if (!playerOverlayUI.InGameChatPanel.activeSelf)
                {
                    playerOverlayUI.ShowInGameChat();
                }
            }

            // Keys 1–4 open quick-chat categories 0–3, but only while the typed chat panel is
            // closed.
            if (!playerOverlayUI.InGameChatPanel.activeSelf)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    playerOverlayUI.ShowQuickChatPanel(0);
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    playerOverlayUI.ShowQuickChatPanel(1);
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    playerOverlayUI.ShowQuickChatPanel(2);
                }
                if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    playerOverlayUI.ShowQuickChatPanel(3);
                }
            }
        }
    }

    /// <summary>
    /// Runs every loaded frame. It lays out the lobby menus in state 0. In state 1 it updates the
    /// HUD and camera target, and on the server it detects the end of a round.
    /// </summary>
    public void UpdateState()
    {
        if (tanxContext.GameState.Value == 0)
        {
            if (tanxContext.endlessMode.Value)
            {
                playerOverlayUI.MenuTitle.text = "Endless";
            }
            else
            {
                playerOverlayUI.MenuTitle.text = tanxContext.CurrentGameMode.Value == 0 ? "Campaign" : "Brawl";
            }

            playerOverlayUI.BrawlMapSelect.SetActive(BrawlMode);
            playerOverlayUI.CampaignMapSelect.SetActive(!BrawlMode);
            playerOverlayUI.ProgressViewer.SetActive(tanxContext.PlayingSingle);
            playerOverlayUI.SquadViewer.SetActive(!tanxContext.PlayingSingle && !BrawlMode);
            playerOverlayUI.TeamViewer.SetActive(!tanxContext.PlayingSingle && BrawlMode);
            // The send button is usable only when more than one connected player is present.
            if (playerOverlayUI.sendBtn.gameObject.activeSelf)
            {
                if (tanxContext.PlayerInfos.Where(po => !po.Value.Disconnected.Value).Any())
                {
                    playerOverlayUI.sendBtn.interactable =
                        tanxContext.PlayerInfos.Where(po => po != null && po.Value != null && !po.Value.Disconnected.Value).ToList().Count > 1;

                }
            }
            if (playerOverlayUI.NearDeathVisuals.activeSelf)
                playerOverlayUI.NearDeathVisuals.SetActive(false);
            // Campaign lobby. The loot and stats screens get post-game music; otherwise the normal
            // lobby track plays.
            if (!BrawlMode)
            {
                RefreshPlanetInfo();
                playerOverlayUI.MenuPanels.gameObject.SetActive(!LootScreenActive);
                tanxContext.mainMenuScene.SetActive(false);
                playerOverlayUI.BGCover.SetActive(!LootScreenActive && !tanxContext.loadoutScene.activeSelf);

                playerOverlayUI.mapTitleHolder.GetChild(0).GetComponent<Text>().text = planet.Maps[0].Name;
                playerOverlayUI.mapTitleHolder.GetChild(1).GetComponent<Text>().text = planet.Maps[1].Name;

                if (LootScreenActive || playerOverlayUI.statPanel.gameObject.activeSelf)
                {
                    if (BackgroundMusicPlayer.Instance.AudioSource.clip != postGameMusic)
                    {
                        BackgroundMusicPlayer.Instance.SetBackgroundMusic(postGameMusic, 1f, true);
                    }
                }
                else
                {
                    if (BackgroundMusicPlayer.Instance.AudioSource.clip != bgMusic)
                    {
                        if (TutorialInProgress)
                        {
                            BackgroundMusicPlayer.Instance.SetBackgroundMusic(bgMusic, 0.2f, false);
                        }
                        else
                        {
                            BackgroundMusicPlayer.Instance.SetBackgroundMusic(bgMusic, 1f, false);
                        }
                    }
                }

                // Server: the start button needs every connected player ready and, while lockMaps
                // is on, the selected map unlocked for the local player.
                if (tanxContext.IsServer)
                {
                    mapName.text = planet.PlanetName;
                    if (lockMaps)
                    {
                        startGameButton.interactable = CheckIfAllReady() && CheckMapUnlockedStatus(MyPlayerInfo, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, tanxContext.MapIndex.Value));
                    }
                    else
                    {
                        startGameButton.interactable = CheckIfAllReady();
                    }
                    // The label uses 40 pt "Start" when usable. Otherwise it uses 30 pt and
                    // explains why: players not ready, or map locked.
                    if (startGameButton.interactable)
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().fontSize = 40;
                        startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Start";
                    }
                    else
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().fontSize = 30;
                        if (CheckMapUnlockedStatus(MyPlayerInfo, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, tanxContext.MapIndex.Value)))
                        {
                            startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Waiting For Players";
                        }
                        else
                        {
                            startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Map Locked";
                        }
                    }
                }
                else
                {
                    // On clients the same button reads Ready or Unready, from the local ready
                    // flag.
                    if (MyPlayerInfo)
                    {
                        if (MyPlayerInfo.Ready.Value)
                        {
                            startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Unready";
                        }
                        else
                        {
                            startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Ready";
                        }
                    }
                    mapName.text = planet.PlanetName;
                }

                // Lock state comes from PlayerInfos[0]. The server enables or disables toggles;
                // clients, whose toggles were removed in Load, swap sprites.
                for (int j = 0; j < planet.Maps.Length; j++)
                {
                    for (int i = 0; i < planet.Maps[j].WaveSets.Length; i++)
                    {
                        Transform trans = mapBtnHolder.GetChild(j * 4 + i);

                        if (lockMaps)
                        {
                            // Skipped while no PlayerInfo exists yet.
                            if (tanxContext.PlayerInfos.Count.Value > 0)
                            {
                                if (CheckMapUnlockedStatus(tanxContext.PlayerInfos[0].Value, CreateMapArray((int)Difficulty, tanxContext.PlanetIndex.Value, j * 4 + i)))
                                {
                                    if (tanxContext.IsServer)
                                    {
                                        trans.GetComponent<Toggle>().interactable = true;
                                    }
                                    else
                                    {
                                        trans.GetComponent<Image>().sprite = enabledMapBtn;
                                    }
                                }
                                else
                                {
                                    if (tanxContext.IsServer)
                                    {
                                        trans.GetComponent<Toggle>().interactable = false;
                                    }
                                    else
                                    {
                                        trans.GetComponent<Image>().sprite = disabledMapBtn;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (tanxContext.IsServer)
                            {
                                trans.GetComponent<Toggle>().interactable = true;
                            }
                            else
                            {
                                trans.GetComponent<Image>().sprite = enabledMapBtn;
                            }
                        }
                    }
                }

                playerOverlayUI.MapImages[0].GetComponent<Image>().sprite = planet.Maps[0].Thumbnail;
                playerOverlayUI.MapImages[1].GetComponent<Image>().sprite = planet.Maps[1].Thumbnail;
                // MapIndex 4 and above shows the second map's thumbnail.
                if (tanxContext.MapIndex.Value >= 4)
                {
                    playerOverlayUI.MapImages[0].gameObject.SetActive(false);
                    playerOverlayUI.MapImages[1].gameObject.SetActive(true);
                }
                else
                {
                    playerOverlayUI.MapImages[1].gameObject.SetActive(false);
                    playerOverlayUI.MapImages[0].gameObject.SetActive(true);
                }
                // Keeps the toggles and highlights in line with the networked MapIndex. Clients
                // have no Toggle and update only the highlight.
                for (int i = 0; i < mapBtnHolder.childCount; i++)
                {

                    Transform trans = mapBtnHolder.GetChild(i);
                    if (trans.GetComponent<Toggle>())
                    {
                        trans.GetComponent<Toggle>().isOn = i == tanxContext.MapIndex.Value;
                    }
                    trans.Find("Highlight").GetComponent<Image>().enabled = (i == tanxContext.MapIndex.Value);
                }

                // The loot chest is switched on only while the loot screen is active. It is not
                // switched off here.
                if (LootScreenActive)
                {
                    LootChest.gameObject.SetActive(LootScreenActive);

                }

                // The in-game panels, GUI camera and background canvas stay hidden in the lobby.
                playerOverlayUI.InGamePanels.gameObject.SetActive(false);
                guiCam.gameObject.SetActive(false);
                playerOverlayUI.GameController.inGameBGCanvas.SetActive(false);
            }
            //Brawl
            else
            {
                // Entering the brawl lobby turns saving off. Nothing here turns it back on.
                if (!GlobalSettings.Instance.DisableSaving)
                    GlobalSettings.Instance.DisableSaving = true;
                playerOverlayUI.MenuPanels.gameObject.SetActive(true);
                tanxContext.mainMenuScene.SetActive(false);
                playerOverlayUI.BGCover.SetActive(!tanxContext.loadoutScene.activeSelf);
                playerOverlayUI.InGamePanels.gameObject.SetActive(false);
                guiCam.gameObject.SetActive(false);
                playerOverlayUI.GameController.inGameBGCanvas.SetActive(false);
                playerOverlayUI.ProgressViewer.SetActive(false);
                playerOverlayUI.SquadViewer.SetActive(false);
                playerOverlayUI.TeamViewer.SetActive(true);

                if (BackgroundMusicPlayer.Instance.AudioSource.clip != bgMusic)
                {
                    BackgroundMusicPlayer.Instance.SetBackgroundMusic(bgMusic, 1f, false);
                }

                // Counts connected players by team, with team 0 as red and anything else as blue.
                // The server's start button needs everyone ready and at least one player on each
                // side.
                int aliveRed = 0, aliveBlue = 0;
                foreach (var p in tanxContext.PlayerInfos)
                {
                    if (p.Value.Disconnected.Value)
                        continue;
                    if (p.Value.Team.Value == 0)
                        aliveRed++;
                    else
                        aliveBlue++;
                }
                if (tanxContext.IsServer)
                {
                    startGameButton.interactable = CheckIfAllReady() && aliveRed > 0 && aliveBlue > 0;
                    if (startGameButton.interactable)
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().fontSize = 40;
                        startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Start";
                    }
                    else
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().fontSize = 30;
                        startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Waiting For Players";
                    }
                }
                else
                {
                    if (MyPlayerInfo.Ready.Value)
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Unready";
                    }
                    else
                    {
                        startGameButton.transform.GetChild(0).GetComponent<Text>().text = "Ready";
                    }
                }
            }
        }
        if (tanxContext.GameState.Value == 1)
        {
            // The server spawns a consumable once its deadline has passed.
            if (NextConsumableSpawn < Time.time && tanxContext.IsServer)
            {
                tanxContext.SpawnRandomConsumableItem(false, null);
            }
            // When there is no target or it has died, the camera takes the local player if alive.
            // Otherwise it takes the first living actor that is not AI, for example a teammate to
            // watch after dying.
            if (cameraTrackedObject == null || cameraTrackedObject.GetComponent<Attributes>().Died.Value)
            {
                cameraTrackedObject = null;
                if (MyPlayerGameObject && !MyPlayerGameObject.GetComponent<Attributes>().Died.Value)
                {
                    cameraTrackedObject = MyPlayerGameObject.transform;
                }

                else
                {
                    foreach (var targetActor in tanxContext.AllPlayerObjects)
                    {
                        if (targetActor != null &&
                           targetActor.Value != null &&
                           !targetActor.Value.GetComponent<Attributes>().Died.Value &&
                           !targetActor.Value.AI.Value)
                        {
                            cameraTrackedObject = targetActor.Value.transform;
                            break;
                        }
                    }
                }
            }
            // The near-death overlay shows while the local player is alive and its current health
            // divided by max health is at or below NearDeathPercentage.
            if (cameraTrackedObject && MyPlayerGameObject)
            {
                var attributes = MyPlayerGameObject.GetComponent<Attributes>();

                playerOverlayUI.NearDeathVisuals.SetActive(!attributes.Died.Value && attributes.GetConsumableAttributeValue(CharacterAttribute.Health) / attributes.GetAttributeValue(CharacterAttribute.Health) <= GlobalSettings.Instance.NearDeathPercentage);
            }
            tanxContext.mainMenuScene.SetActive(false);
            LootChest.gameObject.SetActive(false);

            // The wave meter and credit count are hidden in brawl, in trailer mode and during an
            // enabled tutorial.
            if ((!GlobalSettings.Instance.DisableTutorial && TutorialInProgress) ||
                BrawlMode ||
                GlobalSettings.Instance.TrailerMode)
            {
                playerOverlayUI.WaveMeterPanel.gameObject.SetActive(false);
                playerOverlayUI.CreditAmtInGame.gameObject.SetActive(false);
            }
            else
            {
                playerOverlayUI.WaveMeterPanel.gameObject.SetActive(true);
                playerOverlayUI.CreditAmtInGame.gameObject.SetActive(true);
            }

            // Endless shows the map name, using the MapIndex < 4 split. Campaign shows "Planet -
            // N" with N = MapIndex + 1, for example "Planet - 6" for MapIndex 5.
            playerOverlayUI.InGameMapTitle.text = tanxContext.endlessMode.Value ?
                $"{planet.Maps[tanxContext.MapIndex.Value < 4 ? 0 : 1].Name}" :
                $"{planet.PlanetName} - {tanxContext.MapIndex.Value + 1}";


            playerOverlayUI.WorldCanvas.gameObject.SetActive(!GlobalSettings.Instance.TrailerMode);

            // The in-game panels show only while the local player object exists, using Unity's
            // object truth test.
            playerOverlayUI.InGamePanels.gameObject.SetActive(MyPlayerGameObject);
            playerOverlayUI.MenuPanels.gameObject.SetActive(false);

            var backgroundImage = playerOverlayUI.GameController.inGameBGCanvas.transform.GetChild(0).GetComponent<Image>();

            if (backgroundImage.sprite != null)
                playerOverlayUI.GameController.inGameBGCanvas.SetActive(true);

            if (MyPlayerGameObject)
            {
                var attributes = MyPlayerGameObject.GetComponent<Attributes>();
                var actor = MyPlayerGameObject.GetComponent<Actor>();
                // The health ratio is floored at 0 so overkill damage does not push the bar
                // negative.
                float mainHealth = attributes.GetConsumableAttributeValue(CharacterAttribute.Health) / attributes.GetAttributeValue(CharacterAttribute.Health);
                if (mainHealth < 0)
                    mainHealth = 0;

                playerOverlayUI.MainHealthBar.fillAmount = mainHealth;
                float healthMainbarValue = attributes.GetConsumableAttributeValue(CharacterAttribute.Health);
                if (healthMainbarValue < 0)
                    healthMainbarValue = 0;
                playerOverlayUI.MainHealthBarText.text = healthMainbarValue.ToString("F0") + "/" + attributes.GetAttributeValue(CharacterAttribute.Health).ToString("F0");
                // Two seconds after the last hit, the delayed damage bar catches up to the current
                // health fill and the hit flag is cleared.
                if (actor.GettingHit.Value && actor.LastTimeGettingHit.Value < Time.time - 2)
                {
                    actor.GettingHit.Value = false;
                    playerOverlayUI.CurDamageBar.SetFill(mainHealth);
                }

                // The first ultimate action drives the ultimate bar. actionInfoIndex counts null
                // slots too, so it matches the child index in the cooldown panel.
                bool ultiFound = false;
                int actionInfoIndex = -1;
                foreach (var actionInfo in actor.Actions)
                {
                    actionInfoIndex++;
                    if (actionInfo == null)
                        continue;
                    if (!actionInfo.IsUltimate)
                        continue;
                    float ultiValue = attributes.GetConsumableAttributeValue(CharacterAttribute.UltimateValue);
                    int goalValue = actionInfo.GoalValue;
                    // The value is clamped to [0, goal]. For example, 130 with a goal of 100 shows
                    // "100/100" with fill 1, which starts both pulses.
                    if (ultiValue > goalValue)
                        ultiValue = goalValue;
                    if (ultiValue < 0)
                        ultiValue = 0;
                    float ultiFill = ultiValue / goalValue;

                    var currentPulse = playerOverlayUI.ActionCooldownPanel.transform.GetChild(actionInfoIndex).GetComponent<CooldownDisplay>().ultiReady.GetComponent<AlphaPulse>();

                    playerOverlayUI.MainUltiBar.fillAmount = ultiFill;
                    playerOverlayUI.MainUltiBarText.text = ultiValue.ToString("F0") + "/" + goalValue.ToString("F0");

                    if (ultiFill == 1.0f)
                    {
                        if (!playerOverlayUI.UltiGlow.pulsing)
                            playerOverlayUI.UltiGlow.StartPulsing();
                        if (!currentPulse.pulsing)
                            currentPulse.StartPulsing();
                    }
                    else
                    {
                        if (playerOverlayUI.UltiGlow.pulsing)
                            playerOverlayUI.UltiGlow.StopPulsing();
                        if (currentPulse.pulsing)
                            currentPulse.StopPulsing();
                    }
                    ultiFound = true;
                    break;
                }
                // With no ultimate equipped, the bar is empty, reads "n/a" and stops pulsing.
                if (!ultiFound)
                {
                    playerOverlayUI.MainUltiBar.fillAmount = 0;
                    playerOverlayUI.MainUltiBarText.text = "n/a";
                    if (playerOverlayUI.UltiGlow.pulsing)
                        playerOverlayUI.UltiGlow.StopPulsing();
                }
            }
            // A one-time snap of the rig to the player's movement object, so the camera does not
            // sweep in from the lobby position.
            if (GameInputManager != null && MyPlayerGameObject != null && !camInitialized)
            {
                camInitialized = true;
                tanxContext.ContextCamera.transform.parent.position = new Vector3(
                    GameInputManager.CharacterMovement.transform.position.x, camY, GameInputManager.CharacterMovement.transform.position.z - camZ);
            }
            if (MyPlayerGameObject != null)
            {
                if (MyPlayerGameObject.GetComponent<Actor>().Owned)
                {
                    playerOverlayUI.ProcessReloadDisplay();
                }
            }

            // Escape toggles the pause menu, except after the map is complete or while the options
            // panel is open.
            if (!tanxContext.MapComplete.Value &&
                !MasterCanvas.Instance.OptionsPanel.activeSelf &&
                Input.GetKeyDown(KeyCode.Escape))
            {
                playerOverlayUI.ToggleInGameMenu();
            }

            // Everything below is round-end logic, run on the server only.
            if (!tanxContext.IsServer)
            {
                return;
            }
            aliveDictionary.Clear();
            // In campaign, nothing is checked until the wave has spawned; brawl checks at once.
            if (!waveSpawned && !BrawlMode)
                return;
            // A team appears in the dictionary as soon as it has any object, and is marked true
            // when any of its objects has health above zero.
            foreach (var p in tanxContext.AllPlayerObjects.Where(po => po.Value))
            {
                var attributes = p.Value.GetComponent<Attributes>();
                if (!aliveDictionary.ContainsKey(attributes.Team.Value))
                    aliveDictionary[attributes.Team.Value] = false;
                if (attributes.GetConsumableAttributeValue(CharacterAttribute.Health) > 0)
                {
                    aliveDictionary[attributes.Team.Value] = true;
                }
            }
            // The round ends when at most one team is alive. For example, in campaign with players
            // on team 0 and AI on team 1, killing every AI leaves only team 0 true, a count of 1.
            if (aliveDictionary.Where(kvp => kvp.Value).Count() <= 1 && !roundComplete && roundBegun)
            {
                roundComplete = true;
                bool failed = false;
                if (!tanxContext.tanxController.BrawlMode)
                {
                    // The wave fails when no team-0 object is left that is both not Died and not a
                    // summon. A living summon alone does not save the wave.
                    if (!tanxContext.AllPlayerObjects.Where(po => po.Value.GetComponent<Attributes>().Team.Value == 0 &&
                    !po.Value.GetComponent<Attributes>().Died.Value && !po.Value.IsSummon.Value).Any())
                    {
                        if (!tanxContext.endlessMode.Value)
                            tanxContext.CreateCenterMessage("Wave", "Failed");

                        failed = true;
                    }
                    SwitchStateHelper(failed);
                }
                else
                {
                    // The first alive team wins. With no team alive, FirstOrDefault gives a
                    // default pair whose key 0 selects "Red".
                    string teamString = aliveDictionary.Where(kvp => kvp.Value).FirstOrDefault().Key == 0 ? "Red" : "Blue";
                    tanxContext.CreateCenterMessage(teamString + " Team", "Wins!");
                    // A brawl round always goes through the failed path, which leads back to the
                    // lobby.
                    SwitchStateHelper(true);
                }

                // Players other than the server are unreadied so the next start waits for them.
                foreach (var p in tanxContext.PlayerInfos)
                {
                    if (!p.Value.IsServer)
                        p.Value.Ready.Value = false;
                }
                tanxContext.failed.Value = failed;
            }
        }
    }

    #region map switching methods

    /// <summary>
    /// Server only. Runs both for the first start from the lobby and for every later wave started
    /// by WaitThenSwitchState.
    /// </summary>
    public void StartGame()
    {
        if (!tanxContext.IsServer)
        {
            return;
        }

        CurrentMapObjects = new List<Collider>();

        // Spawn counters restart for each wave.
        tanxContext.aiIndex = 0;
        tanxContext.team1SpawnIndex = 0;
        tanxContext.team2SpawnIndex = 0;

        tanxContext.MapComplete.Value = false;
        bool firstWave = false;

        roundBegun = false;
        bool newStageString = false;

        // The full setup (clearing, building the map and navmesh, spawning players) runs only from
        // the lobby, or at an endless checkpoint where the level is above 0 and a multiple of 5.
        // Other waves just announce and spawn enemies.
        if (tanxContext.GameState.Value == 0 || (tanxContext.endlessMode.Value && tanxContext.endlessLevel.Value > 0 && tanxContext.endlessLevel.Value % 5 == 0))
        {
            firstWave = true;
            Untouched = true;

            // The endless start level is recorded only when leaving the lobby, so a checkpoint
            // does not reset the count of completed waves.
            if (tanxContext.endlessMode.Value && tanxContext.GameState.Value == 0)
                EndlessStartLevel = tanxContext.endlessLevel.Value;

            if (tanxContext.endlessMode.Value && tanxContext.endlessLevel.Value % 5 == 0 && tanxContext.GameState.Value == 1)
            {
                tanxContext.CreateCenterMessage("Checkpoint Reached!", "Wave " + (tanxContext.endlessLevel.Value + 1));
                newStageString = true;
            }

            ClearStats();

            totalMapExp = 0;
            bonusExp = 0;
            playerOverlayUI.ActionCooldownPanel.alpha = 1;
            playerOverlayUI.WaveMeterPanel.alpha = BrawlMode ? 0 : 1;

            UntouchedStreak = 0;

            // Removes every spawned object, players included; the players are created again
            // further down.
            ClearGame(false);
            // Endless levels map onto maps: levelOnPlanet = level % 10 gives MapIndex 0 for 0–3
            // and 5 for 4–9, and planet = level / 10 wraps around the planet count. For example,
            // level 27 gives MapIndex 5 on planet 2.
            if (tanxContext.endlessMode.Value)
            {
                int levelOnPlanet = tanxContext.endlessLevel.Value;
                if (levelOnPlanet >= 10)
                {
                    levelOnPlanet %= 10;
                }

                tanxContext.MapIndex.Value = levelOnPlanet < 4 ? 0 : 5;
                int planetIndex = Mathf.FloorToInt(tanxContext.endlessLevel.Value / 10);
                if (planetIndex >= MapHolder.instance.planets.Length)
                {
                    planetIndex %= MapHolder.instance.planets.Length;
                }
                tanxContext.PlanetIndex.Value = planetIndex;

            }


            int index = 0;
            if (BrawlMode)
            {
                int aliveRed = 0, aliveBlue = 0;
                foreach (var p in tanxContext.PlayerInfos)
                {
                    if (p.Value.Disconnected.Value)
                        continue;
                    if (p.Value.Team.Value == 0)
                        aliveRed++;
                    else
                        aliveBlue++;
                }

                // The smaller team gets a handicap equal to the integer ratio of team sizes. For
                // example, red 1 and blue 3 give red 3 and blue 1, while red 2 and blue 3 give red
                // 1 because 3 / 2 is 1.
                tanxContext.BrawlRedTeamHandicapMod.Value = (aliveRed >= aliveBlue) ? 1 : aliveBlue / aliveRed;
                tanxContext.BrawlBlueTeamHandicapMod.Value = (aliveBlue >= aliveRed) ? 1 : aliveRed / aliveBlue;

                // Brawl uses the same even/odd split of BrawlMapIndex as RefreshBrawlMap.
                index = (tanxContext.BrawlMapIndex.Value % 2 == 0) ? 0 : 1;
                tanxContext.CreateCenterMessage("PVP Brawl", MapHolder.instance.planets[Mathf.FloorToInt((float)tanxContext.BrawlMapIndex.Value / 2)].Maps[index].Name);
            }
            else
            {
                index = tanxContext.MapIndex.Value <= 3 ? 0 : 1;
                if (!tanxContext.endlessMode.Value)
                {
                    // MapIndex 3 and 7, the last waveset of each map, are announced as boss
                    // fights.
                    if (tanxContext.MapIndex.Value == 3 || tanxContext.MapIndex.Value == 7)
                    {
                        tanxContext.CreateCenterMessage("Boss Fight", "Guardian " + map.Name);
                    }
                    else
                    {
                        tanxContext.CreateCenterMessage(MapHolder.instance.planets[tanxContext.PlanetIndex.Value].PlanetName + " - " + (tanxContext.MapIndex.Value + 1), map.Name);
                    }
                }
            }

            GameObject mapObject = null;
            if (BrawlMode)
                mapObject = tanxContext.CreateMap(Mathf.FloorToInt((float)tanxContext.BrawlMapIndex.Value / 2), index).gameObject;
            else
            {
                mapObject = tanxContext.CreateMap(tanxContext.PlanetIndex.Value, index).gameObject;
            }
            var materials = mapObject.GetComponentsInChildren<CollisionMaterials>();

            // A map with its own NavMeshSurfaces builds those and disables the shared default
            // surface. Otherwise the default surface is switched on and rebuilt.
            if (mapObject.GetComponent<Map>().navMeshSurfaces.Length > 0)
            {
                GlobalSettings.Instance.DefaultNavMesh.gameObject.SetActive(false);

                foreach (var s in mapObject.GetComponent<Map>().navMeshSurfaces)
                {
                    s.BuildNavMesh();
                }
            }
            else
            {
                GlobalSettings.Instance.DefaultNavMesh.gameObject.SetActive(true);
                GlobalSettings.Instance.DefaultNavMesh.BuildNavMesh();
            }

            // Every object tagged with the map or boundary collision material is recorded and
            // given a carving NavMeshObstacle matching its collider, so agents path around it.
            // Objects that carry an EffectOverTimeController are skipped.
            foreach (var mat in materials)
            {
                var matObject = mat.gameObject;

                if (matObject.GetComponent<EffectOverTimeController>())
                    continue;

                if (mat.Materials.Where(cm => cm.name == "mapCollisionMaterial" || cm.name == "boundaryCollisionMaterial").Any())
                {
                    CurrentMapObjects.Add(matObject.GetComponent<Collider>());
                    if (!matObject.GetComponent<NavMeshObstacle>())
                    {
                        matObject.AddComponent<NavMeshObstacle>();
                    }
                    var newObstacle = matObject.GetComponent<NavMeshObstacle>();
                    newObstacle.carving = true;
                    newObstacle.carveOnlyStationary = true;
                    if (matObject.GetComponent<BoxCollider>())
                    {
                        newObstacle.shape = NavMeshObstacleShape.Box;
                        newObstacle.center = matObject.GetComponent<BoxCollider>().center;
                        newObstacle.size = matObject.GetComponent<BoxCollider>().size;
                    }
                    // If an object has both collider types, the capsule settings are applied last
                    // and win.
                    if (matObject.GetComponent<CapsuleCollider>())
                    {
                        newObstacle.shape = NavMeshObstacleShape.Capsule;
                        newObstacle.center = matObject.GetComponent<CapsuleCollider>().center;
                        newObstacle.radius = matObject.GetComponent<CapsuleCollider>().radius;
                        newObstacle.height = matObject.GetComponent<CapsuleCollider>().height;
                    }
                }
            }

            if (tanxContext.endlessMode.Value)
                tanxContext.startedEndless = true;

            // Each connected player gets an actor built from their avatar's prefab name for its
            // rarity. A missing instance leaves the name empty, and AddPlayerObject then falls
            // back to "Player".
            foreach (var p in tanxContext.PlayerInfos.Where(pi => !pi.Value.Disconnected.Value))
            {
                string avatarPrefab = "";

                var avatar = AvatarHolder.instance.GetAvatar(p.Value);
                AvatarInstance instance = p.Value.AvailableAvatars[p.Value.SelectedAvatarIndex.Value].Value;
                if (instance != null)
                    avatarPrefab = avatar.RarityNames[StaticFunctions.GetRarityIndex(avatar, instance.Rarity)];
                else
                    Debug.Log("Prefab Name empty");

                AddPlayerObject(p.Value.ConnectionId.Value, p.Value.Team.Value, avatarPrefab, false);
            }
        }

        // Endless shows its wave banner unless a checkpoint banner was already shown this call.
        if (tanxContext.endlessMode.Value && !newStageString)
            tanxContext.CreateCenterMessage("Endless Mode", "Wave " + (tanxContext.endlessLevel.Value + 1));

        if (!BrawlMode)
        {
            if(!GlobalSettings.Instance.TrailerMode)
                tanxContext.ShowNextWaveDetail();
            string waveMeterText = "";
            // For example, wave index 2 of 4 reads "Wave 3 of 4", and index 3 reads "Final Wave".
            if (tanxContext.CurrentWaveIndex.Value == tanxContext.Waves.Length - 1)
            {
                waveMeterText = "Final Wave";
            }
            else
            {
                waveMeterText = "Wave " + (tanxContext.CurrentWaveIndex.Value + 1) + " of " + tanxContext.Waves.Length;
            }
            tanxContext.WaveMeterText.Value = waveMeterText;

            tanxContext.WaveCompletedValue.Value = 0;

            // Campaign and endless spawn enemies through a coroutine, while brawl unlocks movement
            // right away below.
            SpawnNextWave(firstWave);
        }
        else
        {
            tanxContext.MovementEnabled.Value = true;
            tanxContext.ActionsEnabled.Value = true;
            roundBegun = true;

        }

        tanxContext.SetBGMusic();

        // State 1 is set only after setup, which triggers GameStateChanged on the first start.
        // roundComplete is cleared last so round-end detection re-arms for this wave.
        tanxContext.GameState.Value = 1;
        roundComplete = false;
    }

    public Coroutine activeSpawningCoroutine;

    /// <summary>
    /// Keeps the coroutine so that ClearGame can stop an unfinished spawn.
    /// </summary>
    public void SpawnNextWave(bool firstWave)
    {
        activeSpawningCoroutine = StartCoroutine(SpawnWave(firstWave));
    }

    public MapStartSequence MapStart;

    public GameObject NextWaveDetail;
    public GameObject NextWaveDetailItem;

    /// <summary>
    /// A fresh map freezes movement and actions for 4 s (2 s in trailer mode) while the intro
    /// plays. Then team-1 AI are added: 4–6 in endless, since the int Range upper bound is
    /// exclusive, or one per enemy entry of the current wave in campaign. roundBegun and
    /// waveSpawned are set only after every enemy exists.
    /// </summary>
    public IEnumerator SpawnWave(bool firstWave)
    {
        waveSpawned = false;
        if (firstWave && !TutorialInProgress)
        {
            tanxContext.MovementEnabled.Value = false;
            tanxContext.ActionsEnabled.Value = false;

            if (!GlobalSettings.Instance.TrailerMode)
                yield return new WaitForSeconds(4);
            else
                yield return new WaitForSeconds(2);
        }
        tanxContext.MovementEnabled.Value = true;
        tanxContext.ActionsEnabled.Value = true;

        if (tanxContext.endlessMode.Value)
        {
            int endlessEnemyCount = UnityEngine.Random.Range(4, 7);
            tanxContext.TotalEndlessEnemies.Value = endlessEnemyCount;

            for (int i = 0; i < endlessEnemyCount; i++)
            {
                var ai = AddPlayerObject(0, 1, "", true).GetComponent<AI>();
            }
        }
        else
        {
            for (int i = 0; i < tanxContext.CurrentWave.Enemies.Length; i++)
            {
                var ai = AddPlayerObject(0, 1, "", true).GetComponent<AI>();
                if (TutorialInProgress)
                {
                    playerOverlayUI.TutorialScript.currentDummy = ai.GetComponent<Attributes>();
                }
            }
        }
        roundBegun = true;
        waveSpawned = true;
    }

    /// <summary>
    /// The prefab name comes from the AI avatar's first rarity name for AI. For players it comes
    /// from the name passed in, and defaults to "Player" when that is empty.
    /// </summary>
    public GameObject AddPlayerObject(int connection = 0, int team = 0, string avatarPrefabName = "", bool AI = false)
    {
        string prefabName = "Player";
        AvatarAI aiAvatar = null;
        if (AI)
        {
            if (tanxContext.endlessMode.Value)
            {
                // Endless picks a random AI; the flag passed is whether the current planet index
                // is 6.
                aiAvatar = StaticFunctions.GetRandomAI(tanxContext.PlanetIndex.Value == 6);
            }
            else
            {
                aiAvatar = tanxContext.CurrentWave.Enemies[tanxContext.aiIndex].Avatar;
            }
            prefabName = aiAvatar.RarityNames[0];
        }
        else if (!string.IsNullOrEmpty(avatarPrefabName))
        {
            prefabName = avatarPrefabName;
        }

        // AI objects always use connection 0.
        int connectionId = connection;
        if (AI)
            connectionId = 0;

        // Looks up the PlayerInfo whose ConnectionId matches; AI calls pass 0, so they find the
        // info with ConnectionId 0 if there is one.
        PlayerInfo info = null;
        for (int i = 0; i < tanxContext.PlayerInfos.Count.Value; i++)
        {
            var playerInfo = tanxContext.PlayerInfos[i];
            if (playerInfo.Value.ConnectionId.Value == connection)
            {
                info = playerInfo.Value;
                break;
            }
        }

        GameObject playerObject = tanxContext.CreatePlayerObject(prefabName, connectionId, info, AI);
        playerObject.GetComponent<Attributes>().Team.Value = team;
        Actor actor = playerObject.GetComponent<Actor>();
        if (AI)
        {
            actor.Avatar = aiAvatar;
        }

        // Players get a BonusManager, and AI get an AI component linked back to this controller
        // along with their avatar.
        if (!AI)
        {
            playerObject.AddComponent<BonusManager>();
        }
        if (AI)
        {
            playerObject.AddComponent<AI>().TanxController = this;
            playerObject.GetComponent<AI>().Avatar = aiAvatar;
        }

        // Copies each action's EffectDuration into every attribute effect reachable from that
        // action.
        foreach (var actionInfo in actor.Actions)
        {
            if (actionInfo == null)
                continue;
            foreach (var effect in actionInfo.Effects)
            {
                foreach (var attributeEffect in effect.effects.attributeEffects)
                {
                    attributeEffect.Duration = actionInfo.EffectDuration;
                }
            }
        }
        return playerObject;
    }

    /// <summary>
    /// Client side. Compares the joining profile with the first player's and, at the first
    /// mismatch, resets the context and explains why. The checks run in this order: hardcore,
    /// softcore, difficulty, then whether endless is allowed (campaign must be complete unless
    /// UnrestrictedEndlessMode is set).
    /// </summary>
    public void CheckClientProfileMatch()
    {
        if (tanxContext.PlayerInfos[0].Value.IsHardcore.Value && !tanxContext.CurrentSave.IsHardcore)
        {
            tanxContext.Reset();
            MasterCanvas.Instance.ShowPopupWithClose("Cannot join a hardcore game with a softcore profile!");
        }
        else if (!tanxContext.PlayerInfos[0].Value.IsHardcore.Value && tanxContext.CurrentSave.IsHardcore)
        {
            tanxContext.Reset();
            MasterCanvas.Instance.ShowPopupWithClose("Cannot join a softcore game with a hardcore profile!");
        }
        else if (tanxContext.PlayerInfos[0].Value.LastUnlockedMap[0].Value != tanxContext.CurrentSave.LastUnlockedMap[0])
        {
            tanxContext.Reset();
            MasterCanvas.Instance.ShowPopupWithClose("Selected profile difficulty does not match host difficulty!");
        }
        else if (tanxContext.endlessMode.Value && !tanxContext.CurrentSave.GameCompleted && !GlobalSettings.Instance.UnrestrictedEndlessMode)
        {
            tanxContext.Reset();
            MasterCanvas.Instance.ShowPopupWithClose("Must complete campaign mode before joining an endless game!");
        }
    }

    /// <summary>
    /// After player data has loaded, the server jumps to its highest unlocked planet and selects a
    /// map there, while a client checks that its profile matches. Both then refresh the overlay.
    /// </summary>
    public void InitializeAfterPlayerLoad()
    {
        if (tanxContext.IsServer)
        {
            tanxContext.PlanetIndex.Value = MyPlayerInfo.LastUnlockedMap[1].Value;
            SelectPlanet();
        }
        else
        {
            CheckClientProfileMatch();
        }
        playerOverlayUI.RefreshAll();
        playerOverlayUI.RefreshLoadoutModel();
        playerOverlayUI.UpdateProgressViewer();
        if (tanxContext.GameState.Value == 0)
        {
            UpdateLoadout = true;
        }
        StaticFunctions.CheckForNullSlots(MyPlayerInfo);
    }

    /// <summary>
    /// Server only. Stops any unfinished wave spawn and resets the wave index to WaveMod, the debug
    /// start wave. Spawned objects are removed through NetworkBehaviour.Remove.
    /// </summary>
    public void ClearGame(bool dontClearPlayers = false)
    {
        if (!tanxContext.IsServer)
        {
            return;
        }

        if (activeSpawningCoroutine != null)
        {
            StopCoroutine(activeSpawningCoroutine);
            activeSpawningCoroutine = null;
        }
        playerOverlayUI.centerBonusDetail.GetChild(0).GetComponent<Text>().text = "";
        playerOverlayUI.centerBonusDetail.GetChild(1).GetComponent<Text>().text = "";
        tanxContext.CurrentWaveIndex.Value = tanxContext.WaveMod.Value;
        foreach (var go in tanxContext.SpawnedObjects)
        {
            if (go != null)
            {
                // With dontClearPlayers set, only AI actors and non-actor objects are removed.
                // Afterwards only the local player object is added back to the lists.
                if (!dontClearPlayers || !go.GetComponent<Actor>() || go.GetComponent<Actor>().AI.Value)
                {
                    go.GetComponent<NetworkBehaviour>().Remove();
                }
            }
        }
        tanxContext.AllPlayerObjects.Clear();
        tanxContext.SpawnedObjects.Clear();

        if (dontClearPlayers && MyPlayerGameObject)
        {
            tanxContext.AllPlayerObjects.Add(MyPlayerGameObject.GetComponent<Actor>());
            tanxContext.SpawnedObjects.Add(MyPlayerGameObject);
        }

        AudioListenerHelper.AudioListener.transform.position = Vector3.zero;
        tanxContext.SendUnloadUnusedAssets();
    }

    /// <summary>
    /// While Untouched stays true, each cleared wave adds to the streak. A streak equal to the wave
    /// count announces "Impenetrable!", and any other streak announces "Untouchable X n". The
    /// transition then starts.
    /// </summary>
    public void SwitchStateHelper(bool failed)
    {
        if (Untouched)
        {
            UntouchedStreak++;
            if (UntouchedStreak == tanxContext.Waves.Length)
            {
                SendBonusNotification("Impenetrable!", true, Vector3.zero);
            }
            else
            {
                SendBonusNotification("Untouchable X" + UntouchedStreak, true, Vector3.zero);
            }
        }

        SwitchingStateCoroutine = StartCoroutine(WaitThenSwitchState(failed, false));
    }


    /// <summary>
    /// Debug wave picker: moves WaveMod in steps of one and keeps it within 0–4. The label shows it
    /// counted from 1.
    /// </summary>
    public void ChangeWaveIndex(float amount)
    {
        if (amount == 1 && tanxContext.WaveMod.Value < 4)
        {
            tanxContext.WaveMod.Value++;
        }
        if (amount == -1 && tanxContext.WaveMod.Value > 0)
        {
            tanxContext.WaveMod.Value--;
        }
        playerOverlayUI.DebugPanel.transform.Find("Index").GetComponent<Text>().text = "" + (tanxContext.WaveMod.Value + 1);
    }

    /// <summary>
    /// Destroys each actor's assigned health bar object and player indicator.
    /// </summary>
    public void DestroyHealthBarsAndHighlights()
    {
        foreach (var player in tanxContext.AllPlayerObjects)
        {
            if (player.Value.GetComponent<HealthbarGenerator>().AssignedHealthbarObject != null)
            {
                Destroy(player.Value.GetComponent<HealthbarGenerator>().AssignedHealthbarObject);

            }
            if (player.Value.PlayerIndicator)
            {
                Destroy(player.Value.PlayerIndicator);
            }
        }
    }

    public void ToggleWorldCanvas()
    {
        playerOverlayUI.WorldCanvas.gameObject.SetActive(!playerOverlayUI.WorldCanvas.gameObject.activeSelf);
    }

    /// <summary>
    /// Decides what follows the end of a round, waits, then goes to the lobby, to an endless
    /// checkpoint or to the next wave.
    /// </summary>
    IEnumerator WaitThenSwitchState(bool failed, bool canceled = false)
    {
        // Campaign counts the map as complete when the last wave was just cleared.
        bool mapComplete = tanxContext.CurrentWaveIndex.Value == tanxContext.Waves.Length - 1;

        int wavesCompleted = 0;

        //If we are in endless mode and we've failed after clearing waves, call mapcomplete instead of failed
        if (failed && tanxContext.endlessMode.Value && tanxContext.endlessLevel.Value > EndlessStartLevel && !canceled)
        {
            // For example, starting endless at level 20 and dying at level 23 ends as a completed
            // map with 3 waves.
            mapComplete = true;
            failed = false;
            tanxContext.failed.Value = false;
            wavesCompleted = tanxContext.endlessLevel.Value - EndlessStartLevel;
        }
        //If we are in endless mode, switch to the next wave but don't load a new map
        else if (tanxContext.endlessMode.Value)
        {
            // This branch also runs when endless fails with no progress, so the level rises by one
            // before ReturnToLobby rounds it.
            tanxContext.endlessLevel.Value++;

            SteamStatsAndAchievements.Instance.m_endlessLevel = tanxContext.endlessLevel.Value;
            SteamStatsAndAchievements.Instance.m_bStoreStats = true;

            if (MyPlayerInfo.EndlessLevel.Value < tanxContext.endlessLevel.Value)
            {
                MyPlayerInfo.EndlessLevel.Value = tanxContext.endlessLevel.Value;
                SavePlayer();
            }
            mapComplete = false;
        }
        //Increment wave if everything succeeds
        else if (!failed && !mapComplete)
        {
            // Only a cleared campaign wave that is not the last moves to the next wave.
            tanxContext.CurrentWaveIndex.Value++;
        }

        // Failure removes health bars, flags a hardcore death on hardcore saves and waits 3 s,
        // except when canceled.
        if (failed)
        {
            tanxContext.SendRemoveHealthbars();

            if (tanxContext.endlessMode.Value)
            {
                tanxContext.CreateCenterMessage("No Waves", "Completed!");
            }

            if (!canceled)
            {
                if (tanxContext.CurrentSave.IsHardcore)
                {
                    tanxContext.SendSetHardcoreDeath();
                }

                yield return new WaitForSeconds(3);
            }
        }
        else if (mapComplete)
        {
            // Map complete: sets the flag that blocks the pause menu, awards the near-death
            // achievement to any player who finished with between 0 and 5% health (outside
            // endless), and updates progress.
            tanxContext.SendRemoveHealthbars();
            tanxContext.MapComplete.Value = true;

            foreach (var player in tanxContext.AllPlayerObjects)
            {
                if (!player.Value.AI.Value)
                {
                    var attributes = player.Value.GetComponent<Attributes>();
                    float healthPercent = attributes.GetConsumableAttributeValue(CharacterAttribute.Health) / attributes.GetAttributeValue(CharacterAttribute.Health);
                    if (healthPercent < 0.05f && healthPercent > 0 && !tanxContext.endlessMode.Value)
                    {
                        tanxContext.SendAchUnlock(player.Value, "NEAR_DEATH_VICTORY");
                    }
                }


            }
            // Game completion is sent when the first player's stored progress is the last planet
            // with waveset 7.
            if (tanxContext.PlayerInfos[0].Value.LastUnlockedMap[1].Value == MapHolder.instance.planets.Length - 1 &&
                tanxContext.PlayerInfos[0].Value.LastUnlockedMap[2].Value == 7)
            {
                tanxContext.SendGameComplete();
            }

            // Progress advances only if the finished map is exactly the first player's frontier,
            // so replaying an older map unlocks nothing. LastCompletedWasNew later tunes the loot.
            if (tanxContext.PlayerInfos[0].Value.LastUnlockedMap[1].Value == tanxContext.PlanetIndex.Value &&
                tanxContext.PlayerInfos[0].Value.LastUnlockedMap[2].Value == tanxContext.MapIndex.Value)
            {
                UnlockNextMap();
                tanxContext.LastCompletedWasNew.Value = true;
            }
            else
            {
                tanxContext.LastCompletedWasNew.Value = false;
            }

            if (!TutorialInProgress)
            {
                SavePlayer();
            }

            if (tanxContext.endlessMode.Value)
            {
                if (wavesCompleted == 1)
                {
                    tanxContext.CreateCenterMessage("1 Wave", "Completed!");
                }
                else
                {
                    tanxContext.CreateCenterMessage(wavesCompleted + " Waves", "Completed!");
                }

            }
            else
            {
                tanxContext.CreateCenterMessage(MapHolder.instance.planets[tanxContext.PlanetIndex.Value].PlanetName + " - " + (tanxContext.MapIndex.Value + 1), "Complete");

            }
            yield return new WaitForSeconds(3);

            // Waits 3 s on the banner, then fades out for 0.5 s before the lobby.
            tanxContext.SendTransitionFade(true);
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            // Between campaign or endless waves: save and pause briefly.
            SavePlayer();
            yield return new WaitForSeconds(0.2f);
        }

        // Canceled exits skip the stats and go straight back; a success also opens the loot chest.
        if (mapComplete || failed)
        {
            if (canceled)
            {
                ReturnToLobby(true, failed);
            }
            else
            {
                ReturnToLobby(false, failed);
            }

            if (!failed)
            {
                LootChest.gameObject.SetActive(true);
            }
        }
        else if (tanxContext.endlessMode.Value && tanxContext.endlessLevel.Value > 0 && tanxContext.endlessLevel.Value % 5 == 0)
        {
            // Every fifth endless level fades out and rebuilds the map, because StartGame treats
            // multiples of 5 as a fresh start.
            StartCoroutine(FadeHandler());
        }
        else
        {
            StartGame();
        }
        SwitchingStateCoroutine = null;
    }

    /// <summary>
    /// Holds the fade for 4 s so the map is rebuilt while the screen is covered, then fades back
    /// in.
    /// </summary>
    IEnumerator FadeHandler()
    {
        tanxContext.EndlessFadeIn.Value = true;
        yield return new WaitForSeconds(4.0f);
        StartGame();
        tanxContext.EndlessFadeIn.Value = false;

    }

    /// <summary>
    /// Clients just leave. The server stops any pending transition, runs a canceled failure and
    /// clears the game at once.
    /// </summary>
    public void ExitToMainMenu()
    {
        if (tanxContext.ConnectionType == ConnectionType.Client)
        {
            playerOverlayUI.ExitGame();
            return;
        }
        playerOverlayUI.ExitInGameMenu();
        if (SwitchingStateCoroutine != null)
        {
            StopCoroutine(SwitchingStateCoroutine);
            SwitchingStateCoroutine = null;
        }
        StartCoroutine(WaitThenSwitchState(true, true));
        ClearGame();
    }

    /// <summary>
    /// Server only. For a normal finish it sets creditsEarned = (totalMapExp + bonusExp) ×
    /// (Difficulty + 1); for example, 300 + 50 at Difficulty 0 gives 350. It then shows stats or
    /// the hardcore death screen and returns 0.25 s later. Canceled exits clear and return straight
    /// away.
    /// </summary>
    public void ReturnToLobby(bool canceled, bool failed)
    {
        if (!tanxContext.IsServer)
        {
            return;
        }

        if (!canceled)
        {
            tanxContext.creditsEarned.Value = (totalMapExp + bonusExp) * (Difficulty + 1);
            tanxContext.failed.Value = failed;

            if (!TutorialInProgress)
            {
                if (failed && tanxContext.CurrentSave.IsHardcore)
                {
                    tanxContext.SendShowHardcoreDeath();
                    StartCoroutine(WaitThenReturnToLobby());
                }
                else
                {
                    tanxContext.SendShowStats(!failed);
                    StartCoroutine(WaitThenReturnToLobby());
                }
            }
            else
            {
                ClearGame();
                tanxContext.GameState.Value = 0;
            }
        }
        else
        {
            ClearGame();
            tanxContext.GameState.Value = 0;
        }

        // Endless levels of 5 or more are passed through RoundDownToNearest with step 5 for the
        // next run, and lower levels go back to 0.
        if (tanxContext.endlessLevel.Value >= 5)
            tanxContext.endlessLevel.Value = (int)StaticFunctions.RoundDownToNearest(tanxContext.endlessLevel.Value, 5);
        else
            tanxContext.endlessLevel.Value = 0;

    }

    /// <summary>
    /// The short delay lets the stats or death message go out before objects are cleared and the
    /// state drops to the lobby.
    /// </summary>
    IEnumerator WaitThenReturnToLobby()
    {
        yield return new WaitForSeconds(0.25f);
        ClearGame();
        tanxContext.GameState.Value = 0;
    }

    /// <summary>
    /// Server only. Subtracts 1000 health from every actor that has an AI component.
    /// </summary>
    public void KillAllEnemies()
    {
        if (!tanxContext.IsServer)
        {
            return;
        }

        foreach (var ai in tanxContext.AllPlayerObjects)
        {
            if (!ai.Value.GetComponent<AI>())
                continue;
            ai.Value.GetComponent<Attributes>().GetConsumable(CharacterAttribute.Health).value.Value -= 1000;
        }
    }
    #endregion

    /// <summary>
    /// The stats close button either opens the loot menu or just closes the panel, depending on
    /// giveChest.
    /// </summary>
    public void ShowStats(bool giveChest)
    {
        float earned = tanxContext.creditsEarned.Value;
        playerOverlayUI.ActivatePanel(playerOverlayUI.statPanel, false, 1f);
        playerOverlayUI.StatsCloseBtn.onClick.RemoveAllListeners();
        if (giveChest)
        {
            playerOverlayUI.StatsCloseBtn.onClick.AddListener(playerOverlayUI.ActivateLootMenu);
        }
        else
        {
            playerOverlayUI.StatsCloseBtn.onClick.AddListener(CloseStats);
        }
        upperNotification.GetComponent<Text>().text = "";
        lowerNotification.GetComponent<Text>().text = "";

        // Old rows are collected first and destroyed afterwards, so the holder is not changed
        // while it is being enumerated.
        List<Transform> children = new List<Transform>();
        foreach (Transform child in playerOverlayUI.statHolder)
        {
            children.Add(child);
        }
        foreach (Transform child in children)
        {
            Destroy(child.gameObject);
        }


        playerOverlayUI.statPanel.transform.Find("Stats").Find("EXP Recieved Amount").GetComponent<Text>().text = earned.ToString("F0") + "<size=10>C</size>";
        int index = 1;
        foreach (var pi in tanxContext.PlayerInfos)
        {
            if (!pi.Value.Disconnected.Value)
            {
                GameObject go = Instantiate(playerOverlayUI.statItem);
                go.transform.SetParent(playerOverlayUI.statHolder);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = playerOverlayUI.statHolder.localRotation;
                StatItem si = go.GetComponent<StatItem>();
                AvatarInstance avatar = pi.Value.AvailableAvatars[pi.Value.SelectedAvatarIndex.Value].Value;
                si.AvatarName.text = avatar.AvatarName;
                si.AvatarIcon.sprite = avatar.AvatarIcon;
                si.PlayerName.text = pi.Value.Name.Value;
                if (BrawlMode)
                {
                    si.BG.color = pi.Value.Team.Value == 0 ? Color.red : Color.cyan;
                }
                else
                {
                    si.BG.color = Color.grey;
                }
                ProcessSlotDisplay(avatar.Avatar, si.SlotHolder);
                si.Kills.text = GetStat(pi.Value, Stats.Kills).ToString();
                // Damage stats are stored as negative numbers and flipped here for display.
                si.DamageDealt.text = (GetStat(pi.Value, Stats.DamageDealt) * -1).ToString("F0");
                si.DamageReceived.text = (GetStat(pi.Value, Stats.DamageRecieved) * -1).ToString("F0");
                index++;
            }
        }
    }

    /// <summary>
    /// Returns the first matching stat's value, or 0 when the player has none.
    /// </summary>
    public float GetStat(PlayerInfo info, Stats stat)
    {
        foreach (var s in info.StatList)
        {
            if (s.Value.stat.Value == stat)
            {
                return s.Value.value.Value;
            }
        }
        return 0;
    }

    /// <summary>
    /// Hides the stats, brings back the lobby menus and clears the stat rows.
    /// </summary>
    public void CloseStats()
    {
        playerOverlayUI.DeactivatePanel(playerOverlayUI.statPanel, 0f);
        playerOverlayUI.ActivateImmediate(playerOverlayUI.MenuPanels.gameObject);
        guiCam.gameObject.SetActive(false);
        playerOverlayUI.TransitionFader.alpha = 0;

        var list = new List<Transform>();
        foreach (Transform child in playerOverlayUI.statHolder)
        {
            list.Add(child);
        }
        foreach (var child in list)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// Sets the icon for each of the first four slots by core type; a slot of any other type is
    /// hidden. Needs at least four ActionSlots and four children.
    /// </summary>
    public void ProcessSlotDisplay(Avatar avatar, Transform slotHolder)
    {
        for (int i = 0; i < 4; i++)
        {
            if (avatar.ActionSlots[i] == CoreType.Artillery)
            {
                slotHolder.GetChild(i).GetComponent<Image>().sprite = ArtilleryTypeIcon;
            }
            else if (avatar.ActionSlots[i] == CoreType.Hull)
            {
                slotHolder.GetChild(i).GetComponent<Image>().sprite = HullTypeIcon;
            }
            else if (avatar.ActionSlots[i] == CoreType.Tech)
            {
                slotHolder.GetChild(i).GetComponent<Image>().sprite = TechTypeIcon;
            }
            else if (avatar.ActionSlots[i] == CoreType.Ultimate)
            {
                slotHolder.GetChild(i).GetComponent<Image>().sprite = UltimateTypeIcon;
            }
            else
            {
                slotHolder.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    #region Queueing
    /// <summary>
    /// Bonus messages are dropped in brawl.
    /// </summary>
    public void SendBonusNotification(string bonusName, bool queued, Vector3 pos, int streak = 0)
    {
        if (!BrawlMode)
            tanxContext.CreateBonusMessage(bonusName, pos, queued, streak);
    }


    /// <summary>
    /// A zero amount shows nothing. Otherwise floating text such as "+25c" appears at pos.
    /// </summary>
    public void DisplayCreditDetail(Vector3 pos, float amount)
    {
        if (amount == 0)
            return;
        var go = Instantiate(playerOverlayUI.CreditDetailItem);
        go.transform.SetParent(playerOverlayUI.WorldCanvas.transform);
        go.transform.position = pos;

        go.GetComponent<CreditDetailItem>().primaryText.color = playerOverlayUI.creditDisplayColor;
        go.GetComponent<CreditDetailItem>().subText.color = playerOverlayUI.creditDisplayColor;

        go.GetComponent<CreditDetailItem>().primaryText.text = "+" + amount + "c";
        go.GetComponent<CreditDetailItem>().subText.text = "";
    }

    /// <summary>
    /// Bonus text floats 2 units above pos and plays its animation.
    /// </summary>
    public void DisplayBonusDetail(Vector3 pos, string bonusName, float amount)
    {
        var go = Instantiate(playerOverlayUI.CreditDetailItem);
        go.transform.SetParent(playerOverlayUI.WorldCanvas.transform);
        go.transform.position = new Vector3(pos.x, pos.y + 2, pos.z);

        go.GetComponent<CreditDetailItem>().primaryText.color = playerOverlayUI.bonusDisplayColor;
        go.GetComponent<CreditDetailItem>().subText.color = playerOverlayUI.bonusDisplayColor;

        go.GetComponent<CreditDetailItem>().primaryText.text = bonusName;
        go.GetComponent<CreditDetailItem>().subText.text = "+" + amount + "c";
        go.GetComponent<Animation>().Play();

        go.GetComponent<CreditDetailItem>().bonus = true;
    }



    #endregion

    /// <summary>
    /// Each player gets the amount cut down to an int. In game, with bonus set, the uncut amount is
    /// added to totalMapExp; for example, 12.7 gives +12 each and 12.7 toward map experience.
    /// </summary>
    public void GiveCreditsToAll(float amount, bool bonus = true)
    {
        foreach (var info in tanxContext.PlayerInfos)
        {
            info.Value.Credits.Value += (int)amount;
        }
        if (tanxContext.GameState.Value == 1 & bonus)
        {
            totalMapExp += amount;
        }
        tanxContext.SendRefreshCreditDisplay();
    }

    /// <summary>
    /// The local total never drops below 0, even for negative amounts.
    /// </summary>
    public void GiveCreditsToSelf(float amount)
    {
        MyPlayerInfo.Credits.Value += (int)amount;
        if (MyPlayerInfo.Credits.Value < 0)
            MyPlayerInfo.Credits.Value = 0;
        tanxContext.SendRefreshCreditDisplay();
    }

    /// <summary>
    /// UnlimitedCredits skips the deduction but the purchase is still tracked and saved.
    /// </summary>
    public void SpendCredits(float amount)
    {
        if (!GlobalSettings.Instance.UnlimitedCredits)
            MyPlayerInfo.Credits.Value -= (int)amount;
        if (GlobalSettings.Instance.TrackPurchases)
            GlobalSettings.Instance.PurchaseTracker += amount;
        RefreshCreditDisplay();
        SavePlayer();
    }

    /// <summary>
    /// The shown value is the credits minus UpgradeTracker.TotalSpent. It is formatted with
    /// thousands separators, so 12345 reads "12,345", and the "C" is sized by GetFontSizeFraction
    /// with fraction 0.7. Brawl shows "n/a" everywhere.
    /// </summary>
    public void RefreshCreditDisplay()
    {
        if (MyPlayerInfo == null)
            return;
        if (BrawlMode)
        {
            playerOverlayUI.CreditAmt.text = "n/a";
            playerOverlayUI.CoreSelection.CreditsAmt.text = "n/a";
            playerOverlayUI.AvatarSelection.CreditsAmt.text = "n/a";
            playerOverlayUI.CreditAmtInGame.text = "n/a";
            playerOverlayUI.StoreCredits.text = "n/a";
            playerOverlayUI.LoadoutCredits.text = "n/a";
        }
        else
        {
            float fraction = 0.7f;
            float credits = MyPlayerInfo.Credits.Value - playerOverlayUI.UpgradeTracker.TotalSpent;
            playerOverlayUI.CreditAmt.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.CreditAmt, fraction) + ">C</size>";
            playerOverlayUI.CoreSelection.CreditsAmt.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.CoreSelection.CreditsAmt, fraction) + ">C</size>";
            playerOverlayUI.AvatarSelection.CreditsAmt.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.AvatarSelection.CreditsAmt, fraction) + ">C</size>";
            playerOverlayUI.CreditAmtInGame.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.CreditAmtInGame, fraction) + ">C</size>";
            playerOverlayUI.StoreCredits.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.StoreCredits, fraction) + ">C</size>";
            playerOverlayUI.LoadoutCredits.text = "<color=#FFFFFF>Credits:</color> " + credits.ToString("#,##0") + "<size=" + StaticFunctions.GetFontSizeFraction(playerOverlayUI.LoadoutCredits, fraction) + ">C</size>";
        }
    }
    public void SendTextEffect(string message)
    {
        tanxContext.CenterTextMessageQueue.Add(message);
    }

    /// <summary>
    /// Writes nothing while DisableSaving is set.
    /// </summary>
    public void SavePlayer(PlayerInfo info)
    {
        if (!GlobalSettings.Instance.DisableSaving)
        {
            PlayerSave.Save(info);
        }
    }

    public void SavePlayer()
    {
        SavePlayer(MyPlayerInfo);
    }

    #region Loot

    //Returns 0-4, based on the percentage given
    private int GetLootClass(float min, float max)
    {
        // Bands of 20 decide the class. For example, 20 gives 0, 45 gives 2 and 95 gives 4.
        float value = UnityEngine.Random.Range(min, max);
        // Replaying a boss map (MapIndex 3 or 7) that did not unlock anything pins the roll to
        // min.
        if (!tanxContext.LastCompletedWasNew.Value)
        {
            if (tanxContext.MapIndex.Value == 3 || tanxContext.MapIndex.Value == 7)
            {
                value = min;
            }
        }

        if (value <= 20)
            return 0;
        if (value <= 40)
            return 1;
        if (value <= 60)
            return 2;
        if (value <= 80)
            return 3;
        return 4;
    }

    public void GenerateLoot(WaveSet waveSet)
    {
        List<Item> itemList = new List<Item>();
        List<int> credits = new List<int>();

        // Gives 1–4 items: class + 1, capped at 4, so class 4 also gives 4.
        int amount = GetLootClass(waveSet.MinAmount, waveSet.MaxAmount) + 1;
        if (amount > 4)
            amount = 4;

        List<ItemRarity> coreRarities = new List<ItemRarity>();
        List<ItemRarity> avatarRarities = new List<ItemRarity>();

        for (int i = 0; i < amount; i++)
        {
            // Each item rolls its own rarity class, and endless always uses class 4.
            int rarityIndex = GetLootClass(waveSet.MinQuality, waveSet.MaxQuality);
            if (tanxContext.endlessMode.Value)
                rarityIndex = 4;
            var possibleLoot = Items.Where(il => il.Rarities.Contains((ItemRarity)rarityIndex) && !il.RemoveFromLoot).ToList();
            var possibleAvatars = AvatarHolder.instance.avatars.Where(a => a.Rarities.Contains((ItemRarity)rarityIndex) && !a.RemoveFromLoot).ToList();
            var possibleCores = CoreHolder.instance.cores.Where(c => !c.OnlyUsableByAI && !c.RemoveFromLoot && c.Rarities.Contains((ItemRarity)rarityIndex)).ToList();
            // Nothing is given unless some item in Items has that rarity.
            if (possibleLoot.Count > 0)
            {
                //Generate a number between 1-100, if it's less than 20, we generate a hull
                if (UnityEngine.Random.Range(1, 101) < 20)
                {
                    // The 1–100 roll picks an avatar on 19 values. If no avatar fits, that draw
                    // gives nothing rather than a core.
                    if (possibleAvatars.Count > 0)
                    {
                        itemList.Add(possibleAvatars[UnityEngine.Random.Range(0, possibleAvatars.Count)]);
                        avatarRarities.Add((ItemRarity)rarityIndex);
                    }
                }
                else if (possibleCores.Count > 0)
                {
                    itemList.Add(possibleCores[UnityEngine.Random.Range(0, possibleCores.Count)]);
                    coreRarities.Add((ItemRarity)rarityIndex);
                }
            }

        }

        int creditAmount;
        if (tanxContext.endlessMode.Value)
        {
            creditAmount = StaticFunctions.GetCreditLootValue(tanxContext.endlessLevel.Value);
        }
        else
        {
            creditAmount = StaticFunctions.GetCreditLootValue(tanxContext.PlanetIndex.Value, tanxContext.MapIndex.Value);
        }
        // Replaying a boss map that unlocked nothing quarters the credits; for example, 400
        // becomes 100.
        if (!tanxContext.LastCompletedWasNew.Value)
        {
            if (tanxContext.MapIndex.Value == 3 || tanxContext.MapIndex.Value == 7)
            {
                creditAmount = creditAmount / 4;
            }
        }
        credits.Add(creditAmount);

        //Give items

        List<Core> cores = new List<Core>();
        List<Avatar> avatars = new List<Avatar>();

        foreach (var item in itemList)
        {
            if (item is Core core)
            {
                cores.Add(core);
            }
            if (item is Avatar avatar)
            {
                avatars.Add(avatar);
            }
        }
        // The rarity lists were filled in the same order as each type's items, so the parallel
        // arrays line up.
        var avatarInstances = AddAvatarInstances(MyPlayerInfo, avatars.ToArray(), avatarRarities.ToArray());

        var coreInstances = AddCoreInstances(MyPlayerInfo, cores.ToArray(), coreRarities.ToArray());

        //Modify the loot based on percentage

        foreach (var av in avatarInstances)
        {
            int damageRoll = UnityEngine.Random.Range(1, 101);
            int healthRoll = UnityEngine.Random.Range(1, 101);
            // Damage mod by roll: 99–100 gives 30, 91–98 gives 20, 71–90 gives 10, 31–70 gives 0,
            // 6–30 gives -10 and 1–5 gives -20.
            if (damageRoll > 98)
            {
                av.AvatarDamageMod.Value = 30;
            }
            else if (damageRoll > 90)
            {
                av.AvatarDamageMod.Value = 20;
            }
            else if (damageRoll > 70)
            {
                av.AvatarDamageMod.Value = 10;
            }
            else if (damageRoll > 30)
            {
                av.AvatarDamageMod.Value = 0;
            }
            else if (damageRoll > 5)
            {
                av.AvatarDamageMod.Value = -10;
            }
            else
            {
                av.AvatarDamageMod.Value = -20;
            }

            // Any result below 30 also gets 0–9 added, so a rolled 10 ends between 10 and 19.
            if (av.AvatarDamageMod.Value < 30)
            {
                av.AvatarDamageMod.Value += UnityEngine.Random.Range(0, 10);
            }

            // Endless adds level × avatarPerLevelDmgBonus on top.
            if (tanxContext.endlessMode.Value)
            {
                av.AvatarDamageMod.Value += tanxContext.endlessLevel.Value * GlobalSettings.Instance.avatarPerLevelDmgBonus;
            }

            // A negative damage mod switches to the kinder health table: 81–98 gives 20, 31–80
            // gives 10, 6–30 gives 0 and only 1–2 gives -20.
            if (av.AvatarDamageMod.Value < 0)
            {
                if (healthRoll > 98)
                {
                    av.AvatarHealthMod.Value = 30;
                }
                else if (healthRoll > 80)
                {
                    av.AvatarHealthMod.Value = 20;
                }
                else if (healthRoll > 30)
                {
                    av.AvatarHealthMod.Value = 10;
                }
                else if (healthRoll > 5)
                {
                    av.AvatarHealthMod.Value = 0;
                }
                else if (healthRoll > 2)
                {
                    av.AvatarHealthMod.Value = -10;
                }
                else
                {
                    av.AvatarHealthMod.Value = -20;
                }
            }
            else
            {
                // Health mod otherwise: 99–100 gives 30, 91–98 gives 20, 81–90 gives 10, 31–80
                // gives 0, 11–30 gives -10 and 1–10 gives -20.
                if (healthRoll > 98)
                {
                    av.AvatarHealthMod.Value = 30;
                }
                else if (healthRoll > 90)
                {
                    av.AvatarHealthMod.Value = 20;
                }
                else if (healthRoll > 80)
                {
                    av.AvatarHealthMod.Value = 10;
                }
                else if (healthRoll > 30)
                {
                    av.AvatarHealthMod.Value = 0;
                }
                else if (healthRoll > 10)
                {
                    av.AvatarHealthMod.Value = -10;
                }
                else
                {
                    av.AvatarHealthMod.Value = -20;
                }
            }

            if (av.AvatarHealthMod.Value < 30)
            {
                av.AvatarHealthMod.Value += UnityEngine.Random.Range(0, 10);
            }

            if (tanxContext.endlessMode.Value)
            {
                av.AvatarHealthMod.Value += tanxContext.endlessLevel.Value * GlobalSettings.Instance.avatarPerLevelHealthBonus;
            }
        }

        foreach (var ci in coreInstances)
        {
            int damageRoll = UnityEngine.Random.Range(1, 101);

            // Only cores whose base action has some health consumable effect get a damage mod; all
            // others are set to 0.
            if (!ci.Core.BaseActionInfo.Effects.Where(eff =>
            eff.effects.consumableEffects.Where(ce => ce.consumableAttribute == CharacterAttribute.Health).Any()).Any())
            {
                ci.CoreDamageMod.Value = 0;
            }
            else
            {
                // Core table: 99–100 gives 30, 91–98 gives 20, 71–90 gives 10, 21–70 gives 0 and
                // 1–20 gives -10, followed by the same 0–9 top-up and endless bonus.
                if (damageRoll > 98)
                {
                    ci.CoreDamageMod.Value = 30;
                }
                else if (damageRoll > 90)
                {
                    ci.CoreDamageMod.Value = 20;
                }
                else if (damageRoll > 70)
                {
                    ci.CoreDamageMod.Value = 10;
                }
                else if (damageRoll > 20)
                {
                    ci.CoreDamageMod.Value = 0;
                }
                else
                {
                    ci.CoreDamageMod.Value = -10;
                }
                if (ci.CoreDamageMod.Value < 30)
                {
                    ci.CoreDamageMod.Value += UnityEngine.Random.Range(0, 10);
                }

                if (tanxContext.endlessMode.Value)
                {
                    ci.CoreDamageMod.Value += tanxContext.endlessLevel.Value * GlobalSettings.Instance.corePerLevelDmgBonus;
                }
            }

        }

        //Give Credits
        GiveCreditsToSelf(credits.Sum());

        //Build list
        foreach (var avatarInstance in avatarInstances)
        {
            // Visuals are appended in the order avatars, cores, credits. LootItemVisuals is not
            // cleared here.
            ItemVisual visual = Instantiate(playerOverlayUI.ItemVisualPrefab, playerOverlayUI.LootItemPanel.transform);
            visual.playerOverlayUI = playerOverlayUI;
            visual.AvatarInstance = avatarInstance;
            LootChest.LootItemVisuals.Add(visual);
        }

        foreach (var coreInstance in coreInstances)
        {
            ItemVisual visual = Instantiate(playerOverlayUI.ItemVisualPrefab, playerOverlayUI.LootItemPanel.transform);
            visual.playerOverlayUI = playerOverlayUI;
            visual.CoreInstance = coreInstance;
            LootChest.LootItemVisuals.Add(visual);
        }

        foreach (var credit in credits)
        {
            ItemVisual visual = Instantiate(playerOverlayUI.ItemVisualPrefab, playerOverlayUI.LootItemPanel.transform);
            visual.playerOverlayUI = playerOverlayUI;
            visual.CreditsValue = credit;
            // Credit entries cannot be quick-sold.
            visual.QuickSellBtn.gameObject.SetActive(false);
            LootChest.LootItemVisuals.Add(visual);
        }

        playerOverlayUI.ActivatePanel(playerOverlayUI.LootItemPanel, false, 1.0f);

        // Reveals the visuals one by one, 0.25 s apart, in list order.
        StartCoroutine(GradualItemShow(LootChest.LootItemVisuals));

        RefreshCreditDisplay();
    }

    IEnumerator GradualItemShow(List<ItemVisual> visuals)
    {
        playerOverlayUI.LootMenuNote.ActivateCG(1.0f);
        foreach (var visual in visuals)
        {
            yield return new WaitForSeconds(0.25f);
            visual.PlaySpawnSound();
            visual.GetComponent<Animation>().Play();
        }
    }

    #endregion

    #region Cores

    /// <summary>
    /// Any core type other than Artillery, Hull or Tech gets the Ultimate icon.
    /// </summary>
    public Sprite GetCoreIcon(Core core)
    {
        if (core.CoreType == CoreType.Artillery)
        {
            return ArtilleryTypeIcon;
        }
        if (core.CoreType == CoreType.Hull)
        {
            return HullTypeIcon;
        }
        if (core.CoreType == CoreType.Tech)
        {
            return TechTypeIcon;
        }
        return UltimateTypeIcon;
    }

    /// <summary>
    /// Unknown slot types also get the Ultimate icon here, whereas ProcessSlotDisplay hides them.
    /// </summary>
    public Sprite GetSlotTypeIcon(Avatar avatar, int slotIndex)
    {
        if (avatar.ActionSlots[slotIndex] == CoreType.Artillery)
        {
            return ArtilleryTypeIcon;
        }
        if (avatar.ActionSlots[slotIndex] == CoreType.Hull)
        {
            return HullTypeIcon;
        }
        if (avatar.ActionSlots[slotIndex] == CoreType.Tech)
        {
            return TechTypeIcon;
        }
        return UltimateTypeIcon;
    }

    /// <summary>
    /// Adds the new instance to the player and saves, except during the tutorial.
    /// </summary>
    public CoreInstance AddCoreInstance(PlayerInfo info, Core core, ItemRarity rarity, bool isStoreItem = false)
    {
        var newInstance = tanxContext.CreateCoreInstance(core.Guid, rarity);

        newInstance.IsStoreItem.Value = isStoreItem;
        info.AvailableCores.Add(newInstance);

        if (!TutorialInProgress)
            SavePlayer();

        return newInstance;
    }

    /// <summary>
    /// Saves once after all the instances are added; rarities[i] pairs with cores[i].
    /// </summary>
    public List<CoreInstance> AddCoreInstances(PlayerInfo info, Core[] cores, ItemRarity[] rarities)
    {
        var returnList = new List<CoreInstance>();

        for (int i = 0; i < cores.Length; i++)
        {
            var newInstance = tanxContext.CreateCoreInstance(cores[i].Guid, rarities[i]);
            info.AvailableCores.Add(newInstance);
            returnList.Add(newInstance);
        }
        if (!TutorialInProgress)
            SavePlayer();
        return returnList;
    }

    /// <summary>
    /// Unlike the other add methods, this one saves even during the tutorial.
    /// </summary>
    public AvatarInstance AddAvatarInstance(PlayerInfo info, Avatar avatar, ItemRarity rarity, bool isStoreItem = false)
    {
        var newInstance = tanxContext.CreateAvatarInstance(avatar.Guid, rarity);

        newInstance.IsStoreItem.Value = isStoreItem;
        info.AvailableAvatars.Add(newInstance);

        SavePlayer();

        return newInstance;
    }

    public List<AvatarInstance> AddAvatarInstances(PlayerInfo info, Avatar[] avatars, ItemRarity[] rarities)
    {
        var returnList = new List<AvatarInstance>();

        for (int i = 0; i < avatars.Length; i++)
        {

            var newInstance = tanxContext.CreateAvatarInstance(avatars[i].Guid, rarities[i]);
            info.AvailableAvatars.Add(newInstance);
            returnList.Add(newInstance);
        }

        if (!TutorialInProgress)
            SavePlayer();

        return returnList;
    }
    #endregion

    /// <summary>
    /// Zeroes every stat for every player; StartGame calls it on each fresh map.
    /// </summary>
    public void ClearStats()
    {
        foreach (var p in tanxContext.PlayerInfos)
        {
            foreach (var s in p.Value.StatList)
            {
                s.Value.value.Value = 0;
            }
        }
    }

    /// <summary>
    /// Matches on Guid and returns null when nothing matches.
    /// </summary>
    public static AvatarBase GetAvatarFromName(string avatarName)
    {
        foreach (var av in AvatarHolder.instance.avatars)
        {
            if (avatarName == av.Guid)
            {
                return av;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets every entry with that stat, whereas GetPlayerStat reads only the first.
    /// </summary>
    public static void SetPlayerStat(PlayerInfo info, Stats stat, float value)
    {
        foreach (var s in info.StatList)
        {
            if (s.Value.stat.Value == stat)
            {
                s.Value.value.Value = value;
            }
        }
    }

    public static void ModifyPlayerStat(PlayerInfo info, Stats stat, float value)
    {
        foreach (var s in info.StatList)
        {
            if (s.Value.stat.Value == stat)
            {
                s.Value.value.Value += value;
            }
        }
    }

    public static float GetPlayerStat(PlayerInfo info, Stats stat)
    {
        foreach (var s in info.StatList)
        {
            if (s.Value.stat.Value == stat)
            {
                return s.Value.value.Value;
            }
        }
        return 0.0f;
    }

    /// <summary>
    /// Finds how far along direction a teleport can go. The ray is cut short at the nearest
    /// boundary-type material. The point is then pulled back 1 unit and stepped back 0.1 at a time
    /// until a 0.5-radius sphere overlaps nothing other than actors, projectiles, particle or
    /// ragdoll planes and terrain colliders. For example, with a boundary at 6 the first try is at
    /// 5, then 4.9, and so on. Origin is returned once less than 1 unit is left.
    /// </summary>
    public static Vector3 GetTeleportLocation(CollisionMaterial[] materialsToGoThrough, Vector3 origin, Vector3 direction, float maxDistance)
    {
        Ray ray = new Ray(origin, direction);
        float distance = maxDistance;

        foreach (var hit in Physics.RaycastAll(ray, maxDistance))
        {
            var hitMaterials = hit.collider.gameObject.GetComponent<CollisionMaterials>();
            if (hitMaterials)
            {
                if (hitMaterials.Materials.Where(c => c.name == "boundaryCollisionMaterial" || c.name == "notTraversableBoundary").Any() &&
                    hit.distance < distance)
                {
                    distance = hit.distance;
                }
            }
        }

        float offset = 1f;
        if (distance < offset)
            return origin;

        bool found = false;
        while (!found)
        {
            if (distance < offset)
                return origin;

            var overlaps = Physics.OverlapSphere(origin + direction * (distance - offset), 0.5f).ToList();
            var ignored = new List<Collider>();
            ignored.AddRange(overlaps.Where(col => col.gameObject.GetComponent<ParticleGroundCollider>()).ToList());
            ignored.AddRange(overlaps.Where(col => col.gameObject.GetComponent<RagdollPlane>()).ToList());
            ignored.AddRange(overlaps.Where(col => col.gameObject.GetComponentInParent<Actor>()).ToList());
            ignored.AddRange(overlaps.Where(col => col.gameObject.GetComponent<Projectile>()).ToList());
            ignored.AddRange(overlaps.Where(col => col.gameObject.GetComponent<ActableTerrainCollider>()).ToList());

            foreach (var col in ignored)
            {
                overlaps.Remove(col);
            }

            if (overlaps.Count != 0)
                distance -= 0.1f;
            else
                found = true;
        }
        return origin + direction * (distance - offset);
    }

    /// <summary>
    /// Renders the loadout camera into its target texture and copies it into a new Texture2D.
    /// ReadPixels reads whichever RenderTexture is active, so the previous active texture is
    /// restored afterwards.
    /// </summary>
    public void UpdateLoadoutImage()
    {
        // Make a new texture and read the active Render Texture into it.
        var loadoutCam = tanxContext.loadoutCam;
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = loadoutCam.targetTexture;

        loadoutCam.Render();

        Texture2D image = new Texture2D(loadoutCam.targetTexture.width, loadoutCam.targetTexture.height);
        image.ReadPixels(new Rect(0, 0, loadoutCam.targetTexture.width, loadoutCam.targetTexture.height), 0, 0);
        image.Apply();
        RenderTexture.active = currentRT;

        // The previous copy is destroyed before the new one is shown, so each refresh does not
        // leave a texture behind.
        Destroy(loadoutImage);
        playerOverlayUI.LoadoutImage.texture = loadoutImage = image;
    }

    /// <summary>
    /// -1 gives null. Other indexes go into a fresh copy of AvailableCores. An index past the end
    /// is logged and then throws from the list indexer.
    /// </summary>
    public CoreInstance GetCoreInstanceByIndex(int index)
    {
        if (index == -1)
            return null;

        var allCores = new List<CoreInstance>();
        foreach (var availableCore in MyPlayerInfo.AvailableCores)
        {
            allCores.Add(availableCore.Value);
        }
        if (index >= allCores.Count)
        {
            Debug.Log(index + " " + allCores.Count);
        }
        return allCores[index];
    }

    /// <summary>
    /// Runs once, from Update, once an avatar is selected. Filled slots get their instance on both
    /// button sets. Empty slots show their slot type icon, and the selector button's name is
    /// cleared.
    /// </summary>
    public void InitializeCoreInfo()
    {
        for (int i = 0; i < SelectedAvatar.Avatar.ActionSlots.Length; i++)
        {
            if (EquippedCoreInstances[i] != null)
            {
                selectedCoreButtons[i].GetComponent<CoreButton>().CoreInstance = EquippedCoreInstances[i];
                loadoutSelectedCoreButtons[i].GetComponent<CoreButton>().CoreInstance = EquippedCoreInstances[i];
            }
            else
            {
                selectedCoreButtons[i].GetComponent<CoreButton>().CoreTypeIcon.sprite = GetSlotTypeIcon(SelectedAvatar.Avatar, i);
                selectedCoreButtons[i].GetComponent<CoreButton>().CoreName.text = "";

                loadoutSelectedCoreButtons[i].GetComponent<CoreButton>().CoreTypeIcon.sprite = GetSlotTypeIcon(SelectedAvatar.Avatar, i);
            }
        }
    }

    /// <summary>
    /// Any slot already holding this instance is emptied first, so an instance sits in at most one
    /// slot. The AvailableCores index (-1 for null) is then stored and both button sets are
    /// updated. For example, moving an instance from slot 0 to slot 2 leaves slot 0 at -1.
    /// </summary>
    public void EquipCore(CoreInstance coreInstance, int slotIndex)
    {
        for (int i = 0; i < MyPlayerInfo.EquippedCoreIndexes.Count.Value; i++)
        {

            // With a null instance, every empty slot matches, because GetCoreInstanceByIndex(-1)
            // returns null; those slots are simply emptied again.
            if (GetCoreInstanceByIndex(MyPlayerInfo.EquippedCoreIndexes[i].Value) == coreInstance)
            {
                UnequipCore(i);
            }
        }

        int coreIndex = -1;
        if (coreInstance != null)
        {
            coreIndex = MyPlayerInfo.AvailableCores.IndexOf(coreInstance);
        }

        MyPlayerInfo.EquippedCoreIndexes[slotIndex].Value = coreIndex;

        selectedCoreButtons[slotIndex].GetComponent<CoreButton>().CoreInstance = coreInstance;
        loadoutSelectedCoreButtons[slotIndex].GetComponent<CoreButton>().CoreInstance = coreInstance;
    }

    public void UnequipCore(int slotIndex)
    {
        MyPlayerInfo.EquippedCoreIndexes[slotIndex].Value = -1;

        selectedCoreButtons[slotIndex].GetComponent<CoreButton>().CoreInstance = null;
        loadoutSelectedCoreButtons[slotIndex].GetComponent<CoreButton>().CoreInstance = null;
    }

    /// <summary>
    /// The newest message goes first.
    /// </summary>
    public void AddMessage(string message)
    {
        tanxContext.Messages.Insert(0, message);
    }
    /// <summary>
    /// Renders the loadout preview after the frame's updates when requested. Camera following is
    /// skipped while the menu panels are open.
    /// </summary>
    private void LateUpdate()
    {
        if (UpdateLoadout)
        {
            UpdateLoadoutImage();
            UpdateLoadout = false;
        }

        if (playerOverlayUI.MenuPanels.gameObject.activeSelf)
        {
            return;
        }

        //Camera Tracking

        if (cameraTrackedObject != null && cameraTracking)
        {
            // The rig moves toward the target at 10 units per second; for example, a gap of 5
            // units closes in 0.5 s.
            Vector3 newPos = new Vector3(cameraTrackedObject.transform.position.x, camY, cameraTrackedObject.transform.position.z - camZ);
            tanxContext.ContextCamera.transform.parent.position = Vector3.MoveTowards(tanxContext.ContextCamera.transform.parent.position, newPos, Time.deltaTime * 10);
        }
    }

    /// <summary>
    /// Jumps straight to the tracked object; cameraTrackedObject must be set.
    /// </summary>
    public void SnapCamera()
    {
        Vector3 newPos = new Vector3(cameraTrackedObject.transform.position.x, camY, cameraTrackedObject.transform.position.z - camZ);
        tanxContext.ContextCamera.transform.parent.position = newPos;
    }

    /// <summary>
    /// Absolute Time.time deadlines, set when a game starts.
    /// </summary>
    public float NextConsumableSpawn = 0;
    public float NextDropSpawn = 0;

    /// <summary>
    /// StartGame sets this on each fresh map; SwitchStateHelper counts a streak while it stays set.
    /// </summary>
    public bool Untouched = false;

    public int UntouchedStreak = 0;

    #region cheats

    float CheatTime;

    /// <summary>
    /// Works only with AllowCheats on and both Shift keys held; letting either go resets the ramp.
    /// </summary>
    private void RunCheats()
    {
        if (!GlobalSettings.Instance.AllowCheats)
            return;
        if (!Input.GetKey(KeyCode.RightShift) || !Input.GetKey(KeyCode.LeftShift))
        {
            CheatTime = 0;
            return;
        }

        // Credits per frame = floor((1000 + 10^(3t)) × dt), where t is how long = or - has been
        // held. At 60 fps, t = 0 gives 16, t = 1 gives 33 and t = 2 gives about 16,683.
        int credit = Mathf.FloorToInt((1000 + Mathf.Pow(10, CheatTime * 3)) * Time.deltaTime);
        if (Input.GetKey(KeyCode.Equals))
        {
            GiveCreditsToSelf(credit);
        }

        if (Input.GetKey(KeyCode.Minus))
        {
            GiveCreditsToSelf(-credit);
        }

        if (Input.GetKeyDown(KeyCode.K))
        {
            GlobalSettings.Instance.DisableBonusDisplay = !GlobalSettings.Instance.DisableBonusDisplay;
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            GlobalSettings.Instance.DisableAIActions = !GlobalSettings.Instance.DisableAIActions;
        }

        if (Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.Minus))
        {
            CheatTime += Time.deltaTime;
        }
        else
        {
            CheatTime = 0;
        }

        // Right bracket advances map progress through UnlockNextMap; K, A, D and C toggle global
        // settings.
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            UnlockNextMap();
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            GlobalSettings.Instance.ReciduDamage = !GlobalSettings.Instance.ReciduDamage;
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            GlobalSettings.Instance.RedicuCoolDowns = !GlobalSettings.Instance.RedicuCoolDowns;
        }
    }

    #endregion

    /// <summary>
    /// Nothing else runs until Load has finished. Then chat, state and fader run every frame, core
    /// buttons are set up once an avatar is known, and the cheat keys are checked last.
    /// </summary>
    private void Update()
    {
        Load();
        if (!_loaded)
            return;

        UpdateChatMessages();
        UpdateState();
        fader.FadedIn = tanxContext.EndlessFadeIn.Value;

        if (MyPlayerInfo && !CoresInitialized)
        {
            if (SelectedAvatar != null)
            {
                CoresInitialized = true;
                InitializeCoreInfo();
            }
        }
        RunCheats();
    }

    /// <summary>
    /// When false, LateUpdate stops moving the camera rig.
    /// </summary>
    public bool cameraTracking = true;

    /// <summary>
    /// When false, every map counts as unlocked for selection and for the start button.
    /// </summary>
    public bool lockMaps = true;

    private void FixedUpdate()
    {

    }

    /// <summary>
    /// Disconnected players are ignored, and every connected player, the host included, must be
    /// Ready. An empty list gives true.
    /// </summary>
    public bool CheckIfAllReady()
    {
        foreach (var p in tanxContext.PlayerInfos)
        {
            if (p.Value.Disconnected.Value == false && p.Value.Ready.Value == false)
            {
                return false;
            }
        }
        return true;
    }
}
