/*
 * Runs one game instance of a Unity networked tank game: it builds the start screen, wires its
 * buttons to single-player, hosting and joining flows, and then holds the shared state (player
 * infos, waves, game mode, spawn counters, spawned objects) that the TanxController, actors and
 * projectiles read. Most gameplay operations come in two halves: a public method fills a nested
 * Creator or Sender with NF fields, and that class's CreateBody or SendBody does the work, often
 * calling back into this context. ListInitializer must run before PlayerInfos and the other NLists
 * are used, and tanxController must exist before AddPlayerInfo, CreatePlayerObject and most
 * senders run. Most spawned actors, projectiles, effects, maps and pickups are recorded in
 * SpawnedObjects, and actors also in AllPlayerObjects.
 */
using PELDADOR.Networking2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Strobotnik.GUA;
using TMPro;
using UnityEngine.Events;

namespace PELDADOR.Networking2 {

    /// <summary>
    /// Fields typed NF…, NFInt, NFBool or NList hold their data in .Value and are made through New
    /// (see ListInitializer). Plain fields such as aiIndex, team1SpawnIndex and PlayingSingle are
    /// ordinary members of this instance, which is why resetting aiIndex needs its own sender.
    /// </summary>
    public class TanxContext : Context {

        /// <summary>
        /// Awake copies the prefab into startScreen. The instance is hidden when a game starts and
        /// shown again by OnServerDisconnection when the host leaves.
        /// </summary>
        public TanxScreenStart startScreenPrefab;
        public TanxScreenStart startScreen;

        /// <summary>
        /// tanxController is made by CreateTanxController, either directly in the play and host
        /// flows or in InitializeClient once a client's own PlayerInfo exists. Much of this class
        /// uses it without a null check, so those paths assume a game has started.
        /// </summary>
        public TanxController tanxControllerPrefab;
        public TanxController tanxController;

        /// <summary>
        /// Start instantiates both scene prefabs, parents them to this context and gives them fixed
        /// local poses.
        /// </summary>
        public GameObject mainMenuScenePrefab;
        public GameObject mainMenuScene;

        public GameObject loadoutScenePrefab;
        public GameObject loadoutScene;

        /// <summary>
        /// Loaded in Awake from PlayerSave.GetPlayerSaves.
        /// </summary>
        public List<PlayerSave> playerSaves;
        /// <summary>
        /// Holds a PlayerSave.SaveIndex value, not a position in playerSaves. CurrentSave and
        /// SaveHelper both use it that way.
        /// </summary>
        public int selectedSaveIndex;

        public GameObject profileObjPrefab;

        /// <summary>
        /// Returns the save whose SaveIndex equals selectedSaveIndex. If none matches, it falls
        /// back to the first save and rewrites selectedSaveIndex, so reading it can change state.
        /// For example, with saves indexed 2 and 5 and selectedSaveIndex 3, it returns save 2 and
        /// selectedSaveIndex becomes 2. With no saves it returns null.
        /// </summary>
        public PlayerSave CurrentSave {
            get {
                foreach (var item in playerSaves)
                {
                    if(item.SaveIndex == selectedSaveIndex)
                    {
                        return item;
                    }
                }
                if (playerSaves.Count > 0)
                {
                    selectedSaveIndex = playerSaves[0].SaveIndex;
                    return playerSaves[0];
                } else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Backing cache for loadoutCam.
        /// </summary>
        private Camera _loadoutCam;

        /// <summary>
        /// Finds the first Camera under tanxController on first use and caches it. Because this is
        /// a Unity object comparison, a destroyed camera also reads as null and triggers a fresh
        /// lookup.
        /// </summary>
        public Camera loadoutCam {
            get {
                if(_loadoutCam == null)
                {
                    _loadoutCam = tanxController.GetComponentInChildren<Camera>();
                }
                return _loadoutCam;
            }
        }

        /// <summary>
        /// PlayerInfos is used by position: MyPlayerInfo treats ConnectionId as an index into it,
        /// while AddPlayerInfo and OnClientDisconnection search by each entry's ConnectionId field.
        /// Entries are only flagged Disconnected, never removed, which keeps positions stable.
        /// </summary>
        public NList<NF<PlayerInfo>, PlayerInfo> PlayerInfos;

        /// <summary>
        /// Builds a new list on every read, keeping PlayerInfos order and skipping entries flagged
        /// Disconnected. CreatePlayerObject uses a player's position in this list as its indicator
        /// colour index.
        /// </summary>
        public List<PlayerInfo> ConnectedPlayerInfos {
            get {

                List<PlayerInfo> foundInfos = new List<PlayerInfo>();

                foreach (var item in PlayerInfos)
                {
                    if (!item.Value.Disconnected.Value)
                    {
                        foundInfos.Add(item.Value);
                    }
                }

                return foundInfos;

            }
        }

        /// <summary>
        /// The waves of the selected wave set on the current map. Both tanxController.map and
        /// tanxController.WaveSetIndex must be set before it is read.
        /// </summary>
        [HideInInspector]
        public Wave[] Waves {
            get {
                return tanxController.map.WaveSets[tanxController.WaveSetIndex].Waves;
            }
        }

        /// <summary>
        /// The same lookup as Waves, but returning the whole WaveSet.
        /// </summary>
        public WaveSet CurrentWaveSet{
            get {
                return tanxController.map.WaveSets[tanxController.WaveSetIndex];
            }
        }

        /// <summary>
        /// Indexes CurrentWaveSet.Waves with CurrentWaveIndex, so that index must stay below the
        /// wave count.
        /// </summary>
        public Wave CurrentWave{
            get {
                return CurrentWaveSet.Waves[CurrentWaveIndex.Value];
            }
        }


        public NList<NFString, string> CenterTextMessageQueue;
        public NList<NFString, string> Messages;

        /// <summary>
        /// PlanetIndex and MapIndex pick the world modifiers in CreatePlayerObject. There,
        /// worldIndex is PlanetIndex * 2, plus 1 when MapIndex is 4 or more.
        /// </summary>
        public NFInt PlanetIndex;
        public NFInt MapIndex;

        /// <summary>
        /// ChatMessageSender reads GameState: 0 plays the menu chat panel's sound and 1 plays the
        /// in-game chat sound.
        /// </summary>
        public NFInt GameState;
        public NFBool InGame;
        public NFBool LastCompletedWasNew;
        public NFString WaveMeterText;
        public NFFloat WaveCompletedValue;
        public NFInt WaveMod;
        public UnityEngine.GameObject ImpactEffect;

        public NFBool MovementEnabled;
        public NFBool ActionsEnabled;

        public NFBool MapComplete;

        public NFInt TotalEndlessEnemies;

        /// <summary>
        /// Holds a GameMode value cast to int. HostCampaign sets it to Campaign, and AddPlayerInfo
        /// reads it to choose starting items.
        /// </summary>
        public NFInt CurrentGameMode;
        public NFInt BrawlCredits;

        /// <summary>
        /// Packs planet and map into one number: planet = value / 2 and map = value % 2. For
        /// example, 5 gives planet 2, map 1.
        /// </summary>
        public NFInt BrawlMapIndex;

        public GameObject PlayerIndicatorPrefab;
        /// <summary>
        /// Indexed by the ColorIndex that CreatePlayerObject derives from the owner's position
        /// among connected players.
        /// </summary>
        public Color[] PlayerIndicatorColors;

        /// <summary>
        /// Index into GlobalSettings.difficultySets, which supplies the enemy health and damage
        /// multipliers in CreatePlayerObject.
        /// </summary>
        public NFInt currentDifficulty;

        /// <summary>
        /// Awake fills this with four entries, each with an empty save string and initialized set
        /// to false.
        /// </summary>
        public List<PlayerSaveInitSet> SaveData;

        /// <summary>
        /// Receives the GameObjects made by the create helpers in this class.
        /// </summary>
        public List<UnityEngine.GameObject> SpawnedObjects;

        public UnityEngine.GameObject TreadPrefab;

        /// <summary>
        /// Every actor made by CreatePlayerObject or CreateSummon. CheckFlamerObjects walks this
        /// list.
        /// </summary>
        public NList<NF<Actor>, Actor> AllPlayerObjects;

        public NList<NF<ExampleFloaty>, ExampleFloaty> ExampleFloaties;

        /// <summary>
        /// The camera that GameStart.cameras registers for this context's GameId.
        /// </summary>
        public Camera ContextCamera {
            get {
                return GameStart.cameras[GameId];
            }
        }

        /// <summary>
        /// Assumes the GUI camera is the second child (index 1) of the context camera's parent.
        /// </summary>
        public Camera GUICamera {
            get {
                return ContextCamera.transform.parent.GetChild(1).GetComponent<Camera>();
            }
        }

        /// <summary>
        /// Set true by PlaySingle and PlaySingleEndless and false by the host flows and client
        /// init. Outside brawl mode, PlayerObjectCreator adds no player indicator when it is true.
        /// </summary>
        public bool PlayingSingle;

        public NFBool EndlessFadeIn;

        /// <summary>
        /// Next child index to take from a spawn holder. In brawl, team1SpawnIndex and
        /// team2SpawnIndex serve the two team holders. Outside brawl, team1SpawnIndex alone steps
        /// through PlayerSpawnPointHolder. Each human spawn advances one of them.
        /// </summary>
        public int team1SpawnIndex;
        public int team2SpawnIndex;

        public NFFloat BrawlRedTeamHandicapMod;
        public NFFloat BrawlBlueTeamHandicapMod;

        /// <summary>
        /// Indexes CurrentWaveSet.Waves. SetBGMusicSender compares it with the last wave index.
        /// </summary>
        [HideInInspector]
        public NFInt CurrentWaveIndex;
        /// <summary>
        /// One ObjectList per actor, each with four slots. A slot holds the live flamer projectile
        /// of the action at that index.
        /// </summary>
        public NList<NF<ObjectList>, ObjectList> FlamerObjects;
        public NFBool showStats;
        public NFFloat creditsEarned;
        public NFBool failed;
        public NFBool endlessMode;
        public NFInt endlessLevel;
        public bool startedEndless;

        public AudioClip MovementSound;
        public AudioClip IdleSound;

        public int numOfConnections;
        /// <summary>
        /// Counts AI spawns. In campaign it indexes CurrentWave.Enemies, and in endless mode it
        /// picks the child of SpawnPointHolder. CreatePlayerObject increments it after each AI, and
        /// AiIndexResetSender sets it back to 0.
        /// </summary>
        public int aiIndex;
        /// <summary>
        /// Latch so InitializeClient does its one-time setup only once.
        /// </summary>
        private bool ClientInitialized;

        /// <summary>
        /// Runs before Start, so the start screen, saves and button wiring exist before Start
        /// touches them. PlayerPrefs.GetInt returns 0 when the key is missing.
        /// </summary>
        public override void Awake() {
            base.Awake();
            transform.position = Vector3.zero;
            startScreen = Instantiate(startScreenPrefab);
            selectedSaveIndex = PlayerPrefs.GetInt("SelectedSaveIndex");
            playerSaves = PlayerSave.GetPlayerSaves();
            // Unlike CurrentSave, this uses FirstOrDefault with no fallback, so the profile window
            // gets null when no save matches.
            startScreen.currentProfileWindow.GetComponent<ProfileObj>().PlayerSave = playerSaves.FirstOrDefault(ps => ps.SaveIndex == selectedSaveIndex);
            startScreen.tanxContext = this;
            // Each menu button maps to one of the private flow methods below.
            startScreen.PlaySingle.onClick.AddListener(PlaySingle);
            startScreen.PlaySingleEndless.onClick.AddListener(PlaySingleEndless);
            startScreen.HostCampaign.onClick.AddListener(HostCampaign);
            startScreen.HostEndless.onClick.AddListener(HostEndless);
            startScreen.Connect.onClick.AddListener(JoinGame);
            // Four placeholder save slots are created up front.
            SaveData = new List<PlayerSaveInitSet> {
                new PlayerSaveInitSet { savaData = "", initialized = false },
                new PlayerSaveInitSet { savaData = "", initialized = false },
                new PlayerSaveInitSet { savaData = "", initialized = false },
                new PlayerSaveInitSet { savaData = "", initialized = false }
            };
        }

        /// <summary>
        /// Puts the start screen and both scenes on the layer named after GameId. That is the same
        /// per-GameId layer the light culling masks elsewhere in this class use.
        /// </summary>
        public void Start() {
            startedEndless = false;
            SetLayerRecursively(startScreen.gameObject, LayerMask.NameToLayer(GameId.ToString()));
            mainMenuScene = Instantiate(mainMenuScenePrefab);
            loadoutScene = Instantiate(loadoutScenePrefab);
            SetLayerRecursively(mainMenuScene, LayerMask.NameToLayer(GameId.ToString()));
            SetLayerRecursively(loadoutScene, LayerMask.NameToLayer(GameId.ToString()));
            // Local positions are relative to this context, which Awake placed at the world
            // origin.
            mainMenuScene.transform.parent = transform;
            mainMenuScene.transform.localPosition = new Vector3(-1f, 1.37f, -5.96f);
            mainMenuScene.transform.localRotation = Quaternion.Euler(38f, 0f, 0f);
            loadoutScene.transform.parent = transform;
            loadoutScene.transform.localPosition = new Vector3(0.6f, -18.7f, 4.7f);
            loadoutScene.transform.localRotation = Quaternion.Euler(66f, 0f, 0f);
            // The loadout scene starts hidden.
            loadoutScene.SetActive(false);
            if (PlayerPrefs.HasKey("IpAddress")) {
                startScreen.IPAddress.text = PlayerPrefs.GetString("IpAddress");
            }
            // Saves the address each time the field finishes editing, so the next Start restores
            // it.
            startScreen.IPAddress.onEndEdit.AddListener(text => SaveIpAddress());
        }

        public void SaveIpAddress() {
            PlayerPrefs.SetString("IpAddress", startScreen.IPAddress.text);
        }

        /// <summary>
        /// For each floaty, shows a sphere only in the 10 seconds after its Created time and
        /// destroys it otherwise. GetOrCreate keys the rendered object by floaty Id, so repeated
        /// calls reuse it. For example, with Created = 5, a sphere exists while Time.time is
        /// between 5 and 15.
        /// </summary>
        protected override void RenderBody() {
            if (ExampleFloaties != null) {
                for (int i = 0; i < ExampleFloaties.Count.Value; i++) {
                    ExampleFloaty floaty = ExampleFloaties[i].Value;
                    ExampleRenderedFloaty renderedFloaty = this.GetOrCreate<ExampleRenderedFloaty>(null, "ExampleFloaty", floaty.Id);
                    // Both bounds are strict, so at exactly Created or Created + 10 the sphere is
                    // removed.
                    if (floaty.Created.Value < Time.time && floaty.Created.Value + 10f > Time.time) {
                        if (renderedFloaty.FloatyGameObject == null) {
                            renderedFloaty.FloatyGameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            SetToProperLayer(renderedFloaty.FloatyGameObject);
                            renderedFloaty.FloatyGameObject.name = "FloatySphere";
                        }
                    } else if (renderedFloaty.FloatyGameObject != null) {
                        Destroy(renderedFloaty.FloatyGameObject);
                    }
                }
            }
        }

        public override void Update() {
            // Runs before base.Update, so client setup is checked every frame until the latch is
            // set.
            InitializeClient();
            base.Update();
            // Server-only test input: with the example setting on, pressing F adds a floaty
            // stamped with the current time.
            if (GlobalSettings.Instance.ShowNetworkingExample && IsServer && Input.GetKeyDown(KeyCode.F) && ExampleFloaties != null) {
                ExampleFloaty floaty = this.New<ExampleFloaty>();
                floaty.Created.Value = Time.time;
                ExampleFloaties.Add(floaty);
            }
            // The canvas camera is reassigned on any frame where it is null.
            if (startScreen.GetComponent<Canvas>().worldCamera == null) {
                startScreen.GetComponent<Canvas>().worldCamera = ContextCamera;
            }
        }

        /// <summary>
        /// Destroys the controller and start screen this context instantiated. base.OnDestroy is
        /// not called here.
        /// </summary>
        protected override void OnDestroy() {
            if (tanxController) {
                Destroy(tanxController.gameObject);
            }
            if (startScreen) {
                Destroy(startScreen.gameObject);
            }
        }

        /// <summary>
        /// Acts as server with connection 0 without calling StartServer. ListInitializer must run
        /// before AddPlayerInfo because it creates PlayerInfos. CreateTanxController must also come
        /// first, because AddPlayerInfo calls tanxController.Load.
        /// </summary>
        private void PlaySingle() {
            ConnectionId = 0;
            ConnectionType = ConnectionType.Server;
            this.New<ListInitializer>().Create();
            endlessMode.Value = false;
            // -1 is written as the starting value in every play and host flow.
            WaveCompletedValue.Value = -1f;
            startScreen.gameObject.SetActive(false);
            tanxController = CreateTanxController();
            PlayingSingle = true;
            AddPlayerInfo(ConnectionId);
        }

        /// <summary>
        /// Proceeds only when the current save has finished the game or the unrestricted-endless
        /// setting is on; otherwise it shows the unlock popup. It reads CurrentSave, which can
        /// change selectedSaveIndex.
        /// </summary>
        private void PlaySingleEndless() {
            if (CurrentSave.GameCompleted || GlobalSettings.Instance.UnrestrictedEndlessMode) {
                ConnectionId = 0;
                ConnectionType = ConnectionType.Server;
                this.New<ListInitializer>().Create();
                endlessMode.Value = true;
                WaveCompletedValue.Value = -1f;
                startScreen.gameObject.SetActive(false);
                tanxController = CreateTanxController();
                PlayingSingle = true;
                AddPlayerInfo(ConnectionId);
                return;
            }
            MasterCanvas.Instance.ShowPopupWithClose("Must complete Campaign Mode to unlock Endless Mode!");
        }

        /// <summary>
        /// Same order as PlaySingle, but it calls StartServer first and sets CurrentGameMode to
        /// Campaign. It leaves endlessMode unchanged.
        /// </summary>
        private void HostCampaign() {
            ConnectionId = 0;
            StartServer();
            ConnectionType = ConnectionType.Server;
            CurrentGameMode.Value = (int)GameMode.Campaign;
            this.New<ListInitializer>().Create();
            WaveCompletedValue.Value = -1f;
            startScreen.gameObject.SetActive(false);
            tanxController = CreateTanxController();
            PlayingSingle = false;
            AddPlayerInfo(ConnectionId);
        }

        /// <summary>
        /// Hosting counterpart of PlaySingleEndless, with the same unlock condition and popup.
        /// </summary>
        private void HostEndless() {
            if (CurrentSave.GameCompleted || GlobalSettings.Instance.UnrestrictedEndlessMode) {
                ConnectionId = 0;
                StartServer();
                ConnectionType = ConnectionType.Server;
                this.New<ListInitializer>().Create();
                endlessMode.Value = true;
                WaveCompletedValue.Value = -1f;
                startScreen.gameObject.SetActive(false);
                tanxController = CreateTanxController();
                PlayingSingle = false;
                AddPlayerInfo(ConnectionId);
                return;
            }
            MasterCanvas.Instance.ShowPopupWithClose("Must complete Campaign Mode to unlock Endless Mode!");
        }

        /// <summary>
        /// An empty address field falls back to the loopback address. The start screen stays up;
        /// OnFailedToConnectToHost, OnGameFull or OnServerDisconnection hide the connecting panel
        /// again.
        /// </summary>
        private void JoinGame() {
            startScreen.ShowConnectingPanel();
            string ipAddress = startScreen.IPAddress.text;
            if (string.IsNullOrEmpty(ipAddress)) {
                ipAddress = "127.0.0.1";
            }
            ConnectToServer(ipAddress);
            ConnectionType = ConnectionType.Client;
        }

        /// <summary>
        /// Only detaches the close button's listeners.
        /// </summary>
        public void CloseErrorPopup() {
            startScreen.ErrorPopupCloseBtn.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// For every actor and each action slot with flamer mechanics, removes the stored flamer
        /// object once that slot's ActionSlot is no longer Expending. GetObjectList creates an
        /// empty list for an actor met for the first time.
        /// </summary>
        public void CheckFlamerObjects() {
            for (int i = 0; i < AllPlayerObjects.Count.Value; i++) {
                Actor actor = AllPlayerObjects[i].Value;
                for (int j = 0; j < actor.Actions.Count; j++) {
                    if (actor.Actions[j] != null && actor.Actions[j].FlamerMechanics && GetObjectList(FlamerObjects, actor).List[j].Value != null && !actor.ActionSlots[j].Value.Expending.Value) {
                        RemoveFromObjectList(FlamerObjects, actor, j);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the four cooldown slots, one per child of ActionCooldownPanel, from the
        /// controller's equipped cores. An empty slot shows its Closed overlay and hides its icon,
        /// charges and cooldown overlay.
        /// </summary>
        public void ProcessActionCooldownDisplay() {
            for (int i = 0; i < 4; i++) {
                Transform slot = tanxController.playerOverlayUI.ActionCooldownPanel.transform.GetChild(i);
                CooldownDisplay cooldownDisplay = slot.GetComponent<CooldownDisplay>();
                CoreButton coreButton = slot.GetComponent<CoreButton>();
                CoreInstance coreInstance = tanxController.EquippedCoreInstances[i];
                coreButton.CoreInstance = coreInstance;
                coreButton.Closed.SetActive(coreInstance == null);
                if (coreInstance == null) {
                    coreButton.CoreTypeIcon.gameObject.SetActive(false);
                    cooldownDisplay.chargesText.gameObject.SetActive(false);
                    cooldownDisplay.overlay.gameObject.SetActive(false);
                } else {
                    cooldownDisplay.overlay.gameObject.SetActive(true);
                    ActionInfo action = tanxController.MyPlayerGameObject.GetComponent<Actor>().Actions[i];
                    // The charge count is only shown for actions holding more than one charge.
                    cooldownDisplay.chargesText.gameObject.SetActive(action.ClipSize > 1);
                }
            }
        }

        /// <summary>
        /// Left empty. Client setup waits in InitializeClient for this connection's PlayerInfo
        /// instead.
        /// </summary>
        public override void OnConnectedToServer() {
        }

        /// <summary>
        /// Treats ConnectionId as a position in PlayerInfos. It returns null for a negative id or
        /// while the list is shorter than id + 1; for example, id 2 with two entries gives null.
        /// </summary>
        public PlayerInfo MyPlayerInfo {
            get {
                int connectionId = ConnectionId;
                if (connectionId < 0) {
                    return null;
                }
                if (PlayerInfos == null || PlayerInfos.Count.Value <= connectionId) {
                    return null;
                }
                return PlayerInfos[connectionId].Value;
            }
        }

        /// <summary>
        /// Polled from Update. Once PlayerInfos exists and holds this connection's entry, it sets
        /// the latch. Only a non-server then creates its controller, since server flows already
        /// created one.
        /// </summary>
        private void InitializeClient() {
            if (ClientInitialized) {
                return;
            }
            if (PlayerInfos == null) {
                return;
            }
            if (MyPlayerInfo == null) {
                return;
            }
            ClientInitialized = true;
            if (!IsServer) {
                tanxController = CreateTanxController();
                PlayingSingle = false;
            }
        }

        /// <summary>
        /// Each call makes a new controller and puts it on the GameId layer. Callers store the
        /// result in tanxController.
        /// </summary>
        public TanxController CreateTanxController() {
            TanxController controller = Instantiate(tanxControllerPrefab);
            controller.tanxContext = this;
            SetLayerRecursively(controller.gameObject, LayerMask.NameToLayer(GameId.ToString("F0")));
            return controller;
        }

        /// <summary>
        /// The returned instance has Guid and rarity set and three enhancement levels, all 0 (see
        /// CoreInstanceCreator).
        /// </summary>
        public CoreInstance CreateCoreInstance(string guid, ItemRarity rarity) {
            var creator = this.New<CoreInstanceCreator>();
            creator.Guid.Value = guid;
            creator.Rarity.Value = (int)rarity;
            return creator.Create();
        }

        /// <summary>
        /// Avatar counterpart of CreateCoreInstance, also with three zero enhancement levels.
        /// </summary>
        public AvatarInstance CreateAvatarInstance(string guid, ItemRarity rarity) {
            var creator = this.New<AvatarInstanceCreator>();
            creator.Guid.Value = guid;
            creator.Rarity.Value = (int)rarity;
            return creator.Create();
        }

        /// <summary>
        /// On reconnection, an existing entry with this ConnectionId is marked connected again and
        /// nothing else changes. Otherwise a new PlayerInfo is built, appended and the controller's
        /// Load(false) runs, so tanxController must exist. Starting items are then granted by game
        /// mode, and finally the team is chosen.
        /// </summary>
        public void AddPlayerInfo(int connection) {
            PlayerInfo existingInfo = null;
            // The loop does not break, so if several entries match, the last one found is used.
            for (int i = 0; i < PlayerInfos.Count.Value; i++) {
                if (PlayerInfos[i].Value.ConnectionId.Value == connection) {
                    existingInfo = PlayerInfos[i].Value;
                }
            }
            if (existingInfo != null) {
                existingInfo.Disconnected.Value = false;
                return;
            }
            var creator = this.New<PlayerInfoCreator>();
            creator.Connection.Value = connection;
            creator.CurrentGameMode.Value = CurrentGameMode.Value;
            creator.BrawlCredits.Value = BrawlCredits.Value;
            PlayerInfo playerInfo = creator.Create();
            PlayerInfos.Add(playerInfo);
            tanxController.Load(false);
            // In campaign, with the give-all setting on, the player gets one instance per avatar
            // or core per listed rarity. Cores flagged OnlyUsableByAI are skipped.
            if (CurrentGameMode.Value == (int)GameMode.Campaign && GlobalSettings.Instance.GiveAllAvatarsAndCores) {
                foreach (var avatar in AvatarHolder.instance.avatars) {
                    foreach (ItemRarity rarity in avatar.Rarities) {
                        AvatarInstance avatarInstance = CreateAvatarInstance(avatar.Guid, rarity);
                        if (GlobalSettings.Instance.GiveRandomMods) {
                            // Random.Range with int bounds excludes the upper bound, so the mods
                            // fall in -20..30.
                            avatarInstance.AvatarDamageMod.Value = Random.Range(-20, 31);
                            avatarInstance.AvatarHealthMod.Value = Random.Range(-20, 31);
                        }
                        playerInfo.AvailableAvatars.Add(avatarInstance);
                    }
                }
                foreach (var core in CoreHolder.instance.cores) {
                    if (!core.OnlyUsableByAI) {
                        foreach (ItemRarity rarity in core.Rarities) {
                            CoreInstance coreInstance = CreateCoreInstance(core.Guid, rarity);
                            if (GlobalSettings.Instance.GiveRandomMods) {
                                coreInstance.CoreDamageMod.Value = Random.Range(-20, 31);
                            }
                            playerInfo.AvailableCores.Add(coreInstance);
                        }
                    }
                }
            }
            // In brawl, the player gets the last entry of each item's Rarities list, with
            // enhancement levels copied from its BrawlEnhancements array.
            if (CurrentGameMode.Value == (int)GameMode.Brawl) {
                foreach (var core in CoreHolder.instance.cores) {
                    if (!core.OnlyUsableByAI) {
                        CoreInstance coreInstance = CreateCoreInstance(core.Guid, core.Rarities[core.Rarities.Count - 1]);
                        for (int i = 0; i < coreInstance.Core.BrawlEnhancements.Length; i++) {
                            coreInstance.EnhancementLevels[i].Value = coreInstance.Core.BrawlEnhancements[i];
                        }
                        playerInfo.AvailableCores.Add(coreInstance);
                    }
                }
                foreach (var avatar in AvatarHolder.instance.avatars) {
                    AvatarInstance avatarInstance = CreateAvatarInstance(avatar.Guid, avatar.Rarities[avatar.Rarities.Count - 1]);
                    for (int i = 0; i < avatarInstance.Avatar.BrawlEnhancements.Length; i++) {
                        avatarInstance.EnhancementLevels[i].Value = avatarInstance.Avatar.BrawlEnhancements[i];
                    }
                    playerInfo.AvailableAvatars.Add(avatarInstance);
                }
            }
            // The new player starts on team 0, which matters for the count below.
            playerInfo.Team.Value = 0;
            playerInfo.ConnectionId.Value = connection;
            if (tanxController.BrawlMode) {
                // The new player is already in PlayerInfos on team 0, so 1 is subtracted to leave
                // them out of team 0's count. For example, with two others on team 0 and one on
                // team 1, the counts are 2 and 1, so the player joins team 1. On a tie they stay
                // on team 0.
                int team1Count = PlayerInfos.Count(pi => !pi.Value.Disconnected.Value && pi.Value.Team.Value == 0) - 1;
                int team2Count = PlayerInfos.Count(pi => !pi.Value.Disconnected.Value && pi.Value.Team.Value == 1);
                playerInfo.Team.Value = team2Count < team1Count ? 1 : 0;
            }
        }

        /// <summary>
        /// Outside brawl, loads the selected save into the controller's PlayerInfo. Brawl keeps the
        /// items granted in AddPlayerInfo. The completion flag, credit display and post-load init
        /// follow the load, so they see the loaded data.
        /// </summary>
        public void SaveHelper() {
            if (!tanxController.BrawlMode) {
                PlayerSave.Load(selectedSaveIndex, tanxController.MyPlayerInfo);
            }
            tanxController.PlayerLoadComplete = true;
            tanxController.RefreshCreditDisplay();
            tanxController.InitializeAfterPlayerLoad();
        }

        /// <summary>
        /// Only the server records new connections as players.
        /// </summary>
        public override void OnClientConnection(int connectionId) {
            base.OnClientConnection(connectionId);
            if (IsServer) {
                AddPlayerInfo(connectionId);
            }
        }

        /// <summary>
        /// The server flags the player Disconnected but keeps the entry, so positions in
        /// PlayerInfos stay put. First throws an InvalidOperationException if no entry has this
        /// connection id.
        /// </summary>
        public override void OnClientDisconnection(int connectionId) {
            base.OnClientDisconnection(connectionId);
            if (IsServer) {
                PlayerInfos.First(x => x.Value.ConnectionId.Value == connectionId).Value.Disconnected.Value = true;
            }
        }

        /// <summary>
        /// Hides the connecting panel, reports the failure, then calls Reset.
        /// </summary>
        public override void OnFailedToConnectToHost() {
            startScreen.ConnectingPanel.SetActive(false);
            MasterCanvas.Instance.ShowPopupWithClose("Failed To Connect To Host");
            Reset();
        }

        public override void OnGameFull() {
            startScreen.ConnectingPanel.SetActive(false);
            MasterCanvas.Instance.ShowPopupWithClose("Game Full");
            Reset();
        }

        /// <summary>
        /// A hidden start screen means a game was running. In that case the controller is destroyed
        /// and the menu returns with a host-left popup; otherwise the connection never got past the
        /// menu.
        /// </summary>
        public override void OnServerDisconnection() {
            startScreen.ConnectingPanel.SetActive(false);
            if (!startScreen.gameObject.activeSelf) {
                Destroy(tanxController.gameObject);
                startScreen.gameObject.SetActive(true);
                MasterCanvas.Instance.ShowPopupWithClose("Host has left");
            } else {
                MasterCanvas.Instance.ShowPopupWithClose("Failed To Connect To Host");
            }
            Reset();
        }

        /// <summary>
        /// Builds an AI actor from the AvatarAI at summonIndex in the caster's action, on the
        /// caster's team and flattened to y = 0. Each core's rarity damage modifier fills one of
        /// four slots. Health and damage are scaled by the action's summon bonuses. Expiry is set
        /// to now plus SummonDuration.
        /// </summary>
        public GameObject CreateSummon(Actor casterActor, Vector3 spawnPos, int actionIndex, int summonIndex) {
            ActionInfo action = casterActor.Actions[actionIndex];
            AvatarAI avatarAI = action.AvatarsToSummon[summonIndex];
            var creator = this.New<SummonObjectCreator>();
            creator.Team.Value = casterActor.GetComponent<Attributes>().Team.Value;
            creator.SpawnPos.Value = new Vector3(spawnPos.x, 0f, spawnPos.z);
            creator.Duration.Value = action.SummonDuration;
            creator.PrefabName.Value = avatarAI.RarityNames[0];
            // One modifier per action slot. Slots with no core keep 1.
            var damageModifiers = new List<float> { 1f, 1f, 1f, 1f };
            int coreIndex = 0;
            foreach (CoreAiSet coreSet in avatarAI.Cores) {
                // RarityIndex is treated as 1-based and clamped at 0. So 0 and 1 both pick the
                // first rarity, and 3 picks the third.
                int rarityIndex = coreSet.RarityIndex - 1;
                if (rarityIndex < 0) {
                    rarityIndex = 0;
                }
                CoreInstance coreInstance = CreateCoreInstance(coreSet.Core.Guid, coreSet.Core.Rarities[rarityIndex]);
                damageModifiers[coreIndex] = GlobalSettings.Instance.CoreDamageModifiers[(int)coreSet.Core.Rarities[rarityIndex]];
                // Enhancement levels beyond the configured array are written as 0.
                for (int i = 0; i < coreInstance.EnhancementLevels.Count.Value; i++) {
                    int level = 0;
                    if (coreSet.CoreEnhancementLevels.Length > i) {
                        level = coreSet.CoreEnhancementLevels[i];
                    }
                    coreInstance.EnhancementLevels[i].Value = level;
                }
                creator.EquippedCores.Add(coreInstance);
                coreIndex++;
            }
            // Adds a percentage bonus. For example, MaxHealth 1000 with SummonLifeBonus 50 gives
            // 1500.
            creator.Health.Value = avatarAI.MaxHealth * (1f + action.SummonLifeBonus / 100f);
            // 100 plus the avatar's modifier, scaled by the percent bonus. For example, modifier
            // 20 and bonus 10 give 120 * 1.1 = 132.
            creator.DamageBoost.Value = (100f + avatarAI.DamageModifier) * (1f + action.SummonDamageBonus / 100f);
            creator.Speed.Value = avatarAI.Speed;
            creator.Summoner.Value = casterActor;
            // The AI component, avatar, summoner and expiry are set on the actor after Create
            // returns.
            Actor summon = creator.Create();
            summon.AI.Value = true;
            SpawnedObjects.Add(summon.gameObject);
            summon.gameObject.AddComponent<AI>().TanxController = tanxController;
            summon.GetComponent<AI>().Avatar = avatarAI;
            summon.GetComponent<AI>().Summoner = casterActor;
            summon.SummonExpiration.Value = Time.time + action.SummonDuration;
            summon.Avatar = avatarAI;
            summon.IsSummon.Value = true;
            // Copies the per-slot rarity modifiers into the first four of the actor's ten
            // ActionSlots.
            for (int i = 0; i < 4; i++) {
                summon.ActionSlots[i].Value.DamageModifier.Value = damageModifiers[i];
            }
            AllPlayerObjects.Add(summon);
            return summon.gameObject;
        }

        /// <summary>
        /// Spawns an actor for a human or an AI and records it in SpawnedObjects and
        /// AllPlayerObjects. AI spawn point and avatar come from the endless spawn holder or the
        /// current wave, with stats scaled by player count, difficulty, world and endless level.
        /// Human spawns come from team or player spawn holders, with stats from the selected avatar
        /// and equipped cores.
        /// </summary>
        public GameObject CreatePlayerObject(string prefabName, int owner, PlayerInfo info, bool AI) {
            var creator = this.New<PlayerObjectCreator>();
            creator.PrefabName.Value = prefabName;
            creator.Owner.Value = owner;
            creator.AI.Value = AI;
            creator.Team.Value = info.Team.Value;
            creator.BrawlMode.Value = tanxController.BrawlMode;
            // Eight entries, though only the first four are copied into action slots after Create.
            var damageModifiers = new List<float> { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };
            int coreIndex = 0;
            if (AI) {
                AvatarAI avatarAI;
                Vector3 spawnPoint;
                // In endless mode, aiIndex selects a SpawnPointHolder child and the avatar is
                // looked up by prefab name.
                if (endlessMode.Value) {
                    spawnPoint = tanxController.map.SpawnPointHolder.GetChild(aiIndex).position;
                    avatarAI = AvatarAIHolder.instance.GetAvatarAI(prefabName);
                } else {
                    // In campaign, aiIndex selects the current wave's enemy entry, which supplies
                    // both the avatar and its spawn index.
                    EnemySpawn enemySpawn = CurrentWave.Enemies[aiIndex];
                    avatarAI = CurrentWave.Enemies[aiIndex].Avatar;
                    spawnPoint = tanxController.map.SpawnPointHolder.GetChild(enemySpawn.SpawnIndex).position;
                }
                creator.SpawnPos.Value = new Vector3(spawnPoint.x, 0f, spawnPoint.z);
                foreach (CoreAiSet coreSet in avatarAI.Cores) {
                    int rarityIndex = coreSet.RarityIndex - 1;
                    if (rarityIndex < 0) {
                        rarityIndex = 0;
                    }
                    CoreInstance coreInstance = CreateCoreInstance(coreSet.Core.Guid, coreSet.Core.Rarities[rarityIndex]);
                    damageModifiers[coreIndex] = GlobalSettings.Instance.CoreDamageModifiers[(int)coreSet.Core.Rarities[rarityIndex]];
                    for (int i = 0; i < coreInstance.EnhancementLevels.Count.Value; i++) {
                        int level = 0;
                        if (coreSet.CoreEnhancementLevels.Length > i) {
                            level = coreSet.CoreEnhancementLevels[i];
                        }
                        coreInstance.EnhancementLevels[i].Value = level;
                    }
                    creator.EquippedCores.Add(coreInstance);
                    coreIndex++;
                }
                TanxContext context = tanxController.tanxContext;
                // Two world entries per planet, split at map index 4. For example, planet 1, map 5
                // gives worldIndex 3.
                int worldIndex = PlanetIndex.Value * 2;
                if (MapIndex.Value >= 4) {
                    worldIndex++;
                }
                // Connections.Count adds AIHealthPerPlayer percent per connection. For example, 2
                // connections at 10 give 1.2 before the difficulty and world multipliers.
                float healthMod = (1f + Connections.Count * (GlobalSettings.Instance.AIHealthPerPlayer / 100f)) * GlobalSettings.Instance.difficultySets[currentDifficulty.Value].enemyHealthMod * GlobalSettings.Instance.WorldHealthModifiers[worldIndex];
                // Same shape as healthMod. The extra * 100 puts it on the scale CreateSummon uses,
                // where 100 is the unmodified damage boost.
                float damageMod = (1f + Connections.Count * (GlobalSettings.Instance.AIDamagePerPlayer / 100f)) * GlobalSettings.Instance.difficultySets[currentDifficulty.Value].enemyDamageMod * GlobalSettings.Instance.WorldDamageModifiers[worldIndex] * 100f;
                // An additional per-planet percentage for each PlayerInfo beyond the first,
                // counting disconnected entries too. For example, 20 with three entries multiplies
                // health by 1.4.
                if (tanxController.tanxContext.PlayerInfos.Count.Value > 1) {
                    healthMod *= 1f + GlobalSettings.Instance.PerPlayerHealthModifier[context.PlanetIndex.Value] * (context.PlayerInfos.Count.Value - 1) / 100f;
                }
                float endlessHealthMod = 1f;
                float endlessDamageMod = 1f;
                // The planet that lists this avatar, whose maps supply the enemies it is compared
                // against below.
                int planetIndex = AvatarAIHolder.instance.GetAvatarAIPlanetIndex(prefabName);
                if (endlessMode.Value) {
                    // Grows linearly with endless level. For example, perWave 1.1 at level 2 gives
                    // endlessHealthMultiplier * (1 + 0.1 * 3) = 1.3 times the base.
                    endlessHealthMod = GlobalSettings.Instance.endlessHealthMultiplier * (1f + (GlobalSettings.Instance.perWaveHealthMultiplier - 1f) * (endlessLevel.Value + 1));
                    endlessDamageMod = GlobalSettings.Instance.endlessDamageMultiplier * (1f + (GlobalSettings.Instance.perWaveDamageMultiplier - 1f) * (endlessLevel.Value + 1));
                    var countedNames = new List<string>();
                    float enemyCount = 0f;
                    float strongerHealthCount = 0f;
                    float strongerDamageCount = 0f;
                    float damagingEnemyCount = 0f;
                    float totalDamagePerSecond = 0f;
                    float damagingCoreCount = 0f;
                    // Average damage per second over this avatar's damaging cores: each core
                    // contributes Damage divided by its ReloadSpeed.
                    foreach (CoreAiSet coreSet in avatarAI.Cores) {
                        if (coreSet.Damage > 0f) {
                            totalDamagePerSecond += coreSet.Damage / coreSet.Core.BaseActionInfo.ReloadSpeed;
                            damagingCoreCount++;
                        }
                    }
                    float averageDamagePerSecond = totalDamagePerSecond / damagingCoreCount;
                    // Counts each distinct enemy, keyed by its first rarity name, across maps 0
                    // and 1 of that planet. It tallies how many have more MaxHealth than this
                    // avatar and how many have a higher average damage per second.
                    for (int mapIndex = 0; mapIndex < 2; mapIndex++) {
                        foreach (WaveSet waveSet in MapHolder.instance.planets[planetIndex].Maps[mapIndex].WaveSets) {
                            foreach (Wave wave in waveSet.Waves) {
                                foreach (EnemySpawn enemy in wave.Enemies) {
                                    if (!countedNames.Contains(enemy.Avatar.RarityNames[0])) {
                                        enemyCount++;
                                        float enemyDamagePerSecond = 0f;
                                        float enemyDamagingCoreCount = 0f;
                                        foreach (CoreAiSet enemyCore in enemy.Avatar.Cores) {
                                            if (enemyCore.Damage > 0f) {
                                                enemyDamagePerSecond += enemyCore.Damage / enemyCore.Core.BaseActionInfo.ReloadSpeed;
                                                enemyDamagingCoreCount++;
                                            }
                                        }
                                        float relativeDamagePerSecond = enemyDamagePerSecond / enemyDamagingCoreCount;
                                        if (relativeDamagePerSecond > 0f) {
                                            damagingEnemyCount++;
                                        }
                                        if (enemy.Avatar.MaxHealth > avatarAI.MaxHealth) {
                                            strongerHealthCount++;
                                        }
                                        if (relativeDamagePerSecond > averageDamagePerSecond) {
                                            strongerDamageCount++;
                                        }
                                        countedNames.Add(enemy.Avatar.RarityNames[0]);
                                    }
                                }
                            }
                        }
                    }
                    // Rank-based scaling. When over 75% of enemies are tougher, health scales by
                    // 0.75; when under 25% are, by 1.25. For example, 3 of 10 gives 0.3, so the
                    // scale stays 1.
                    float healthRatio = strongerHealthCount / enemyCount;
                    float healthScale = 1f;
                    if (healthRatio > 0.75) {
                        healthScale = 0.75f;
                    } else if (healthRatio < 0.25) {
                        healthScale = 1.25f;
                    }
                    // The same idea for damage, measured only over enemies that deal damage, with
                    // 1.5 at the low end.
                    float damageRatio = strongerDamageCount / damagingEnemyCount;
                    float damageScale = 1f;
                    if (damageRatio > 0.75) {
                        damageScale = 0.75f;
                    } else if (damageRatio < 0.25) {
                        damageScale = 1.5f;
                    }
                    // Endless health starts from a fixed base of 30000.
                    creator.Health.Value = 30000f * healthScale * endlessHealthMod;
                    // Damage boost aims the avatar at 250 damage per second. For example, an
                    // average of 50 DPS with scale 1 gives 250 / 50 * 100 = 500 before
                    // endlessDamageMod.
                    creator.DamageBoost.Value = 250f / averageDamagePerSecond * damageScale * 100f * endlessDamageMod;
                    creator.Speed.Value = avatarAI.Speed;
                } else {
                    // Campaign AIs use their own MaxHealth times the scaling above and the global
                    // AI health modifier.
                    creator.Health.Value = avatarAI.MaxHealth * healthMod * GlobalSettings.Instance.AIHealthModifier;
                    creator.DamageBoost.Value = damageMod;
                    creator.Speed.Value = avatarAI.Speed;
                }
                // Advances to the next enemy entry or spawn point for the following AI.
                aiIndex++;
            } else {
                Vector3 spawnPoint;
                if (tanxController.BrawlMode) {
                    // Decodes BrawlMapIndex: odd values pick map 1 and the planet is value / 2.
                    int brawlMapIndex = BrawlMapIndex.Value % 2 == 0 ? 0 : 1;
                    Map brawlMap = MapHolder.instance.planets[Mathf.FloorToInt(BrawlMapIndex.Value / 2)].Maps[brawlMapIndex];
                    // Each team walks its own holder's children in order.
                    if (info.Team.Value == 0) {
                        spawnPoint = brawlMap.BrawlSpawnPoints.Team1SpawnHolder.GetChild(team1SpawnIndex).position;
                        team1SpawnIndex++;
                    } else {
                        spawnPoint = brawlMap.BrawlSpawnPoints.Team2SpawnHolder.GetChild(team2SpawnIndex).position;
                        team2SpawnIndex++;
                    }
                } else {
                    // Colour index is the owner's position among connected players, or 0 if the
                    // owner is not found there.
                    creator.ColorIndex.Value = 0;
                    for (int i = 0; i < ConnectedPlayerInfos.Count; i++) {
                        if (ConnectedPlayerInfos[i].ConnectionId.Value == owner) {
                            creator.ColorIndex.Value = i;
                        }
                    }
                    // Non-brawl humans share PlayerSpawnPointHolder, advanced through
                    // team1SpawnIndex.
                    spawnPoint = tanxController.map.PlayerSpawnPointHolder.GetChild(team1SpawnIndex).position;
                    team1SpawnIndex++;
                }
                creator.SpawnPos.Value = new Vector3(spawnPoint.x, 0f, spawnPoint.z);
                int slotIndex = 0;
                // An index of -1 is an empty slot and adds a null core. Otherwise the modifier is
                // the rarity modifier times (1 + CoreDamageMod / 100); for example, 1.2 with mod
                // 10 gives 1.32.
                foreach (NFInt equippedIndex in info.EquippedCoreIndexes) {
                    if (equippedIndex.Value == -1) {
                        creator.EquippedCores.Add(null);
                    } else {
                        CoreInstance coreInstance = info.AvailableCores[equippedIndex.Value].Value;
                        creator.EquippedCores.Add(coreInstance);
                        damageModifiers[slotIndex] = GlobalSettings.Instance.CoreDamageModifiers[(int)coreInstance.Rarity] * (1f + coreInstance.CoreDamageMod.Value / 100f);
                    }
                    slotIndex++;
                }
                // Human stats come from the selected avatar's modified attribute values.
                AvatarInstance avatarInstance = info.AvailableAvatars[info.SelectedAvatarIndex.Value].Value;
                creator.Avatar.Value = avatarInstance;
                creator.Health.Value = avatarInstance.GetModifiedAttributeValue(CharacterAttribute.Health, false);
                creator.DamageBoost.Value = avatarInstance.GetModifiedAttributeValue(CharacterAttribute.DamageBoost, false);
                creator.Speed.Value = avatarInstance.GetModifiedAttributeValue(CharacterAttribute.Speed, false);
            }
            // All creator fields must be filled before Create.
            Actor actor = creator.Create();
            SpawnedObjects.Add(actor.gameObject);
            for (int i = 0; i < 4; i++) {
                actor.ActionSlots[i].Value.DamageModifier.Value = damageModifiers[i];
            }
            AllPlayerObjects.Add(actor);
            return actor.gameObject;
        }

        /// <summary>
        /// BonusMessageSender puts the message on the controller's queued list or its instant list
        /// according to queued.
        /// </summary>
        public void CreateBonusMessage(string bonusName, Vector3 pos, bool queued, int streak) {
            var sender = this.New<BonusMessageSender>();
            sender.BonusName.Value = bonusName;
            sender.Pos.Value = pos;
            sender.Queued.Value = queued;
            sender.Streak.Value = streak;
            sender.SendToClients();
        }

        /// <summary>
        /// A connection of -1 targets every context. Any other value is shown only by the context
        /// whose GameId equals it.
        /// </summary>
        public void CreateTextEffectMessage(Vector3 pos, string message, string subText, int connection = -1, float subTextSizeMod = 0.85f) {
            var sender = this.New<TextEffectMessageSender>();
            sender.Message.Value = message;
            sender.SubMessage.Value = subText;
            sender.Pos.Value = pos;
            sender.Connection.Value = connection;
            sender.SubMessageSizeMod.Value = subTextSizeMod;
            sender.SendToClients();
        }

        /// <summary>
        /// Local display only: places a credit-detail item 2 units above pos with both texts white.
        /// The sub text's font is the primary size times sizeMod, truncated; for example, 40 * 0.85
        /// gives 34.
        /// </summary>
        public void ExecuteTextEffectMessage(Vector3 pos, string line1, string line2, float sizeMod) {
            GameObject textItem = Instantiate(tanxController.playerOverlayUI.CreditDetailItem);
            textItem.transform.SetParent(tanxController.playerOverlayUI.WorldCanvas.transform);
            textItem.transform.position = new Vector3(pos.x, pos.y + 2f, pos.z);
            CreditDetailItem detailItem = textItem.GetComponent<CreditDetailItem>();
            detailItem.primaryText.color = Color.white;
            detailItem.subText.color = Color.white;
            detailItem.primaryText.text = line1;
            detailItem.subText.text = line2;
            detailItem.subText.fontSize = (int)(detailItem.primaryText.fontSize * sizeMod);
        }

        /// <summary>
        /// CenterMessageSender writes both texts onto MapStart and restarts its animation.
        /// </summary>
        public void CreateCenterMessage(string message, string subText) {
            var sender = this.New<CenterMessageSender>();
            sender.Message.Value = message;
            sender.SubMessage.Value = subText;
            sender.SendToClients();
        }

        /// <summary>
        /// RagdollExecutable turns off position and rotation sync on the target before running
        /// ExecuteRagdoll.
        /// </summary>
        public void RagdollExecutor(Attributes attributes, Vector3 force, Vector3 torque) {
            var executable = this.New<RagdollExecutable>();
            executable.Attributes.Value = attributes;
            executable.Force.Value = force;
            executable.Torque.Value = torque;
            executable.SendToClients();
        }

        /// <summary>
        /// Turns an actor into loose physics parts. Colliders, movement, animator and tread
        /// particles stop, and each ragdoll part gets a convex MeshCollider and a Rigidbody, with
        /// collider and gravity held off. WaitThenExplode enables them after the next physics step
        /// and applies the impulse. The camera shakes and any ObjectFader fades the actor out after
        /// 3 seconds.
        /// </summary>
        public void ExecuteRagdoll(Actor actor, Vector3 force, Vector3 torque) {
            GameObject actorObject = actor.gameObject;
            Attributes attributes = actorObject.GetComponent<Attributes>();
            foreach (Collider col in actorObject.GetComponentsInChildren<Collider>()) {
                col.enabled = false;
            }
            if (actorObject.GetComponent<ObjectFader>()) {
                actorObject.GetComponent<ObjectFader>().WaitThenFadeOut(3f);
            }
            // Null entries in RagdollObjects are skipped here and in WaitThenExplode.
            foreach (GameObject part in attributes.RagdollObjects) {
                if (part != null) {
                    part.layer = LayerMask.NameToLayer("Ragdoll Part");
                    MeshCollider meshCollider = part.GetComponent<MeshCollider>();
                    if (meshCollider == null) {
                        meshCollider = part.AddComponent<MeshCollider>();
                    }
                    meshCollider.enabled = false;
                    if (part.GetComponent<MeshFilter>()) {
                        meshCollider.sharedMesh = part.GetComponent<MeshFilter>().sharedMesh;
                    }
                    // When a part has both a MeshFilter and a SkinnedMeshRenderer, the skinned
                    // mesh wins because it is assigned last.
                    if (part.GetComponent<SkinnedMeshRenderer>()) {
                        meshCollider.sharedMesh = part.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                    }
                    // Convex is set because Unity requires convex MeshColliders on non-kinematic
                    // Rigidbodies.
                    meshCollider.convex = true;
                    Rigidbody body = part.GetComponent<Rigidbody>();
                    if (!body) {
                        body = part.AddComponent<Rigidbody>();
                    }
                    body.isKinematic = false;
                    // Gravity stays off until WaitThenExplode turns it on together with the
                    // impulse.
                    body.useGravity = false;
                    body.mass = 3f;
                    body.drag = 0f;
                    body.constraints = RigidbodyConstraints.None;
                }
            }
            CharacterMovement movement = actorObject.GetComponent<CharacterMovement>();
            if (movement.Treads != null) {
                foreach (ParticleSystem tread in movement.Treads) {
                    if (tread) {
                        tread.Stop();
                    }
                }
            }
            if (movement.Animator) {
                movement.Animator.enabled = false;
            }
            actorObject.GetComponent<ColliderController>().enabled = false;
            movement.enabled = false;
            // ToArray gives the coroutine its own array of parts.
            StartCoroutine(WaitThenExplode(attributes.RagdollObjects.ToArray(), force, torque));
            ContextCamera.GetComponent<ScreenShaker>().Shake(0.2f);
        }

        /// <summary>
        /// Waits one physics step, then for each surviving part enables a collider and gravity,
        /// applies force times a random 2–3 as an impulse, and adds the torque.
        /// </summary>
        private static IEnumerator WaitThenExplode(GameObject[] ragdollParts, Vector3 force, Vector3 torque) {
            yield return new WaitForFixedUpdate();
            foreach (GameObject part in ragdollParts) {
                if (part != null) {
                    part.GetComponent<Collider>().enabled = true;
                    Rigidbody body = part.GetComponent<Rigidbody>();
                    body.useGravity = true;
                    body.AddForce(force * Random.Range(2f, 3f), ForceMode.Impulse);
                    body.AddTorque(torque);
                }
            }
        }

        /// <summary>
        /// Asks the server to store obj in actor's slot index. AddToObjectListFromServerSender
        /// calls AddToObjectList with the same arguments.
        /// </summary>
        public void AddToObjectListFromServer(NList<NF<ObjectList>, ObjectList> list, NetworkBehaviour obj, Actor actor, int index) {
            var sender = this.New<AddToObjectListFromServerSender>();
            sender.List = list;
            sender.Obj.Value = obj;
            sender.Actor.Value = actor;
            sender.Index.Value = index;
            sender.SendToServer();
        }

        /// <summary>
        /// GetObjectList creates the actor's four-slot list if needed, so index must be in 0..3.
        /// </summary>
        public void AddToObjectList(NList<NF<ObjectList>, ObjectList> list, NetworkBehaviour obj, Actor actor, int index) {
            GetObjectList(list, actor).List[index].Value = obj;
        }

        /// <summary>
        /// Server-side counterpart for removal; its sender calls RemoveFromObjectList.
        /// </summary>
        public void RemoveFromObjectListFromServer(NList<NF<ObjectList>, ObjectList> list, Actor actor, int index) {
            var sender = this.New<RemoveFromObjectListFromServerSender>();
            sender.List = list;
            sender.Actor.Value = actor;
            sender.Index.Value = index;
            sender.SendToServer();
        }

        /// <summary>
        /// Like RemoveFromObjectListFromServer, but its sender always targets FlamerObjects.
        /// </summary>
        public void SendRemoveFromFlamerListToServer(Actor actor, int index) {
            var sender = this.New<SendRemoveFromFlamerListToServerSender>();
            sender.Actor.Value = actor;
            sender.Index.Value = index;
            sender.SendToServer();
        }

        /// <summary>
        /// Returns quietly when the index is past the list or the slot is empty. Otherwise it
        /// clears the slot at once and lets DisableThenRemove fade and delete the object 3 seconds
        /// later. Each GetObjectList call adds an empty list for an actor seen for the first time,
        /// so even a removal that does nothing can add one.
        /// </summary>
        public void RemoveFromObjectList(NList<NF<ObjectList>, ObjectList> list, Actor actor, int index) {
            if (GetObjectList(list, actor) == null) {
                return;
            }
            if (GetObjectList(list, actor).List.Count.Value <= index) {
                return;
            }
            if (GetObjectList(list, actor).List[index].Value == null) {
                return;
            }
            // The slot is cleared right after the coroutine starts, so later checks see it empty
            // while the object is still fading.
            ObjectList objectList = GetObjectList(list, actor);
            StartCoroutine(DisableThenRemove(objectList.List[index].Value));
            objectList.List[index].Value = null;
        }

        /// <summary>
        /// Sends DisableObjectVisuals, stops any EffectOverTimeController after clearing its
        /// per-actor visuals, and turns off every collider. After 3 seconds it calls Remove on the
        /// object.
        /// </summary>
        public IEnumerator DisableThenRemove(NetworkBehaviour obj) {
            if (obj == null) {
                yield break;
            }
            // Lights fade, and audio, particles and line renderers stop (see
            // DisableObjectVisualsSender).
            DisableObjectVisuals(obj);
            if (obj.GetComponent<EffectOverTimeController>()) {
                EffectOverTimeController effectController = obj.GetComponent<EffectOverTimeController>();
                for (int i = 0; i < effectController.actorsInRange.Count; i++) {
                    effectController.RemoveActorVisuals(effectController.actorsInRange[i]);
                }
                effectController.actorVisualSets.Clear();
                obj.GetComponent<EffectOverTimeController>().enabled = false;
            }
            foreach (Collider col in obj.GetComponentsInChildren<Collider>()) {
                col.enabled = false;
            }
            yield return new WaitForSeconds(3f);
            obj.Remove();
        }

        /// <summary>
        /// Linear search by actor, skipping null entries. If nothing matches, a new four-slot list
        /// is created and appended, so the result is a list rather than null.
        /// </summary>
        public ObjectList GetObjectList(NList<NF<ObjectList>, ObjectList> list, Actor actor) {
            for (int i = 0; i < list.Count.Value; i++) {
                if (list[i].Value != null && list[i].Value.Actor != null && list[i].Value.Actor.Value == actor) {
                    return list[i].Value;
                }
            }
            ObjectList objectList = CreateObjectList(actor);
            list.Add(objectList);
            return objectList;
        }

        /// <summary>
        /// Four null slots, one per action slot.
        /// </summary>
        public ObjectList CreateObjectList(Actor actor) {
            ObjectList objectList = this.New<ObjectListCreator>().Create();
            objectList.Actor.Value = actor;
            objectList.List.Add(null);
            objectList.List.Add(null);
            objectList.List.Add(null);
            objectList.List.Add(null);
            return objectList;
        }

        /// <summary>
        /// DisableObjectVisualsSender fades lights and stops audio, particles and line renderers on
        /// the object.
        /// </summary>
        public void DisableObjectVisuals(NetworkBehaviour networkBehaviour) {
            var sender = this.New<DisableObjectVisualsSender>();
            sender.NetworkBehaviour.Value = networkBehaviour;
            sender.SendToClients();
        }

        /// <summary>
        /// Only the server executes. The spawn origin is the caster's position, or its current
        /// firing position for projectile actions, shifted by the gap between the PositionSync
        /// value and the transform. Firing positions cycle; with three, the index runs 0, 1, 2, 0.
        /// </summary>
        public void ExecuteAction(Actor caster, int actionIndex, NetworkBehaviour target, Vector3 direction, float damageOverride) {
            if (!IsServer) {
                return;
            }
            Attributes targetAttributes = null;
            if (target != null) {
                targetAttributes = target.GetComponent<Attributes>();
            }
            ActionInfo action = caster.Actions[actionIndex];
            Vector3 spawnOrigin;
            Vector3 positionOffset = caster.GetComponent<PositionSync>().Vector3Position - caster.transform.position;
            // Nova actions and actions without projectile info start from the caster itself.
            if (action.NovaOverride || action.ProjectileInfo == null) {
                spawnOrigin = caster.transform.position + positionOffset;
            } else {
                spawnOrigin = caster.firingPositions[caster.firePositionIndex.Value].position + positionOffset;
                if (caster.firingPositions.Length > caster.firePositionIndex.Value + 1) {
                    caster.firePositionIndex.Value++;
                } else {
                    caster.firePositionIndex.Value = 0;
                }
            }
            // The target may be null; its Attributes stay null then.
            StaticFunctions.ExecuteCast(caster.Actions[actionIndex], caster.GetComponent<Attributes>(), targetAttributes, direction, damageOverride, spawnOrigin, actionIndex, null, false, -1);
        }

        /// <summary>
        /// Spawns ProjectileAmount projectiles, each from a fresh clone of the action. Each is set
        /// up for flamer tracking or a timed lifetime, team, effects, collision materials and
        /// spread direction. All are recorded on the caster and in SpawnedObjects, and on the
        /// server every projectile also lists its siblings.
        /// </summary>
        public GameObject[] CreateProjectiles(ActionInfo action, NetworkBehaviour caster, NetworkBehaviour target, Vector3 direction, Vector3 spawnOrigin, int actionIndex, float damageOverride, float damageMod = 1f, Projectile parentProjectile = null, bool isEndEffect = false, int teamOverride = -1) {
            Actor casterActor = caster.GetComponent<Actor>();
            var projectiles = new List<GameObject>();
            int angleStep = 0;
            for (int i = 0; i < action.ProjectileAmount; i++) {
                ActionInfo actionClone = action.Clone();
                Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
                float yRotation = rotation.eulerAngles.y;
                var creator = this.New<ProjectileCreator>();
                creator.Location.Value = spawnOrigin;
                creator.yRotation.Value = yRotation;
                creator.Scale.Value = Vector3.one;
                creator.PrefabName.Value = actionClone.ProjectileInfo.audioVisualSet.bulletPrefabName;
                // Flamer projectiles are parented to the caster's firing position (see
                // ProjectileCreator).
                creator.SetParent.Value = action.FlamerMechanics;
                creator.ParentActor.Value = caster.GetComponent<Actor>();
                creator.ParentFirePosIndex.Value = casterActor.firePositionIndex.Value;
                creator.ActionIndex.Value = actionIndex;
                creator.DamageOverride.Value = damageOverride;
                creator.DamageMod.Value = damageMod;
                creator.BouncesLeft.Value = actionClone.NumberOfBounces;
                // Projectiles do not generate while the caster's ultimate is active or when the
                // action is itself an ultimate.
                creator.CanGenerate.Value = !casterActor.UltimateActive && !action.IsUltimate;
                creator.IsEndEffect.Value = isEndEffect;
                creator.LaserLength.Value = action.LaserLength;
                GameObject projectileObject = creator.Create().gameObject;
                projectileObject.name = actionClone.ActionName + " ( " + projectileObject.GetComponent<NetworkBehaviour>().Id + ")";
                projectiles.Add(projectileObject);
                DirectionalMovementTiming movementTiming = projectileObject.GetComponent<DirectionalMovementTiming>();
                if (movementTiming) {
                    movementTiming.StartTime.Value = Time.time;
                }
                // Flamer projectiles go into FlamerObjects at the action's index in Actions; other
                // projectiles get a timed destroy.
                if (action.FlamerMechanics) {
                    TanxContext casterContext = casterActor.TanxContext;
                    casterContext.AddToObjectList(casterContext.FlamerObjects, projectileObject.GetComponent<NetworkBehaviour>(), casterActor, casterActor.Actions.IndexOf(action));
                } else {
                    projectileObject.GetComponent<DestroyAfterDuration>().SetTimer(actionClone.ProjectileDuration, false);
                }
                Attributes projectileAttributes = projectileObject.GetComponent<Attributes>();
                // A teamOverride of -1 means use the caster's team.
                projectileAttributes.Team.Value = teamOverride == -1 ? casterActor.GetComponent<Attributes>().Team.Value : teamOverride;
                foreach (AttributeEffect projectileEffect in actionClone.ProjectileInfo.projectileEffects) {
                    projectileAttributes.Effects.Add(projectileAttributes.TanxController.tanxContext.CreateAttributeEffectInstance(projectileEffect));
                }
                EffectOverTimeController effectController = null;
                // A proximity effect adds an EffectOverTimeController to the projectile if the
                // caster has none. Later proximity effects in the same action reuse that
                // controller.
                foreach (Effect effect in actionClone.Effects) {
                    if (effect.isProximityEffect) {
                        if (!casterActor.GetComponent<EffectOverTimeController>()) {
                            effectController = projectileObject.AddComponent<EffectOverTimeController>();
                            effectController.isUltimate = actionClone.IsUltimate;
                            effectController.needsSight = actionClone.FlamerMechanics;
                            effectController.interval = actionClone.Interval;
                            effectController.teamIndex = casterActor.GetComponent<Attributes>().Team.Value;
                            effectController.hasOwner = true;
                            effectController.ownerTransform = casterActor.transform;
                            effectController.actionInfo = actionClone;
                            effectController.OnlyEffectClosest = actionClone.OnlyEffectClosest;
                            effectController.damageMod = damageMod;
                            effectController.DamageOverride = damageOverride;
                            if (action.FollowsCaster) {
                                effectController.followsOwner = true;
                            }
                        }
                        effectController.effects.Add(effect);
                    }
                }
                // Collision materials are taken from the original action, not the clone.
                CollisionMaterials collisionMaterials = projectileObject.GetComponent<CollisionMaterials>();
                foreach (CollisionMaterial material in action.ProjectileInfo.collisionMaterials) {
                    collisionMaterials.Materials.Add(material);
                }
                // On the server, a child projectile inherits its parent's hit list.
                if (IsServer) {
                    Projectile projectile = projectileObject.GetComponent<Projectile>();
                    if (parentProjectile) {
                        foreach (GameObject hitObject in parentProjectile.hitObjects) {
                            projectile.AddHitObject(hitObject);
                        }
                    }
                }
                // Spreads directional projectiles around direction. Nova spreads them evenly: 360
                // / amount * i. Otherwise they alternate sides in widening steps, and for odd
                // counts all are turned back by half the offset to centre the fan. For example, 3
                // projectiles with offset 20 give +10, -10, +30, which become 0, -20, +20.
                if (actionClone.ProjectileInfo.movementOption == MovementOptions.Directional) {
                    float halfAngle = action.AngleOffset / 2f;
                    DirectionalMovementTiming directionalMovement = projectileObject.GetComponent<DirectionalMovementTiming>();
                    if (directionalMovement) {
                        if (actionClone.NovaOverride) {
                            directionalMovement.Direction.Value = Quaternion.AngleAxis(360f / actionClone.ProjectileAmount * i, Vector3.up) * direction.normalized;
                        } else {
                            if (i % 2 == 0) {
                                directionalMovement.Direction.Value = Quaternion.AngleAxis(halfAngle + actionClone.AngleOffset * angleStep, Vector3.up) * direction.normalized;
                            } else {
                                directionalMovement.Direction.Value = Quaternion.AngleAxis(-(halfAngle + actionClone.AngleOffset * angleStep), Vector3.up) * direction.normalized;
                                angleStep++;
                            }
                            if (action.ProjectileAmount % 2 != 0) {
                                directionalMovement.Direction.Value = Quaternion.AngleAxis(-halfAngle, Vector3.up) * directionalMovement.Direction.Value;
                            }
                        }
                    }
                }
            }
            // Every projectile from this call is recorded on the caster and in SpawnedObjects.
            casterActor.ownedProjectileObjects.AddRange(projectiles);
            SpawnedObjects.AddRange(projectiles);
            // The server gives each projectile references to the others from the same call.
            if (IsServer) {
                foreach (GameObject projectileObject in projectiles) {
                    Projectile projectile = projectileObject.GetComponent<Projectile>();
                    foreach (GameObject sibling in projectiles) {
                        if (sibling != projectileObject) {
                            projectile.siblingObjects.Add(sibling);
                        }
                    }
                }
            }
            return projectiles.ToArray();
        }

        /// <summary>
        /// ActionExecutable calls ExecuteAction with these values, and ExecuteAction returns unless
        /// IsServer.
        /// </summary>
        public void ActionExecutor(Actor casterActor, int actionIndex, Actor targetActor, Vector3 direction, float damageOverride) {
            var executable = this.New<ActionExecutable>();
            executable.CasterActor.Value = casterActor;
            executable.ActionIndex.Value = actionIndex;
            executable.TargetActor.Value = targetActor;
            executable.Direction.Value = direction;
            executable.DamageOverride.Value = damageOverride;
            executable.SendToServer();
        }

        /// <summary>
        /// The true argument includes inactive children, so hidden objects also move to the layer.
        /// </summary>
        public static void SetLayerRecursively(GameObject go, int layerNumber) {
            foreach (Transform child in go.GetComponentsInChildren<Transform>(true)) {
                child.gameObject.layer = layerNumber;
            }
        }

        /// <summary>
        /// Returns null for an empty prefab name. Otherwise it spawns an unscaled, unparented,
        /// centred effect that lasts 5 seconds.
        /// </summary>
        public GameObject CreateVisualEffect(Vector3 loc, string prefabName, float yRot) {
            if (string.IsNullOrEmpty(prefabName)) {
                return null;
            }
            var creator = this.New<VisualEffectObjectCreator>();
            creator.Location.Value = loc;
            creator.PrefabName.Value = prefabName;
            creator.yRot.Value = yRot;
            creator.Scale.Value = Vector3.one;
            creator.Duration.Value = 5f;
            creator.SetParent.Value = false;
            creator.SpawnLoc.Value = (int)SpawnLocation.Center;
            creator.ParentActor.Value = null;
            creator.MeshName.Value = "";
            VisualEffect effect = creator.Create();
            SpawnedObjects.Add(effect.gameObject);
            return effect.gameObject;
        }

        /// <summary>
        /// Full form. With setParent the effect attaches to parentActor at spawnLoc; meshName and
        /// particleCount matter only for mesh spawns (see VisualEffectObjectCreator).
        /// </summary>
        public GameObject CreateVisualEffect(Vector3 loc, string prefabName, float yRot, Vector3 scale, float duration, bool setParent, int spawnLoc, Actor parentActor, string meshName = "", int particleCount = 0) {
            var creator = this.New<VisualEffectObjectCreator>();
            creator.Location.Value = loc;
            creator.PrefabName.Value = prefabName;
            creator.yRot.Value = yRot;
            creator.Scale.Value = scale;
            creator.Duration.Value = duration;
            creator.SetParent.Value = setParent;
            creator.SpawnLoc.Value = spawnLoc;
            creator.ParentActor.Value = parentActor;
            creator.MeshName.Value = meshName;
            creator.ParticleCount.Value = particleCount;
            VisualEffect effect = creator.Create();
            SpawnedObjects.Add(effect.gameObject);
            return effect.gameObject;
        }

        /// <summary>
        /// Destroys non-directional lights, and directional ones too when includeDirectional is
        /// set.
        /// </summary>
        public static void DisableObjectLighting(GameObject source, bool includeDirectional = false) {
            foreach (Light light in source.GetComponentsInChildren<Light>()) {
                if (light.type != LightType.Directional || includeDirectional) {
                    Destroy(light);
                }
            }
        }

        /// <summary>
        /// PickUpEffectCreator tints the particles with the item's EffectColor.
        /// </summary>
        public GameObject CreatePickupEffect(Vector3 loc, string prefabName, ConsumableItem consumableItem) {
            var creator = this.New<PickUpEffectCreator>();
            creator.Location.Value = loc;
            creator.PrefabName.Value = prefabName;
            creator.ConsumableItem.Value = consumableItem;
            VisualEffect effect = creator.Create();
            SpawnedObjects.Add(effect.gameObject);
            return effect.gameObject;
        }

        /// <summary>
        /// Scales light range by quality level / 5. Level 5 keeps the range, level 2 gives 0.4 of
        /// it, and level 0 gives zero.
        /// </summary>
        public static void ReduceObjectLighting(GameObject source, bool includeDirectional = false) {
            foreach (Light light in source.GetComponentsInChildren<Light>()) {
                if (light.type != LightType.Directional || includeDirectional) {
                    float qualityMod = QualitySettings.GetQualityLevel() / 5f;
                    light.range = light.range * qualityMod;
                }
            }
        }

        /// <summary>
        /// Adds a LightFader to every light under source.
        /// </summary>
        public static void FadeObjectLighting(GameObject source) {
            foreach (Light light in source.GetComponentsInChildren<Light>()) {
                light.gameObject.AddComponent<LightFader>();
            }
        }

        /// <summary>
        /// MapObjectCreator instantiates the template for these indices and, on this path, sends
        /// map and equipment analytics.
        /// </summary>
        public Map CreateMap(int planetIndex, int mapIndex) {
            var creator = this.New<MapObjectCreator>();
            creator.planetIndex.Value = planetIndex;
            creator.mapIndex.Value = mapIndex;
            creator.map.Value = null;
            Map map = creator.Create();
            SpawnedObjects.Add(map.gameObject);
            return map;
        }

        /// <summary>
        /// Copies the given map instead; no analytics are sent on this path.
        /// </summary>
        public Map CreateMap(Map map) {
            var creator = this.New<MapObjectCreator>();
            creator.map.Value = map;
            Map newMap = creator.Create();
            SpawnedObjects.Add(newMap.gameObject);
            return newMap;
        }

        /// <summary>
        /// Reports the selected avatar and each equipped core with their enhancement levels.
        /// </summary>
        private IEnumerator SendEquippedAnalytics() {
            // A zero-length wait still defers the rest to a later frame.
            yield return new WaitForSecondsRealtime(0f);
            if (tanxController.MyPlayerInfo != null) {
                PlayerInfo playerInfo = tanxController.MyPlayerInfo;
                // Stops if the selected avatar index is past the available avatars.
                if (playerInfo.AvailableAvatars.Count.Value <= playerInfo.SelectedAvatarIndex.Value) {
                    yield break;
                }
                AvatarInstance avatarInstance = playerInfo.AvailableAvatars[playerInfo.SelectedAvatarIndex.Value].Value;
                // Levels are joined with dashes; for example, 2, 0, 1 becomes "2-0-1".
                string avatarLevels = string.Join("-", avatarInstance.EnhancementLevels.Select(x => x.Value.ToString()).ToArray());
                SendAnalyticsEvent("EquippedAvatar", avatarInstance.Avatar.name + " - " + avatarInstance.Rarity + " ---- " + avatarInstance.Avatar.Guid, avatarLevels, 0);
                foreach (NFInt coreIndex in playerInfo.EquippedCoreIndexes) {
                    if (coreIndex.Value != -1) {
                        CoreInstance coreInstance = tanxController.MyPlayerInfo.AvailableCores[coreIndex.Value].Value;
                        string coreLevels = string.Join("-", coreInstance.EnhancementLevels.Select(x => x.Value.ToString()).ToArray());
                        SendAnalyticsEvent("EquippedCore", coreInstance.Core.name + " - " + coreInstance.Rarity + " ---- " + coreInstance.Core.Guid, coreLevels, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Both analytics helpers pass straight through to the Strobotnik.GUA analytics API.
        /// </summary>
        public void SendAnalyticsScreen(string screenName) {
            Strobotnik.GUA.Analytics.gua.sendAppScreenHit(screenName);
        }

        public void SendAnalyticsEvent(string eventCategory, string eventAction, string eventLabel = null, int eventValue = 0) {
            Strobotnik.GUA.Analytics.gua.sendEventHit(eventCategory, eventAction, eventLabel, eventValue);
        }

        /// <summary>
        /// TrainingMapObjectCreator also adds the map to SpawnedObjects.
        /// </summary>
        public Map CreateTrainingMap() {
            return this.New<TrainingMapObjectCreator>().Create();
        }

        /// <summary>
        /// A reduced ProjectileCreator call: damage, bounce and laser fields stay at their
        /// defaults, and the result is not added to SpawnedObjects.
        /// </summary>
        public ProjectileBehaviour CreateProjectileObject(Vector3 loc, float yRot, Vector3 scale, string prefabName, bool setParent, Actor parentActor, int parentFirePosIndex, int actionIndex) {
            var creator = this.New<ProjectileCreator>();
            creator.Location.Value = loc;
            creator.yRotation.Value = yRot;
            creator.Scale.Value = scale;
            creator.PrefabName.Value = prefabName;
            creator.SetParent.Value = setParent;
            creator.ParentActor.Value = parentActor;
            creator.ParentFirePosIndex.Value = parentFirePosIndex;
            creator.ActionIndex.Value = actionIndex;
            return creator.Create();
        }

        /// <summary>
        /// Builds an effect instance from the AttributeEffect through the int-cast creator fields,
        /// then sets its timer to now plus Duration.
        /// </summary>
        public AttributeEffectInstance CreateAttributeEffectInstance(AttributeEffect effect) {
            var creator = Context.New<AttributeEffectInstanceCreator>();
            creator.CharacterAttribute.Value = (int)effect.characterAttribute;
            creator.Amount.Value = effect.Amount;
            creator.Duration.Value = effect.Duration;
            creator.EffectMethod.Value = (int)effect.EffectMethod;
            creator.CanStack.Value = effect.CanStack;
            creator.StopUltiGeneration.Value = effect.StopUltiGeneration;
            AttributeEffectInstance effectInstance = creator.Create();
            // The timer is set after Create, on the instance returned.
            effectInstance.timer = Time.time + effect.Duration;
            return effectInstance;
        }

        /// <summary>
        /// The new consumable starts at value 0.
        /// </summary>
        public Consumable CreateConsumable(CharacterAttribute attribute) {
            var creator = Context.New<ConsumableCreator>();
            creator.ConsumableAttribute.Value = (int)attribute;
            return creator.Create();
        }

        /// <summary>
        /// Only the context that owns the actor moves it; see SetPositionFromServerSender.
        /// </summary>
        public void SetPositionFromServer(Vector3 pos, Actor actor) {
            var sender = Context.New<SetPositionFromServerSender>();
            sender.Pos.Value = pos;
            sender.Actor.Value = actor;
            sender.SendToClients();
        }

        /// <summary>
        /// CreditDisplaySender calls tanxController.DisplayCreditDetail with these values.
        /// </summary>
        public void CreditDisplayViewer(Vector3 pos, int amount) {
            var sender = this.New<CreditDisplaySender>();
            sender.Pos.Value = pos;
            sender.Amount.Value = amount;
            sender.SendToClients();
        }

        public void SendShowStats(bool showStats) {
            var sender = this.New<ShowStatsSender>();
            sender.ShowStats.Value = showStats;
            sender.SendToClients();
        }

        /// <summary>
        /// These no-payload senders each run one controller action in SendBody: show the hardcore
        /// death window, mark and save a hardcore death, or remove health bars.
        /// </summary>
        public void SendShowHardcoreDeath() {
            this.New<ShowHardcoreDeathSender>().SendToClients();
        }

        public void SendSetHardcoreDeath() {
            this.New<SetHardcoreDeathSender>().SendToClients();
        }

        public void SendRemoveHealthbars() {
            this.New<RemoveHealthbarsSender>().SendToClients();
        }

        /// <summary>
        /// Spatial 0 makes PlaySoundSender play a 2D clip; Pos is left unset.
        /// </summary>
        public void Send2DSound(string clipName, float vol = 1f) {
            var sender = this.New<PlaySoundSender>();
            sender.ClipName.Value = clipName;
            sender.Vol.Value = vol;
            sender.Spatial.Value = 0f;
            sender.SendToClients();
        }

        /// <summary>
        /// Spatial 1 makes PlaySoundSender play the clip at pos.
        /// </summary>
        public void Send3DSound(string clipName, Vector3 pos, float vol = 1f) {
            var sender = this.New<PlaySoundSender>();
            sender.ClipName.Value = clipName;
            sender.Pos.Value = pos;
            sender.Vol.Value = vol;
            sender.Spatial.Value = 1f;
            sender.SendToClients();
        }

        /// <summary>
        /// Sets aiIndex back to 0 through AiIndexResetSender.
        /// </summary>
        public void SendAiIndexReset() {
            this.New<AiIndexResetSender>().SendToClients();
        }

        public void SendRefreshCreditDisplay() {
            this.New<RefreshCreditDisplaySender>().SendToClients();
        }

        /// <summary>
        /// Turns off normal movement and sets up an override path from the current position to
        /// destination, starting at step 0.
        /// </summary>
        public static void ExecuteBeckon(CharacterMovement cm, Vector3 destination) {
            cm.MovementEnabled.Value = false;
            cm.OverrideStartPos = cm.transform.position;
            cm.OverrideEndPos = destination;
            cm.OverrideStep = 0f;
            cm.OverrideDestination = true;
        }

        /// <summary>
        /// Tries eight directions 45° apart, starting straight toward the target. It takes points 2
        /// units from the actor and returns the first whose 1-unit sphere holds no blocking
        /// collider; if every direction is blocked, it returns targetPosition.
        /// </summary>
        public static Vector3 GetBeckonLocation(Vector3 actorPosition, Vector3 targetPosition) {
            int directionCount = 8;
            Vector3 toTarget = (targetPosition - actorPosition).normalized;
            for (int i = 0; i < directionCount; i++) {
                Vector3 offsetDirection = Quaternion.AngleAxis(i * (360 / directionCount), Vector3.up) * toTarget;
                Vector3 candidate = actorPosition + offsetDirection * 2f;
                // Colliders on ground particles, ragdoll planes, actors, projectiles and actable
                // terrain do not count as blockers.
                List<Collider> blockers = Physics.OverlapSphere(candidate, 1f).ToList();
                blockers.RemoveAll(col => col.gameObject.GetComponent<ParticleGroundCollider>() != null
                    || col.gameObject.GetComponent<RagdollPlane>() != null
                    || col.gameObject.GetComponentInParent<Actor>() != null
                    || col.gameObject.GetComponent<Projectile>() != null
                    || col.gameObject.GetComponent<ActableTerrainCollider>() != null);
                if (blockers.Count == 0) {
                    return candidate;
                }
            }
            Debug.Log("No room to beckon!");
            return targetPosition;
        }

        /// <summary>
        /// NextWaveDisplaySender starts NextWaveDetailShower for the current wave unless in endless
        /// mode.
        /// </summary>
        public void ShowNextWaveDetail() {
            this.New<NextWaveDisplaySender>().SendToClients();
        }

        /// <summary>
        /// Plays the show animation, adds one text line per distinct enemy with its count, and
        /// fades the lines in one after another. After 3 seconds it plays the hide animation,
        /// destroys the added lines and deactivates the panel.
        /// </summary>
        private IEnumerator NextWaveDetailShower(Wave nextWave) {
            tanxController.NextWaveDetail.SetActive(true);
            Animation anim = tanxController.NextWaveDetail.GetComponent<Animation>();
            anim.clip = anim.GetClip("NextWaveDetailShow");
            anim.Play();
            // Waits frame by frame until the show animation finishes.
            while (anim.isPlaying) {
                yield return new WaitForEndOfFrame();
            }
            var shownNames = new List<string>();
            foreach (EnemySpawn enemy in nextWave.Enemies) {
                string enemyName = enemy.Avatar.RarityNames[0];
                if (!shownNames.Contains(enemyName)) {
                    shownNames.Add(enemyName);
                    // Counts entries with the same first rarity name; for example, three of one
                    // enemy gives "Name x3".
                    string detail = enemyName + " x" + nextWave.Enemies.Count(en => en.Avatar.RarityNames[0] == enemyName);
                    GameObject detailItem = Instantiate(tanxController.NextWaveDetailItem, tanxController.NextWaveDetail.transform.GetChild(0));
                    detailItem.GetComponent<Text>().color = Color.clear;
                    detailItem.GetComponent<Text>().text = detail;
                }
            }
            // Children 0 and 1 of the list are kept, so fading and cleanup both start at index 2.
            for (int i = 2; i < tanxController.NextWaveDetail.transform.GetChild(0).childCount; i++) {
                float step = 0f;
                Text textComponent = tanxController.NextWaveDetail.transform.GetChild(0).GetChild(i).GetComponent<Text>();
                while (step < 1f) {
                    if (!textComponent) {
                        break;
                    }
                    textComponent.color = Color.Lerp(Color.clear, Color.white, step);
                    // Each line takes about a third of a second at 3 per second. The loop exits
                    // early if the text was destroyed.
                    step += Time.deltaTime * 3f;
                    yield return new WaitForEndOfFrame();
                }
            }
            yield return new WaitForSeconds(3f);
            anim.clip = anim.GetClip("NextWaveDetailHide");
            anim.Play();
            while (anim.isPlaying) {
                yield return new WaitForEndOfFrame();
            }
            // Only the added lines from index 2 onward are destroyed.
            for (int i = 2; i < tanxController.NextWaveDetail.transform.GetChild(0).childCount; i++) {
                Destroy(tanxController.NextWaveDetail.transform.GetChild(0).GetChild(i).gameObject);
            }
            tanxController.NextWaveDetail.SetActive(false);
        }

        /// <summary>
        /// TransitionFadeSender starts the matching fade coroutine; a fade-in also sets
        /// FadeOutInGameGUI.
        /// </summary>
        public void SendTransitionFade(bool fadeIn) {
            var sender = this.New<TransitionFadeSender>();
            sender.FadeIn.Value = fadeIn;
            sender.SendToClients();
        }

        /// <summary>
        /// VisibilitySender toggles renderer.enabled on the actor and, for non-AI actors, on its
        /// turret.
        /// </summary>
        public void SendMakeInvisible(Actor actor) {
            var sender = this.New<VisibilitySender>();
            sender.Actor.Value = actor;
            sender.Visible.Value = false;
            sender.SendToClients();
        }

        public void SendMakeVisible(Actor actor) {
            var sender = this.New<VisibilitySender>();
            sender.Actor.Value = actor;
            sender.Visible.Value = true;
            sender.SendToClients();
        }

        /// <summary>
        /// Raises the fader alpha from 0 toward 1 at 3 per second (about a third of a second), then
        /// snaps it to exactly 1.
        /// </summary>
        public IEnumerator FadeTransitionIn() {
            float step = 0f;
            while (step < 1f) {
                tanxController.playerOverlayUI.TransitionFader.alpha = Mathf.Lerp(0f, 1f, step);
                step += Time.deltaTime * 3f;
                yield return new WaitForEndOfFrame();
            }
            tanxController.playerOverlayUI.TransitionFader.alpha = 1f;
        }

        /// <summary>
        /// Mirror of FadeTransitionIn, ending at exactly 0.
        /// </summary>
        public IEnumerator FadeTransitionOut() {
            float step = 0f;
            while (step < 1f) {
                tanxController.playerOverlayUI.TransitionFader.alpha = Mathf.Lerp(1f, 0f, step);
                step += Time.deltaTime * 3f;
                yield return new WaitForEndOfFrame();
            }
            tanxController.playerOverlayUI.TransitionFader.alpha = 0f;
        }

        /// <summary>
        /// SetBGMusicSender picks the map's final-wave music on the last wave and normal music
        /// otherwise.
        /// </summary>
        public void SetBGMusic() {
            this.New<SetBGMusicSender>().SendToClients();
        }

        /// <summary>
        /// ChatMessageToServerSender colours the message by connection id and sends it on through
        /// SendChatMessage.
        /// </summary>
        public void SendChatMessageToServer(PlayerInfo info, string message) {
            var sender = this.New<ChatMessageToServerSender>();
            sender.PlayerName.Value = info.Name.Value;
            sender.ConnectionId.Value = info.ConnectionId.Value;
            sender.Message.Value = message;
            sender.SendToServer();
        }

        /// <summary>
        /// ChatMessageSender stores the text, shows it in the in-game chat and plays a sound chosen
        /// by GameState.
        /// </summary>
        public void SendChatMessage(string message) {
            var sender = this.New<ChatMessageSender>();
            sender.Message.Value = message;
            sender.SendToClients();
        }

        /// <summary>
        /// Rolls a rarity, then either drops one to three buffs around an actor or spawns one
        /// pickup at a random map point. Each branch also schedules the next spawn time on the
        /// controller.
        /// </summary>
        public void SpawnRandomConsumableItem(bool isDrop, Actor dropFromActor) {
            int rarityIndex = 0;
            // rarityIndex counts the thresholds the roll reaches. For example, with chances {60,
            // 90}, a roll of 75 gives 1 and a roll of 95 gives 2.
            float rarityRoll = Random.Range(0f, 100f);
            for (int i = 0; i < GlobalSettings.Instance.PickupRarityChances.Length; i++) {
                if (!(rarityRoll >= GlobalSettings.Instance.PickupRarityChances[i])) {
                    break;
                }
                rarityIndex = i + 1;
            }
            // The drop branch uses its own rolls and returns before the rarity-based branch below.
            if (isDrop) {
                tanxController.NextDropSpawn = Time.time + Random.Range(GlobalSettings.Instance.MinDropWaitTime, GlobalSettings.Instance.MaxDropWaitTime);
                int dropCount = 1;
                // Int Range excludes its upper bound, so the roll is 1..100 and buffType is 1..3.
                // One buff type is used for every item in this drop.
                int countRoll = Random.Range(1, 101);
                int buffType = Random.Range(1, 4);
                // Rolls 1–69 give one item, 70–94 give two, and 95–100 give three.
                if (countRoll < 70) {
                    dropCount = 1;
                } else if (countRoll < 95) {
                    dropCount = 2;
                } else {
                    dropCount = 3;
                }
                Vector3 dropOrigin = new Vector3(dropFromActor.transform.position.x, 0.1f, dropFromActor.transform.position.z);
                List<Vector3> spawnLocations = StaticFunctions.GetSummonSpawnLocations(2f, dropOrigin, false);
                // There cannot be more items than free spawn locations.
                if (dropCount > spawnLocations.Count) {
                    dropCount = spawnLocations.Count;
                }
                for (int i = 0; i < dropCount; i++) {
                    // Level suffix per item: rolls 1–84 give " 1", 85–97 give " 2", and 98–100
                    // give " 3".
                    int levelRoll = Random.Range(1, 101);
                    string level;
                    if (levelRoll < 85) {
                        level = " 1";
                    } else if (levelRoll < 98) {
                        level = " 2";
                    } else {
                        level = " 3";
                    }
                    ConsumableItem dropItem;
                    if (buffType == 1) {
                        dropItem = ConsumableItemHolder.Instance.FindConsumableByName("Credits Buff" + level);
                    } else if (buffType == 2) {
                        dropItem = ConsumableItemHolder.Instance.FindConsumableByName("Health Buff" + level);
                    } else {
                        dropItem = ConsumableItemHolder.Instance.FindConsumableByName("Ulti Boost Buff" + level);
                    }
                    var dropCreator = this.New<ConsumableItemCreator>();
                    dropCreator.SpawnLoc.Value = dropOrigin;
                    // The creator receives the item's position in ConsumableItems, not the item
                    // itself.
                    dropCreator.RandomItemIndex.Value = System.Array.IndexOf(ConsumableItemHolder.Instance.ConsumableItems, dropItem);
                    dropCreator.Direction.Value = (spawnLocations[i] - dropOrigin).normalized;
                    ConsumableItem droppedItem = dropCreator.Create();
                    SpawnedObjects.Add(droppedItem.gameObject);
                }
                return;
            }
            // Scheduled pickups draw from items flagged CanDescend that match the rolled rarity.
            tanxController.NextConsumableSpawn = Time.time + Random.Range(GlobalSettings.Instance.MinConsumableWaitTime, GlobalSettings.Instance.MaxConsumableWaitTime);
            var itemCreator = this.New<ConsumableItemCreator>();
            List<ConsumableItem> candidates = ConsumableItemHolder.Instance.ConsumableItems.Where(con => con.CanDescend && (int)con.Rarity == rarityIndex).ToList();
            if (candidates.Count == 0) {
                // If none match, it tries lower rarities down to 0 and stops at the first that has
                // items.
                for (int lowerRarity = rarityIndex - 1; lowerRarity >= 0; lowerRarity--) {
                    candidates = ConsumableItemHolder.Instance.ConsumableItems.Where(con => con.CanDescend && (int)con.Rarity == lowerRarity).ToList();
                    if (candidates.Count > 0) {
                        break;
                    }
                }
            }
            ConsumableItem chosenItem = candidates[Random.Range(0, candidates.Count)];
            itemCreator.RandomItemIndex.Value = System.Array.IndexOf(ConsumableItemHolder.Instance.ConsumableItems, chosenItem);
            // Uses the map's consumable spawn points when present, otherwise the general spawn
            // points.
            if (tanxController.map.ConsumableSpawnPoints != null) {
                itemCreator.SpawnLoc.Value = tanxController.map.ConsumableSpawnPoints.GetChild(Random.Range(0, tanxController.map.ConsumableSpawnPoints.childCount)).position;
            } else {
                itemCreator.SpawnLoc.Value = tanxController.map.SpawnPointHolder.GetChild(Random.Range(0, tanxController.map.SpawnPointHolder.childCount)).position;
            }
            itemCreator.IsDrop.Value = false;
            ConsumableItem spawnedItem = itemCreator.Create();
            SpawnedObjects.Add(spawnedItem.gameObject);
        }

        /// <summary>
        /// FiringAnimationSender plays every animation on that firing position's FiringPosition.
        /// </summary>
        public void SendFiringAnimations(Actor actor, int firingIndex) {
            var sender = this.New<FiringAnimationSender>();
            sender.Actor.Value = actor;
            sender.FiringIndex.Value = firingIndex;
            sender.SendToClients();
        }

        public void SendGameComplete() {
            this.New<GameCompleteSender>().SendToClients();
        }

        public void SendUnloadUnusedAssets() {
            this.New<UnloadUnusedAssetsSender>().SendToClients();
        }

        public void SendPickupCreditIncrement(int amount) {
            var sender = this.New<PickupCreditIncrementSender>();
            sender.credits.Value = amount;
            sender.SendToClients();
        }

        /// <summary>
        /// With sendToAll false, only the context that owns actor unlocks; the ToAll variants
        /// unlock on every receiver.
        /// </summary>
        public void SendAchUnlock(Actor actor, string ach) {
            var sender = this.New<AchUnlockSender>();
            sender.actor.Value = actor;
            sender.ach.Value = ach;
            sender.sendToAll.Value = false;
            sender.SendToClients();
        }

        public void SendAchUnlockToAll(string ach) {
            var sender = this.New<AchUnlockSender>();
            sender.ach.Value = ach;
            sender.sendToAll.Value = true;
            sender.SendToClients();
        }

        /// <summary>
        /// The stat name picks a counter in SteamStatChangeSender; names it does not know are only
        /// logged.
        /// </summary>
        public void SendSteamStatChange(Actor actor, string stat, int amount = 1) {
            var sender = this.New<SteamStatChangeSender>();
            sender.actor.Value = actor;
            sender.stat.Value = stat;
            sender.amount.Value = amount;
            sender.sendToAll.Value = false;
            sender.SendToClients();
        }

        public void SendSteamStatChangeToAll(string stat, int amount = 1) {
            var sender = this.New<SteamStatChangeSender>();
            sender.stat.Value = stat;
            sender.amount.Value = amount;
            sender.sendToAll.Value = true;
            sender.SendToClients();
        }

        public void SendAegisKillIncrement(Actor actor) {
            var sender = this.New<AegisKillIncrementSender>();
            sender.actor.Value = actor;
            sender.SendToClients();
        }

        /// <summary>
        /// Copies the core's damage mod and its first three enhancement levels into the sender. The
        /// server writes them back onto the instance and notifies the recipient.
        /// </summary>
        public void SendItemReceivedToServer(int fromIndex, int toIndex, CoreInstance coreInstance) {
            var sender = this.New<ItemReceivedToServerSender>();
            sender.FromIndex.Value = fromIndex;
            sender.ToIndex.Value = toIndex;
            sender.CoreInstance.Value = coreInstance;
            sender.AvatarInstance.Value = null;
            sender.DamageMod.Value = coreInstance.CoreDamageMod.Value;
            // Three levels, matching the three that CoreInstanceCreator creates.
            for (int i = 0; i < 3; i++) {
                sender.EnhancementLevels.Add(coreInstance.EnhancementLevels[i].Value);
            }
            Connector.SendChanges(true);
            sender.SendToServer();
        }

        public void SendItemReceivedToServer(int fromIndex, int toIndex, AvatarInstance avatarInstance) {
            var sender = this.New<ItemReceivedToServerSender>();
            sender.FromIndex.Value = fromIndex;
            sender.ToIndex.Value = toIndex;
            sender.CoreInstance.Value = null;
            sender.AvatarInstance.Value = avatarInstance;
            sender.DamageMod.Value = avatarInstance.AvatarDamageMod.Value;
            sender.HealthMod.Value = avatarInstance.AvatarHealthMod.Value;
            for (int i = 0; i < 3; i++) {
                sender.EnhancementLevels.Add(avatarInstance.EnhancementLevels[i].Value);
            }
            Connector.SendChanges(true);
            sender.SendToServer();
        }

        /// <summary>
        /// ItemReceivedNotificationSender acts only in the context whose own PlayerInfo sits at
        /// PlayerInfos[toIndex].
        /// </summary>
        public void SendItemReceivedNotification(int fromIndex, int toIndex, CoreInstance coreInstance, AvatarInstance avatarInstance) {
            var sender = this.New<ItemReceivedNotificationSender>();
            sender.FromIndex.Value = fromIndex;
            sender.ToIndex.Value = toIndex;
            sender.CoreInstance.Value = coreInstance;
            sender.AvatarInstance.Value = avatarInstance;
            sender.SendToClients();
        }

        /// <summary>
        /// The server calls ExecuteAction on the projectile's Projectile component with the target.
        /// </summary>
        public void SendExecuteAction(ProjectileBehaviour projectileBehaviour, Actor targetActor) {
            var sender = this.New<ExecuteActionSender>();
            sender.ProjectileBehaviour.Value = projectileBehaviour;
            sender.TargetActor.Value = targetActor;
            sender.SendToServer();
        }


        #region Setup/Teardown

        /// <summary>
        /// Creates every NList this context uses and stores them on the context. The returned value
        /// is PlayerInfos. Play and host flows run it before AddPlayerInfo.
        /// </summary>
        public class ListInitializer : Creator<NList<NF<PlayerInfo>, PlayerInfo>>
        {
            public TanxContext TanxContext => (TanxContext)Context;
            protected override NList<NF<PlayerInfo>, PlayerInfo> CreateBody()
            {
                // Replacing these lists discards any previous contents.
                TanxContext.PlayerInfos = TanxContext.New<NList<NF<PlayerInfo>, PlayerInfo>>();
                TanxContext.CenterTextMessageQueue = TanxContext.New<NList<NFString, string>>();
                TanxContext.Messages = TanxContext.New<NList<NFString, string>>();
                TanxContext.FlamerObjects = TanxContext.New<NList<NF<ObjectList>, ObjectList>>();
                TanxContext.AllPlayerObjects = TanxContext.New<NList<NF<Actor>, Actor>>();
                TanxContext.ExampleFloaties = TanxContext.New<NList<NF<ExampleFloaty>, ExampleFloaty>>();
                return TanxContext.PlayerInfos;
            }
        }

        /// <summary>
        /// Instances start with three enhancement levels of 0, which later code indexes as 0..2.
        /// </summary>
        public class CoreInstanceCreator : Creator<CoreInstance>
        {

            public NFString Guid;
            public NFInt Rarity;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override CoreInstance CreateBody()
            {
                var coreInstance = TanxContext.New<CoreInstance>();
                coreInstance.Guid = Guid.Value;
                coreInstance.Rarity = (ItemRarity)Rarity.Value;
                coreInstance.EnhancementLevels = TanxContext.New<NList<NFInt, int>>();
                coreInstance.EnhancementLevels.Add(0);
                coreInstance.EnhancementLevels.Add(0);
                coreInstance.EnhancementLevels.Add(0);
                return coreInstance;
            }
        }

        /// <summary>
        /// Avatar counterpart of CoreInstanceCreator, with the same three zero levels.
        /// </summary>
        public class AvatarInstanceCreator : Creator<AvatarInstance>
        {

            public NFString Guid;
            public NFInt Rarity;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override AvatarInstance CreateBody()
            {
                var avatarInstance = TanxContext.New<AvatarInstance>();
                avatarInstance.Guid = Guid.Value;
                avatarInstance.Rarity = (ItemRarity)Rarity.Value;
                avatarInstance.EnhancementLevels = TanxContext.New<NList<NFInt, int>>();
                avatarInstance.EnhancementLevels.Add(0);
                avatarInstance.EnhancementLevels.Add(0);
                avatarInstance.EnhancementLevels.Add(0);
                return avatarInstance;
            }
        }

        /// <summary>
        /// Builds a PlayerInfo component on a new GameObject with its lists filled. ConnectionId
        /// and team are not set here; AddPlayerInfo sets them after Create.
        /// </summary>
        public class PlayerInfoCreator : Creator<PlayerInfo>
        {
            public NFInt Connection;
            public NFInt CurrentGameMode;
            public NList<NF<CoreInstance>, CoreInstance> AvailableCores;
            public NList<NF<AvatarInstance>, AvatarInstance> AvailableAvatars;
            public NFInt BrawlCredits;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override PlayerInfo CreateBody()
            {
                var playerInfoGO = new GameObject();
                playerInfoGO.name = "PlayerInfo";
                var playerInfo = playerInfoGO.AddComponent<PlayerInfo>();

                // The lists are created before MatchNetworkBehaviours runs at the end.
                playerInfo.AvailableCores = TanxContext.New<NList<NF<CoreInstance>, CoreInstance>>();
                playerInfo.AvailableAvatars = TanxContext.New<NList<NF<AvatarInstance>, AvatarInstance>>();
                playerInfo.EquippedCoreIndexes = TanxContext.New<NList<NFInt, int>>();
                playerInfo.StatList = TanxContext.New<NList<NF<Stat>, Stat>>();
                playerInfo.LastUnlockedMap = TanxContext.New<NList<NFInt, int>>();

                // One Stat at 0 for each value of the Stats enum.
                foreach (Stats stat in System.Enum.GetValues(typeof(Stats)))
                {
                    var newStat = TanxContext.New<Stat>();
                    newStat.stat.Value = stat;
                    newStat.value.Value = 0;
                    playerInfo.StatList.Add(newStat);
                }

                // Four equipped-core slots, each -1 for empty.
                for (int i = 0; i < 4; i++)
                {
                    playerInfo.EquippedCoreIndexes.Add(-1);
                }
                // LastUnlockedMap always has three entries: 0, the last planet index and 7 when
                // everything is unlocked, or three zeros otherwise.
                if (GlobalSettings.Instance.UnlockAllMaps)
                {
                    playerInfo.LastUnlockedMap.Add(0);
                    playerInfo.LastUnlockedMap.Add(MapHolder.instance.planets.Length - 1);
                    playerInfo.LastUnlockedMap.Add(7);
                } else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        playerInfo.LastUnlockedMap.Add(0);
                    }
                }

                // Runs after all components and lists are in place.
                TanxContext.MatchNetworkBehaviours(playerInfoGO);
                return playerInfo;
            }

            
        }


        public class SummonObjectCreator : Creator<Actor> {
            public NFString PrefabName;
            public NFInt ColorIndex;
            public NFInt Owner;
            public NF<Actor> Summoner;
            public NFFloat Duration;
            public NFList<NF<CoreInstance>, CoreInstance> EquippedCores;
            public NFFloat Health;
            public NFFloat DamageBoost;
            public NFFloat Speed;
            public NFInt Team;
            public NFBool BrawlMode;
            public NFVector3 SpawnPos;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override Actor CreateBody() {
                var actorGameObject = Instantiate(AvatarPrefabHolder.instance.GetAvatarPrefab(PrefabName.Value), SpawnPos.Value, Quaternion.identity);
                var actor = actorGameObject.GetComponent<Actor>();

                var attributes = actorGameObject.GetComponent<Attributes>();
                actor.ActionSlots = TanxContext.New<NList<NF<ActionSlot>, ActionSlot>>();
                attributes.ConsumableValues = TanxContext.New<NList<NF<Consumable>, Consumable>>();
                attributes.Effects = TanxContext.New<NList<NF<AttributeEffectInstance>, AttributeEffectInstance>>();
                // Ten action slots, though CreateSummon fills modifiers only for the first four.
                for (int i = 0; i < 10; i++) {

                    var actionSlot = TanxContext.New<ActionSlot>();
                    actor.ActionSlots.Add(actionSlot);
                }
                // Runs after the action slots and attribute lists are created.
                TanxContext.MatchNetworkBehaviours(actorGameObject);
                attributes.Team.Value = Team.Value;
                actorGameObject.GetComponent<PositionSync>().Vector3Position = SpawnPos.Value;
                actor.EquippedCoreInstances = Context.New<NList<NF<CoreInstance>, CoreInstance>>();
                foreach (var item in EquippedCores) {
                    actor.EquippedCoreInstances.Add(item);
                }
                // Summons are always AI, whatever the caller passes.
                actor.AI.Value = true;

                // Off the server, the first collider found is disabled.
                if (!TanxContext.IsServer) {
                    actorGameObject.GetComponentInChildren<Collider>().enabled = false;
                }

                var movement = actorGameObject.GetComponent<CharacterMovement>();
                movement.SkinnedMeshOrig = new List<GameObject>();
                movement.SkinnedMeshFake = new List<GameObject>();
                foreach (var item in actorGameObject.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                    var origSMR = actorGameObject.GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
                    movement.SkinnedMeshOrig.Add(origSMR);
                    GameObject fakeMesh = new GameObject();
                    fakeMesh.transform.parent = origSMR.transform.parent;
                    fakeMesh.transform.position = origSMR.transform.position;
                    fakeMesh.transform.rotation = origSMR.transform.rotation;
                    fakeMesh.transform.localScale = origSMR.transform.localScale;
                    fakeMesh.layer = origSMR.layer;
                    var filter = fakeMesh.AddComponent<MeshFilter>();
                    var newRenderer = fakeMesh.AddComponent<MeshRenderer>();

                    filter.sharedMesh = item.sharedMesh;
                    newRenderer.materials = item.materials;
                    movement.SkinnedMeshFake.Add(fakeMesh);
                    origSMR.SetActive(false);
                }

                // Renderers already under a MapSpawnEffectGroup are skipped. A renderer's delay
                // comes from its world height.
                foreach (var item in actorGameObject.GetComponentsInChildren<MeshRenderer>()) {
                    if (!item.transform.gameObject.GetComponentInParent<MapSpawnEffectGroup>())
                        item.gameObject.AddComponent<MapSpawnEffectGroup>().delayMod = item.transform.position.y;
                }

                // A 3-second "AI Waiting Effect" is spawned at the spawn point.
                TanxContext.CreateVisualEffect(SpawnPos.Value, "AI Waiting Effect", 0f, Vector3.one, 3f, false, -1, null, "", 0);

                // Base stats are applied as stacking attribute effects rather than set directly.
                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.Health,
                    amount = Health.Value,
                    canStack = true
                }));

                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.DamageBoost,
                    amount = DamageBoost.Value,
                    canStack = true
                }));

                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.Speed,
                    amount = Speed.Value,
                    canStack = true
                }));

                // Runs after the effects are added.
                attributes.InitializeConsumableValues();

                actor.Owner = Owner;
                return actor;
            }
        }

        /// <summary>
        /// Spawns a human or AI actor. The setup matches SummonObjectCreator, except that the team
        /// is not written to Attributes and AI comes from the AI field. Humans also get their
        /// avatar and a coloured ground indicator, and brawl halves health.
        /// </summary>
        public class PlayerObjectCreator : Creator<Actor> {
            public NFString PrefabName;
            public NFInt ColorIndex;
            public NFInt Owner;
            public NFList<NF<CoreInstance>, CoreInstance> EquippedCores;
            public NFFloat Health;
            public NFFloat DamageBoost;
            public NFFloat Speed;
            public NFInt Team;
            public NF<AvatarInstance> Avatar;
            public NFBool AI;
            public NFBool BrawlMode;
            public NFVector3 SpawnPos;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override Actor CreateBody() {
                var actorGameObject = Instantiate(AvatarPrefabHolder.instance.GetAvatarPrefab(PrefabName.Value), SpawnPos.Value, Quaternion.identity);
                var actor = actorGameObject.GetComponent<Actor>();

                var attributes = actorGameObject.GetComponent<Attributes>();
                actor.ActionSlots = TanxContext.New<NList<NF<ActionSlot>, ActionSlot>>();
                attributes.ConsumableValues = TanxContext.New<NList<NF<Consumable>, Consumable>>();
                attributes.Effects = TanxContext.New<NList<NF<AttributeEffectInstance>, AttributeEffectInstance>>();
                for (int i = 0; i < 10; i++) {

                    var actionSlot = TanxContext.New<ActionSlot>();
                    actor.ActionSlots.Add(actionSlot);
                }
                TanxContext.MatchNetworkBehaviours(actorGameObject);
                actorGameObject.GetComponent<PositionSync>().Vector3Position = SpawnPos.Value;
                actor.EquippedCoreInstances = Context.New<NList<NF<CoreInstance>, CoreInstance>>();
                foreach (var item in EquippedCores) {
                    actor.EquippedCoreInstances.Add(item);
                }
                actor.AI.Value = AI.Value;
                // Only humans get an avatar and an indicator.
                if (!AI.Value) {
                    actor.Avatar = Avatar.Value.Avatar;

                    // Brawl colours: team 0 red, other teams cyan, both at alpha 0.4.
                    if (BrawlMode.Value) {
                        var indicator = Instantiate(TanxContext.PlayerIndicatorPrefab, actorGameObject.transform);
                        var teamColor = (Team.Value == 0) ? Color.red : Color.cyan;
                        teamColor = new Color(teamColor.r, teamColor.g, teamColor.b, 0.4f);
                        indicator.GetComponent<Renderer>().material.color = teamColor;
                        indicator.layer = LayerMask.NameToLayer(TanxContext.GameId.ToString());
                        indicator.transform.localPosition = new Vector3(0f, 0.05f, 0f);
                        actor.PlayerIndicator = indicator;
                    } else if (!TanxContext.PlayingSingle) {
                        var indicator = Instantiate(TanxContext.PlayerIndicatorPrefab, actorGameObject.transform);
                        var teamColor = TanxContext.PlayerIndicatorColors[ColorIndex.Value];
                        teamColor = new Color(teamColor.r, teamColor.g, teamColor.b, 0.4f);
                        indicator.GetComponent<Renderer>().material.color = teamColor;
                        indicator.layer = LayerMask.NameToLayer(TanxContext.GameId.ToString());
                        indicator.transform.localPosition = new Vector3(0f, 0.05f, 0f);
                        actor.PlayerIndicator = indicator;
                    }

                }

                var movement = actorGameObject.GetComponent<CharacterMovement>();
                movement.SkinnedMeshOrig = new List<GameObject>();
                movement.SkinnedMeshFake = new List<GameObject>();
                foreach (var item in actorGameObject.GetComponentsInChildren<SkinnedMeshRenderer>()) {
                    var origSMR = actorGameObject.GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
                    movement.SkinnedMeshOrig.Add(origSMR);
                    GameObject fakeMesh = new GameObject();
                    fakeMesh.transform.parent = origSMR.transform.parent;
                    fakeMesh.transform.position = origSMR.transform.position;
                    fakeMesh.transform.rotation = origSMR.transform.rotation;
                    fakeMesh.transform.localScale = origSMR.transform.localScale;
                    fakeMesh.layer = origSMR.layer;
                    var filter = fakeMesh.AddComponent<MeshFilter>();
                    var newRenderer = fakeMesh.AddComponent<MeshRenderer>();

                    filter.sharedMesh = item.sharedMesh;
                    newRenderer.materials = item.materials;
                    movement.SkinnedMeshFake.Add(fakeMesh);
                    origSMR.SetActive(false);
                }

                foreach (var item in actorGameObject.GetComponentsInChildren<MeshRenderer>()) {
                    if (!item.transform.gameObject.GetComponentInParent<MapSpawnEffectGroup>())
                        item.gameObject.AddComponent<MapSpawnEffectGroup>().delayMod = item.transform.position.y;
                }

                // Brawl halves health; for example, 800 becomes 400.
                var health = Health.Value;
                if (BrawlMode.Value)
                {
                    health = health / 2;
                }

                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.Health,
                    amount = health,
                    canStack = true
                }));

                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.DamageBoost,
                    amount = DamageBoost.Value,
                    canStack = true
                }));

                attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(new AttributeEffect {
                    characterAttribute = CharacterAttribute.Speed,
                    amount = Speed.Value,
                    canStack = true
                }));

                attributes.InitializeConsumableValues();

                actor.Owner = Owner;
                return actor;
            }
        }




        #endregion

        #region Process Phase

        /// <summary>
        /// Adds the message to the controller's queued or instant bonus list.
        /// </summary>
        public class BonusMessageSender : Sender {

            public NFString BonusName;
            public NFVector3 Pos;
            public NFBool Queued;
            public NFInt Streak;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                // Nothing happens on a receiver with no controller yet.
                if (!TanxContext.tanxController)
                {
                    return;
                }
                var bonusMessage = new BonusMessage {
                    bonusName = BonusName.Value,
                    pos = Pos.Value,
                    streak = Streak.Value
                };
                if (Queued.Value) {
                    TanxContext.tanxController.BonusEventHolder.BonusMessageQueue.Add(bonusMessage);
                }
                else {
                    TanxContext.tanxController.BonusEventHolder.InstantBonusMessages.Add(bonusMessage);
                }
            }
        }

        /// <summary>
        /// Shows the text effect where Connection is -1 or equals this context's GameId.
        /// </summary>
        public class TextEffectMessageSender : Sender {

            public NFVector3 Pos;
            public NFString Message;
            public NFString SubMessage;
            public NFInt Connection;
            public NFFloat SubMessageSizeMod;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                if (TanxContext.GameId == Connection.Value || Connection.Value == -1) {
                    TanxContext.ExecuteTextEffectMessage(Pos.Value, Message.Value, SubMessage.Value, SubMessageSizeMod.Value);
                }           

            }
        }

        /// <summary>
        /// Sets both map-start texts and replays the banner animation.
        /// </summary>
        public class CenterMessageSender : Sender {
            public NFString Message;
            public NFString SubMessage;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.MapStart.WorldText.text = Message.Value;
                TanxContext.tanxController.MapStart.MapText.text = SubMessage.Value;
                // Rewind before Play restarts the animation even if it is already playing.
                TanxContext.tanxController.MapStart.GetComponent<Animation>().Rewind();
                TanxContext.tanxController.MapStart.GetComponent<Animation>().Play();
            }
        }

        /// <summary>
        /// Turns off the target's position and rotation sync, then runs ExecuteRagdoll.
        /// </summary>
        public class RagdollExecutable : Sender {

            public NF<Attributes> Attributes;
            public NFVector3 Force;
            public NFVector3 Torque;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {

                Attributes attributes = Attributes.Value;
                // Sync is switched off first so it cannot pull the parts back while physics moves
                // them.
                attributes.GetComponent<PositionSync>().enabled = false;
                foreach (var item in attributes.GetComponentsInChildren<RotationSync>())
                {
                    item.enabled = false;
                }
                TanxContext.ExecuteRagdoll(attributes.GetComponent<Actor>(), Force.Value, Torque.Value);

            }
        }



        #endregion

        #region Begin Phase

        /// <summary>
        /// Runs AddToObjectList with the carried values.
        /// </summary>
        public class AddToObjectListFromServerSender : Sender
        {
            public NList<NF<ObjectList>, ObjectList> List;
            public NF<NetworkBehaviour> Obj;
            public NF<Actor> Actor;
            public NFInt Index;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody()
            {
                TanxContext.AddToObjectList(List, Obj.Value, Actor.Value, Index.Value);
            }
        }

        /// <summary>
        /// Runs RemoveFromObjectList with the carried values.
        /// </summary>
        public class RemoveFromObjectListFromServerSender : Sender {

            public NList<NF<ObjectList>, ObjectList> List;
            public NF<Actor> Actor;
            public NFInt Index;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.RemoveFromObjectList(List, Actor.Value, Index.Value);
            }
        }

        /// <summary>
        /// Removes from this context's FlamerObjects, so no list needs to be carried.
        /// </summary>
        public class SendRemoveFromFlamerListToServerSender : Sender {
            public NF<Actor> Actor;
            public NFInt Index;
            public TanxContext TanxContext => (TanxContext)Context;


            protected override void SendBody() {
                TanxContext.RemoveFromObjectList(TanxContext.FlamerObjects, Actor.Value, Index.Value);
            }
        }

        /// <summary>
        /// Creates an empty slot list; CreateObjectList adds the four null slots.
        /// </summary>
        public class ObjectListCreator : Creator<ObjectList> {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override ObjectList CreateBody() {
                var objectList = TanxContext.New<ObjectList>();
                objectList.List = TanxContext.New<NList<NF<NetworkBehaviour>, NetworkBehaviour>>();
                return objectList;
            }
        }

        /// <summary>
        /// Fades lights at speed 3, stops audio and particles, and hides line renderers. The object
        /// itself stays until it is removed.
        /// </summary>
        public class DisableObjectVisualsSender : Sender {

            public NF<NetworkBehaviour> NetworkBehaviour;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                NetworkBehaviour behaviour = NetworkBehaviour.Value;
                foreach (var item in behaviour.GetComponentsInChildren<Light>()) {
                    item.gameObject.AddComponent<LightFader>().speedMod = 3f;
                }
                foreach (var item in behaviour.GetComponentsInChildren<AudioSource>()) {
                    item.Stop();
                }
                foreach (var item in behaviour.GetComponentsInChildren<ParticleSystem>()) {
                    item.Stop();
                }
                foreach (var item in behaviour.GetComponentsInChildren<LineRenderer>()) {
                    item.enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs ExecuteAction with the carried values; it does nothing off the server.
        /// </summary>
        public class ActionExecutable : Sender {

            public NF<Actor> CasterActor;
            public NFInt ActionIndex;
            public NF<Actor> TargetActor;
            public NFVector3 Direction;
            public NFFloat DamageOverride;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.ExecuteAction(CasterActor.Value, ActionIndex.Value, TargetActor.Value, Direction.Value, DamageOverride.Value);
            }
        }

        #endregion

        #region End Phase

        /// <summary>
        /// Instantiates the effect prefab at Location with y rotation yRot. It applies Scale only
        /// when not parented, makes audio 2D, and optionally attaches to the parent actor by
        /// SpawnLocation. The server gets a DestroyAfterDuration timer. Lights are limited to the
        /// GameId layer, then either removed or faded, and range-reduced.
        /// </summary>
        public class VisualEffectObjectCreator : Creator<VisualEffect> {

            public NFVector3 Location;
            public NFString PrefabName;
            public NFFloat yRot;
            public NFVector3 Scale;
            public NFFloat Duration;
            public NFBool SetParent;
            public NFInt SpawnLoc;
            public NF<Actor> ParentActor;
            public NFString MeshName;
            public NFInt ParticleCount;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override VisualEffect CreateBody() {
                Transform parent = null;

                // SpawnLoc holds a SpawnLocation value cast to int.
                SpawnLocation spawnLoc = (SpawnLocation)SpawnLoc.Value;
                // ParentActor is read only when SetParent is true.
                if (SetParent.Value)
                {
                    parent = ParentActor.Value.transform;
                }
                var effect = Instantiate(PrefabHolder.instance.GetPrefab(PrefabName.Value), Location.Value, Quaternion.Euler(new Vector3(0, yRot.Value, 0)));
                effect.transform.position = Location.Value;
                // Scale applies only to unparented effects.
                if (!SetParent.Value)
                {
                    effect.transform.localScale = Scale.Value;
                }
                effect.AddComponent<VisualEffect>();
                // Audio is forced to 2D with linear rolloff, wide spread and the SFX mixer group.
                foreach (var item in effect.GetComponentsInChildren<AudioSource>())
                {
                    item.spatialBlend = 0f;
                    item.rolloffMode = AudioRolloffMode.Linear;
                    item.spread = 180f;
                    item.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
                }

                // Center parents to the actor root and Thruster to CharacterMovement.thruster.
                // Mesh leaves the effect unparented and emits from a named renderer. In every case
                // the local position is then zeroed.
                if (parent)
                {
                    if (spawnLoc == SpawnLocation.Center)
                    {
                        effect.transform.SetParent(parent);
                    }
                    if (spawnLoc == SpawnLocation.Thruster)
                    {
                        effect.transform.SetParent(parent.GetComponent<CharacterMovement>().thruster);
                    }
                    // Looks up the renderer named MeshName, first among the actor's renderers and
                    // then among its turret's.
                    if (spawnLoc == SpawnLocation.Mesh)
                    {
                        Debug.Log("Mesh effect being used " + PrefabName.Value);
                        Transform target = ParentActor.Value.transform;
                        ParticleSystem[] particleSystems = effect.GetComponentsInChildren<ParticleSystem>();
                        Renderer renderer = null;
                        foreach (var item in target.GetComponentsInChildren<Renderer>())
                        {
                            if(item.gameObject.name == MeshName.Value)
                            {
                                renderer = item;
                                break;
                            }
                        }
                        if(renderer == null)
                        {
                            foreach (var item in target.GetComponent<CharacterMovement>().turret.GetComponentsInChildren<Renderer>())
                            {
                                if (item.gameObject.name == MeshName.Value)
                                {
                                    renderer = item;
                                    break;
                                }
                            }
                        }
                        foreach (var particle in particleSystems)
                        {
                            var shape = particle.shape;
                            shape.enabled = true;
                            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
                            // ParticleCount is both the particle cap and the emission rate per
                            // second; for example, 50 allows at most 50 particles emitted at 50
                            // per second.
                            var main = particle.main;
                            main.maxParticles = ParticleCount.Value;
                            var emission = particle.emission;
                            emission.rateOverTime = ParticleCount.Value;
                            if (renderer is MeshRenderer)
                            {
                                shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                                shape.meshRenderer = renderer as MeshRenderer;
                            }
                            else if (renderer is SkinnedMeshRenderer)
                            {
                                shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                                shape.skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
                            } else
                            {
                                Debug.Log("What kind of renderer is on '" + renderer?.gameObject + "'?");
                            }
                        }
                    }
                    effect.transform.localPosition = Vector3.zero;
                }
                // DestroyAfterDuration is added before MatchNetworkBehaviours and its timer is set
                // after it.
                if (TanxContext.IsServer)
                {
                    effect.AddComponent<DestroyAfterDuration>();
                }
                TanxContext.MatchNetworkBehaviours(effect);
                if (TanxContext.IsServer)
                {
                    effect.GetComponent<DestroyAfterDuration>().SetTimer(Duration.Value);
                }
                // Light culling is limited to this context's GameId layer.
                foreach (var item in effect.GetComponentsInChildren<Light>())
                {
                    item.cullingMask = 1 << LayerMask.NameToLayer(TanxContext.GameId.ToString());
                }
                // Lights are either removed or faded, then range-reduced in both cases.
                if (GlobalSettings.Instance.DisableLightingEffects)
                {
                    TanxContext.DisableObjectLighting(effect);
                } else
                {
                    TanxContext.FadeObjectLighting(effect);
                }
                TanxContext.ReduceObjectLighting(effect);
                return effect.GetComponent<VisualEffect>();
            }
        }

        /// <summary>
        /// Spawns a pickup effect at Location. The last colour key of each particle system's
        /// colour-over-lifetime is replaced with the item's EffectColor, and the server adds a
        /// DestroyAfterDuration.
        /// </summary>
        public class PickUpEffectCreator : Creator<VisualEffect> {

            public NFVector3 Location;
            public NFString PrefabName;
            public NF<ConsumableItem> ConsumableItem;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override VisualEffect CreateBody() {

                var effect = Instantiate(PrefabHolder.instance.GetPrefab(PrefabName.Value), Location.Value, Quaternion.identity);
                effect.transform.position = Location.Value;
                effect.AddComponent<VisualEffect>();
                foreach (var item in effect.GetComponentsInChildren<AudioSource>())
                {
                    item.spatialBlend = 0f;
                    item.rolloffMode = AudioRolloffMode.Linear;
                    item.spread = 180f;
                    item.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
                }
                // Keeps every key's time and all alpha keys; only the last colour key's colour
                // changes.
                foreach (var item in effect.GetComponentsInChildren<ParticleSystem>()) {
                    var finalColorSet = item.colorOverLifetime.color;
                    var colorKeys = new List<GradientColorKey>();
                    int lastIndex = finalColorSet.gradient.colorKeys.Length - 1;
                    var colorOverLifetime = item.colorOverLifetime;
                    for (int i = 0; i < finalColorSet.gradient.colorKeys.Length; i++) {
                        var cKey = finalColorSet.gradient.colorKeys[i];
                        if (i == lastIndex) {
                            colorKeys.Add(new GradientColorKey(ConsumableItem.Value.EffectColor, cKey.time));
                        }
                        else {
                            colorKeys.Add(cKey);
                        }
                        
                    }
                    // The gradient is edited on a copy of the MinMaxGradient and assigned back to
                    // the module.
                    finalColorSet.gradient.SetKeys(colorKeys.ToArray(), finalColorSet.gradient.alphaKeys);
                    colorOverLifetime.color = finalColorSet;
                }
                if (TanxContext.IsServer) {
                    effect.AddComponent<DestroyAfterDuration>();
                }
                TanxContext.MatchNetworkBehaviours(effect);
                return effect.GetComponent<VisualEffect>();
            }
        }

        /// <summary>
        /// Copies the given map, or the template for the planet and map indices. For a template it
        /// also sends map-screen and equipment analytics. Lights, layers and audio are then
        /// prepared and a MapSpawnEffect is added.
        /// </summary>
        public class MapObjectCreator : Creator<Map> {

            public NFInt planetIndex;
            public NFInt mapIndex;
            public NF<Map> map;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override Map CreateBody() {
                Map newMap = null;
                // A given map takes priority over the indices.
                if (map.Value != null)
                {
                    newMap = Instantiate(map.Value);
                }
                else
                {
                    var template = MapHolder.instance.planets[planetIndex.Value].Maps[mapIndex.Value];
                    newMap = Instantiate(template);
                    TanxContext.SendAnalyticsScreen("Map " + planetIndex.Value + "-" + mapIndex.Value + " " + template.Name);
                    TanxContext.StartCoroutine(TanxContext.SendEquippedAnalytics());
                }
                Context.MatchNetworkBehaviours(newMap.gameObject);
                foreach (var item in newMap.GetComponentsInChildren<Light>())
                {
                    // Map lights cover the GameId layer, ragdoll parts and this context's
                    // map-objects layer.
                    item.cullingMask = (1 << LayerMask.NameToLayer(TanxContext.GameId.ToString()) | (1 << LayerMask.NameToLayer("Ragdoll Part")) | 1 << LayerMask.NameToLayer("Map Objects " + TanxContext.GameId.ToString()));
                }
                if (GlobalSettings.Instance.DisableLightingEffects)
                {
                    TanxContext.DisableObjectLighting(newMap.gameObject);
                }
                TanxContext.ReduceObjectLighting(newMap.gameObject);
                // Objects with CollisionMaterials go on this context's map-objects layer, or on
                // NotTraversable when a starting material is named notTraversable.
                foreach (var mesh in newMap.GetComponentsInChildren<CollisionMaterials>()) {
                    mesh.gameObject.layer = LayerMask.NameToLayer("Map Objects " + TanxContext.GameId);
                    foreach (var item in mesh.StartingMaterials) {
                        if (item.name == "notTraversable") {
                            mesh.gameObject.layer = LayerMask.NameToLayer("NotTraversable");
                        }
                    }
                }

                foreach (var item in newMap.GetComponentsInChildren<AudioSource>())
                {
                    item.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
                }

                // Added last, after layers and lights are set.
                newMap.gameObject.AddComponent<MapSpawnEffect>();

                return newMap;
            }

        }

        /// <summary>
        /// Copies MapHolder's TutorialMap and records it in SpawnedObjects here, inside the
        /// creator.
        /// </summary>
        public class TrainingMapObjectCreator : Creator<Map> {

            public TanxContext TanxContext => (TanxContext)Context;

            protected override Map CreateBody() {
                
                var newMap = Instantiate(MapHolder.instance.TutorialMap);
                Context.MatchNetworkBehaviours(newMap.gameObject);
                TanxContext.SpawnedObjects.Add(newMap.gameObject);
                return newMap;
            }

        }

        /// <summary>
        /// Makes a projectile from a prefab, or a plain cube when the name is empty, and adds any
        /// missing core components. It copies damage and bounce settings into Projectile and sizes
        /// beam colliders. The projectile is either turned to yRotation to fly free or attached to
        /// the caster's firing position.
        /// </summary>
        public class ProjectileCreator : Creator<ProjectileBehaviour> {

            public NFVector3 Location;
            public NFFloat yRotation;
            public NFVector3 Scale;
            public NFString PrefabName;
            public NFBool SetParent;
            public NF<Actor> ParentActor;
            public NFInt ParentFirePosIndex;
            public NFInt ActionIndex;
            public NFFloat DamageOverride;
            public NFFloat DamageMod;
            public NFInt BouncesLeft;
            public NFBool CanGenerate;
            public NFBool IsEndEffect;
            public NFFloat LaserLength;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override ProjectileBehaviour CreateBody() {
                GameObject newObject = null;
                Vector3 newLocation = Location.Value;
                // An empty prefab name gives a primitive cube at the location.
                if (string.IsNullOrEmpty(PrefabName.Value)) {
                    newObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    newObject.transform.position = newLocation;
                }
                else {
                    newObject = Instantiate(PrefabHolder.instance.GetPrefab(PrefabName.Value), newLocation, Quaternion.identity);
                }
                Transform parent = null;
                foreach (var item in newObject.GetComponentsInChildren<AudioSource>())
                {
                    item.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
                }
                // The prefab may already carry these components; only missing ones are added.
                if (!newObject.GetComponent<Attributes>()) {
                    newObject.AddComponent<Attributes>();
                }
                if (!newObject.GetComponent<ProjectileBehaviour>()) {
                    newObject.AddComponent<ProjectileBehaviour>();
                }
                if (!newObject.GetComponent<ColliderController>()) {
                    newObject.AddComponent<ColliderController>();
                }
                if (!newObject.GetComponent<CollisionMaterials>())
                {
                    newObject.AddComponent<CollisionMaterials>();
                }
                if (!newObject.GetComponent<DestroyAfterDuration>())
                {
                    newObject.AddComponent<DestroyAfterDuration>();
                }
                if (!newObject.GetComponent<Projectile>())
                {
                    newObject.AddComponent<Projectile>();
                }

                var projectile = newObject.GetComponent<Projectile>();
                projectile.ActorAttributes = ParentActor.Value.GetComponent<Attributes>();
                projectile.ActionIndex = ActionIndex.Value;
                projectile.DamageOverride = DamageOverride.Value;
                projectile.DamageMod = DamageMod.Value;
                projectile.bouncesLeft = BouncesLeft.Value;
                projectile.CanGenerate = CanGenerate.Value;
                projectile.IsEndEffect = IsEndEffect.Value;

                // A beam's box collider runs from the origin along z. For example, LaserLength 10
                // gives centre z 5 and depth 10.
                if (newObject.GetComponentInChildren<BeamScript>())
                {
                    newObject.GetComponentInChildren<BeamScript>().Length = LaserLength.Value;
                    var boxCollider = newObject.GetComponent<BoxCollider>();
                    boxCollider.center = new Vector3(0, 0, LaserLength.Value / 2);
                    boxCollider.size = new Vector3(0.2f, 2f, LaserLength.Value);
                }

                // Only the first collider found is made a trigger.
                if (newObject.GetComponentInChildren<Collider>())
                {
                    newObject.GetComponentInChildren<Collider>().isTrigger = true;
                }
                // Scale is applied here, and parented projectiles are later reset to a global
                // scale of 1.
                newObject.transform.localScale = Scale.Value;
                newObject.GetComponent<Attributes>().Effects = TanxContext.New<NList<NF<AttributeEffectInstance>, AttributeEffectInstance>>();
                // Free projectiles face yRotation and get a DirectionalMovementTiming. Parented
                // ones sit at the firing position with zero local offset and rotation.
                if (!SetParent.Value) {
                    newObject.transform.rotation = Quaternion.Euler(new Vector3(0, yRotation.Value, 0));
                    newObject.AddComponent<DirectionalMovementTiming>();
                }
                else {
                    parent = ParentActor.Value.firingPositions[ParentFirePosIndex.Value];
                    newObject.transform.SetParent(parent);
                    newObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    newObject.transform.localPosition = Vector3.zero;
                    StaticFunctions.SetGlobalScale(newObject.transform, Vector3.one);
                }
                Context.MatchNetworkBehaviours(newObject);
                // StartPosition is set after MatchNetworkBehaviours, at the spawn x and z and
                // height 0.5.
                if (!SetParent.Value) {
                    newObject.GetComponent<DirectionalMovementTiming>().StartPosition.Value = new Vector3(Location.Value.x, 0.5f, Location.Value.z);
                }
                foreach (var item in newObject.GetComponentsInChildren<Light>())
                {
                    item.cullingMask = 1 << LayerMask.NameToLayer(TanxContext.GameId.ToString());
                }
                if (GlobalSettings.Instance.DisableLightingEffects)
                {
                    TanxContext.DisableObjectLighting(newObject);
                }
                TanxContext.ReduceObjectLighting(newObject);
                return newObject.GetComponent<ProjectileBehaviour>();
            }
        }

        /// <summary>
        /// Rebuilds the AttributeEffect from the int- and bool-typed fields and wraps it in a new
        /// instance.
        /// </summary>
        public class AttributeEffectInstanceCreator : Creator<AttributeEffectInstance> {
            public NFInt CharacterAttribute;
            public NFFloat Amount;
            public NFFloat Duration;
            public NFInt EffectMethod;
            public NFBool CanStack;
            public NFBool StopUltiGeneration;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override AttributeEffectInstance CreateBody() {
                // Enum fields are carried as ints and cast back here.
                AttributeEffect effect = new AttributeEffect {
                    characterAttribute = (CharacterAttribute)CharacterAttribute.Value,
                    amount = Amount.Value,
                    duration = Duration.Value,
                    effectMethod = (EffectMethod)EffectMethod.Value,
                    canStack = CanStack.Value,
                    stopUltiGeneration = StopUltiGeneration.Value
                };
                var effectInstance = TanxContext.New<AttributeEffectInstance>();
                effectInstance.effect = effect;
                return effectInstance;
            }
        }

        /// <summary>
        /// A Consumable for one attribute, with value starting at 0.
        /// </summary>
        public class ConsumableCreator : Creator<Consumable> {

            public NFInt ConsumableAttribute;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override Consumable CreateBody() {

                var consumable = TanxContext.New<Consumable>();
                consumable.attribute = (CharacterAttribute)ConsumableAttribute.Value;
                consumable.value.Value = 0;

                return consumable;

            }
        }

        #endregion

        #region Pre Process Phase

        /// <summary>
        /// Moves the actor only where it is owned, and copies the new position into PositionSync.
        /// </summary>
        public class SetPositionFromServerSender : Sender {
            public NFVector3 Pos;
            public NF<Actor> Actor;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                Transform transform = Actor.Value.gameObject.transform;
                // Non-owners keep the actor's current position.
                if (Actor.Value.Owned) {
                    transform.position = Pos.Value;
                    transform.GetComponent<PositionSync>().Vector3Position = transform.position;
                }
            }
        }

        /// <summary>
        /// Passes position and amount to the controller's credit display.
        /// </summary>
        public class CreditDisplaySender : Sender {
            public NFVector3 Pos;
            public NFInt Amount;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.DisplayCreditDetail(Pos.Value, Amount.Value);
            }
        }

        /// <summary>
        /// Passes the flag to the controller's ShowStats.
        /// </summary>
        public class ShowStatsSender : Sender {
            public NFBool ShowStats;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.ShowStats(ShowStats.Value);
            }
        }

        /// <summary>
        /// Opens the hardcore death window.
        /// </summary>
        public class ShowHardcoreDeathSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.playerOverlayUI.hardcoreDeathWindow.SetActive(true);
            }
        }

        /// <summary>
        /// Marks this context's player as died-in-hardcore and saves.
        /// </summary>
        public class SetHardcoreDeathSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.MyPlayerInfo.DiedHardcore.Value = true;
                TanxContext.tanxController.SavePlayer();
            }
        }

        /// <summary>
        /// Removes health bars and highlights on the controller.
        /// </summary>
        public class RemoveHealthbarsSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.DestroyHealthBarsAndHighlights();
            }
        }

        /// <summary>
        /// Spatial is a float flag: 0 plays 2D at Vol, any other value plays at Pos.
        /// </summary>
        public class PlaySoundSender : Sender {
            public NFString ClipName;
            public NFVector3 Pos;
            public NFFloat Vol;
            public NFFloat Spatial;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                if(Spatial.Value == 0)
                {
                    AudioClipHolder.instance.Play2DSound(ClipName.Value, Vol.Value);
                    
                } else
                {
                    AudioClipHolder.instance.Play3DSound(ClipName.Value, Pos.Value, Vol.Value);
                }
            }

        }

        /// <summary>
        /// Sets this receiver's aiIndex back to 0.
        /// </summary>
        public class AiIndexResetSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.aiIndex = 0;
            }
        }

        #endregion

        #region After Phase
        /// <summary>
        /// Refreshes the controller's credit display.
        /// </summary>
        public class RefreshCreditDisplaySender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.RefreshCreditDisplay();
            }
        }

        /// <summary>
        /// Starts the next-wave panel for CurrentWave.
        /// </summary>
        public class NextWaveDisplaySender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody()
            {
                // Endless mode shows no next-wave panel.
                if (!TanxContext.endlessMode.Value)
                {
                    TanxContext.StartCoroutine(TanxContext.NextWaveDetailShower(TanxContext.CurrentWave));
                }
            }
        }

        /// <summary>
        /// FadeIn runs FadeTransitionIn and sets FadeOutInGameGUI; otherwise it runs
        /// FadeTransitionOut.
        /// </summary>
        public class TransitionFadeSender : Sender {
            public NFBool FadeIn;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                if (FadeIn.Value) {
                    TanxContext.StartCoroutine(TanxContext.FadeTransitionIn());
                    TanxContext.tanxController.playerOverlayUI.FadeOutInGameGUI = true;
                }
                else {
                    TanxContext.StartCoroutine(TanxContext.FadeTransitionOut());
                }
            }
        }

        /// <summary>
        /// Sets renderer.enabled to Visible on the actor's child renderers.
        /// </summary>
        public class VisibilitySender : Sender {
            public NF<Actor> Actor;
            public NFBool Visible;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                foreach (var item in Actor.Value.GetComponentsInChildren<Renderer>()) {
                    item.enabled = Visible.Value;
                }
                // Non-AI actors also get their turret's renderers toggled, found through
                // CharacterMovement.turret.
                if (!Actor.Value.AI.Value) {
                    foreach (var item in Actor.Value.GetComponent<CharacterMovement>().turret.GetComponentsInChildren<Renderer>()) {
                        item.enabled = Visible.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses background music from the map.
        /// </summary>
        public class SetBGMusicSender : Sender {

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                // The final-wave track plays only when CurrentWaveIndex is the last index of
                // Waves.
                if(TanxContext.CurrentWaveIndex.Value == TanxContext.Waves.Length - 1) {
                    BackgroundMusicPlayer.Instance.SetBackgroundMusic(TanxContext.tanxController.map.FinalWaveMusic);
                } else {
                    BackgroundMusicPlayer.Instance.SetBackgroundMusic(TanxContext.tanxController.map.NormalMusic);
                }
            }
        }

        /// <summary>
        /// Wraps the sender's name and message in a rich-text colour tag and broadcasts the result.
        /// </summary>
        public class ChatMessageToServerSender : Sender {
            public NFString PlayerName;
            public NFInt ConnectionId;
            public NFString Message;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {

                string finalMessage = "";
                var playerColor = "<color=#61A3FFFF>";
                // Connection ids 1, 2 and 3 each get their own colour; 0 and any other id keep the
                // default.
                if (ConnectionId.Value == 1)
                {
                    playerColor = "<color=#00F949FF>";
                } else if (ConnectionId.Value == 2)
                {
                    playerColor = "<color=#FFB900FF>";
                } else if (ConnectionId.Value == 3)
                {
                    playerColor = "<color=#CD41FFFF>";
                }
                // The format is the colour tag, the player name in bold, a colon, then the
                // message.
                finalMessage = playerColor + "<b>" + PlayerName.Value + "</b>: " + Message.Value + "</color>";
                TanxContext.SendChatMessage(finalMessage);
            }
        }

        /// <summary>
        /// Records the message in the menu chat list and shows it in the in-game chat.
        /// </summary>
        public class ChatMessageSender : Sender {
            public NFString Message;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.playerOverlayUI.MenusChatMessages.Add(Message.Value);
                var instance = Instantiate(TanxContext.tanxController.playerOverlayUI.ChatItemPrefab, TanxContext.tanxController.playerOverlayUI.InGameChatTextHolder.transform);
                instance.GetComponent<Text>().text = Message.Value;
                // Each new chat item becomes the first child of its holder.
                instance.transform.SetAsFirstSibling();
                // GameState 0 plays the menu chat panel's AudioSource; GameState 1 plays the
                // in-game chat sound.
                if(TanxContext.GameState.Value == 0)
                {
                    TanxContext.tanxController.playerOverlayUI.MenusChatPanel.GetComponent<AudioSource>().Play();
                }
                if (TanxContext.GameState.Value == 1) {
                    AudioClipHolder.instance.Play2DSound(TanxContext.tanxController.playerOverlayUI.ChatSound);
                }
            }
        }

        #endregion

        #region EndPhase

        /// <summary>
        /// Instantiates the item at RandomItemIndex in ConsumableItems and places it at SpawnLoc.
        /// It links the item to this context, sets its drop direction, limits its lights and routes
        /// its audio.
        /// </summary>
        public class ConsumableItemCreator : Creator<ConsumableItem> {
            public NFInt RandomItemIndex;
            public NFVector3 SpawnLoc;
            public NFBool IsDrop;
            public NFVector3 Direction;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override ConsumableItem CreateBody() {
                var pickup = Instantiate(ConsumableItemHolder.Instance.ConsumableItems[RandomItemIndex.Value]);
                // Dropped items lose their Animation component.
                if (IsDrop.Value) {
                    Destroy(pickup.GetComponentInChildren<Animation>());
                }
                pickup.transform.position = SpawnLoc.Value;
                pickup.TanxContext = TanxContext;
                pickup.DropDirection = Direction.Value;
                // Pickup lights cover the GameId layer and this context's map-objects layer.
                foreach (var item in pickup.GetComponentsInChildren<Light>()) {
                    item.cullingMask = (1 << LayerMask.NameToLayer(TanxContext.GameId.ToString()) | 1 << LayerMask.NameToLayer("Map Objects " + TanxContext.GameId));
                }
                foreach (var item in pickup.GetComponentsInChildren<AudioSource>())
                {
                    item.outputAudioMixerGroup = AudioClipHolder.instance.SfxGroup;
                }
                Context.MatchNetworkBehaviours(pickup.gameObject);
                return pickup;
            }
        }

        /// <summary>
        /// Plays every animation listed on the chosen firing position.
        /// </summary>
        public class FiringAnimationSender : Sender {
            public NF<Actor> Actor;
            public NFInt FiringIndex;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                foreach (var item in Actor.Value.firingPositions[FiringIndex.Value].GetComponent<FiringPosition>().Animations) {
                    item.Play();
                }
            }
        }

        /// <summary>
        /// Sets the controller's GameJustCompleted flag.
        /// </summary>
        public class GameCompleteSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                TanxContext.tanxController.GameJustCompleted = true;
            }
        }

        /// <summary>
        /// Calls Resources.UnloadUnusedAssets on the receiver.
        /// </summary>
        public class UnloadUnusedAssetsSender : Sender {
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Adds credits to the stats singleton's picked-up total and flags stats for storing.
        /// </summary>
        public class PickupCreditIncrementSender : Sender {
            public NFInt credits;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                SteamStatsAndAchievements.Instance.m_creditsPickedUp += credits.Value;
                SteamStatsAndAchievements.Instance.m_bStoreStats = true;
            }
        }

        /// <summary>
        /// With sendToAll false, receivers that do not own the actor skip the unlock.
        /// </summary>
        public class AchUnlockSender : Sender {
            public NF<Actor> actor;
            public NFString ach;
            public NFBool sendToAll;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                // actor is read only when sendToAll is false.
                if (!sendToAll.Value) {
                    if (!actor.Value.Owned) {
                        return;
                    }
                }
                SteamStatsAndAchievements.Instance.UnlockAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T(ach.Value));
            }
        }

        /// <summary>
        /// Maps a stat name to one counter on the stats singleton and adds amount to it. Receivers
        /// that do not own the actor skip it unless sendToAll is set.
        /// </summary>
        public class SteamStatChangeSender : Sender {
            public NF<Actor> actor;
            public NFString stat;
            public NFInt amount;
            public NFBool sendToAll;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                if (!sendToAll.Value)
                {
                    if (!actor.Value.Owned) {
                        return;
                    }
                }

                // Names must match exactly, including case and spacing.
                if (stat.Value == "Bounce Gun") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithBounceGun += amount.Value;
                }
                else if (stat.Value == "Bounce Nova") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithBounceNova += amount.Value;
                }
                else if (stat.Value == "Cluster Nova") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithClusterNova += amount.Value;
                }
                else if (stat.Value == "E. Dart") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithEDart += amount.Value;
                }
                else if (stat.Value == "Fire Blaster") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithFireblaster += amount.Value;
                }
                else if (stat.Value == "Flamethrower") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithFlamethrower += amount.Value;
                }
                else if (stat.Value == "Juggernaut") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithJuggernaut += amount.Value;
                }
                else if (stat.Value == "Laser") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithLaser += amount.Value;
                }
                else if (stat.Value == "M. Dart") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithMDart += amount.Value;
                }
                else if (stat.Value == "MiniGun") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithMinigun += amount.Value;
                }
                else if (stat.Value == "Pulsar") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithPulsar += amount.Value;
                }
                else if (stat.Value == "Pyro Nova") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithPyroNova += amount.Value;
                }
                else if (stat.Value == "RailGun") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithRailgun += amount.Value;
                }
                else if (stat.Value == "Shadow Gun") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithShadowGun += amount.Value;
                }
                else if (stat.Value == "Sludge") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithSludge += amount.Value;
                }
                else if (stat.Value == "Sniper") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithSniper += amount.Value;
                }
                else if (stat.Value == "Spectre Blast") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithSpectreBlast += amount.Value;
                }
                else if (stat.Value == "Swarm Cannon" || stat.Value == "Swarm Nova") {
                    // "Swarm Cannon" and "Swarm Nova" share this counter.
                    SteamStatsAndAchievements.Instance.m_totalKillsWithSwarmCannon += amount.Value;
                }
                else if (stat.Value == "Trishot") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithTrishot += amount.Value;
                }
                else if (stat.Value == "Unstable Energy") {
                    SteamStatsAndAchievements.Instance.m_totalKillsWithUnstableEnergy += amount.Value;
                }
                else if (stat.Value == "Total Kills") {
                    SteamStatsAndAchievements.Instance.m_totalKills += amount.Value;
                }
                else if (stat.Value == "AOE Kills") {
                    SteamStatsAndAchievements.Instance.m_aoeKills += amount.Value;
                }
                else if (stat.Value == "Pickups") {
                    SteamStatsAndAchievements.Instance.m_pickupsAcquired += amount.Value;
                }
                else if (stat.Value == "Double Kill") {
                    SteamStatsAndAchievements.Instance.m_doubleKills += amount.Value;
                }
                else if (stat.Value == "Triple Kill") {
                    SteamStatsAndAchievements.Instance.m_tripleKills += amount.Value;
                } else if (stat.Value == "Damage Taken")
                {
                    SteamStatsAndAchievements.Instance.m_damageTaken += amount.Value;
                }
                else if (stat.Value == "Stun Kills") {
                    SteamStatsAndAchievements.Instance.m_stunKills += amount.Value;
                }
                else {
                    // Unknown names are only logged.
                    Debug.Log(stat.Value + " is not in stat list");
                }
                // The store flag is set even when the name was unknown.
                SteamStatsAndAchievements.Instance.m_bStoreStats = true;
            }
        }

        /// <summary>
        /// Counts one kill on the stats singleton only where the actor is owned.
        /// </summary>
        public class AegisKillIncrementSender : Sender {
            public NF<Actor> actor;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                if (actor.Value.Owned)
                {
                    SteamStatsAndAchievements.Instance.m_aegisKills++;
                    SteamStatsAndAchievements.Instance.m_bStoreStats = true;
                }
            }
        }

        /// <summary>
        /// Writes the transferred levels and mods back onto the item instances, then sends the
        /// notification to clients.
        /// </summary>
        public class ItemReceivedToServerSender : Sender {
            public NFInt FromIndex;
            public NFInt ToIndex;
            public NF<CoreInstance> CoreInstance;
            public NF<AvatarInstance> AvatarInstance;
            public NFList<NFInt, int> EnhancementLevels;
            public NFFloat DamageMod;
            public NFFloat HealthMod;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                // Both branches copy exactly three enhancement levels.
                if (CoreInstance.Value != null) {
                    for (int i = 0; i < 3; i++)
                    {
                        CoreInstance.Value.EnhancementLevels[i].Value = EnhancementLevels[i];
                        CoreInstance.Value.CoreDamageMod.Value = DamageMod.Value;
                    }
                }
                if(AvatarInstance.Value != null) {
                    for (int i = 0; i < 3; i++)
                    {
                        AvatarInstance.Value.EnhancementLevels[i].Value = EnhancementLevels[i];
                        AvatarInstance.Value.AvatarDamageMod.Value = DamageMod.Value;
                        AvatarInstance.Value.AvatarHealthMod.Value = HealthMod.Value;
                    }
                }
                // The notification goes out even if both instances are null.
                TanxContext.SendItemReceivedNotification(FromIndex.Value, ToIndex.Value, CoreInstance.Value, AvatarInstance.Value);
            }
        }

        /// <summary>
        /// Reacts only in the context whose own PlayerInfo is at PlayerInfos[ToIndex]. There it
        /// shows a notice for the received core or avatar and saves the player.
        /// </summary>
        public class ItemReceivedNotificationSender : Sender {
            public NFInt FromIndex;
            public NFInt ToIndex;
            public NF<CoreInstance> CoreInstance;
            public NF<AvatarInstance> AvatarInstance;
            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                var tanxController = TanxContext.tanxController;
                // ToIndex is a position in PlayerInfos, not a connection id.
                if (TanxContext.PlayerInfos[ToIndex.Value].Value == tanxController.MyPlayerInfo) {
                    if (CoreInstance.Value != null) {
                        tanxController.playerOverlayUI.sendPanel.DisplayItemReceivedNotification(FromIndex.Value, CoreInstance.Value);
                    }
                    if (AvatarInstance.Value != null) {
                        tanxController.playerOverlayUI.sendPanel.DisplayItemReceivedNotification(FromIndex.Value, AvatarInstance.Value);
                    }
                    TanxContext.tanxController.SavePlayer();
                }
            }

        }

        /// <summary>
        /// Calls ExecuteAction with the target on the projectile's Projectile component.
        /// </summary>
        public class ExecuteActionSender : Sender {
            public NF<ProjectileBehaviour> ProjectileBehaviour;
            public NF<Actor> TargetActor;

            public TanxContext TanxContext => (TanxContext)Context;

            protected override void SendBody() {
                ProjectileBehaviour.Value.GetComponent<Projectile>().ExecuteAction(TargetActor.Value);
            }
        }
        #endregion
    }
}
