/*
 * Holds project-wide tuning values and debug switches as one scene component, reached through a
 * static Instance that is found lazily. Other scripts read its fields; for example,
 * HealthbarGenerator reads the team health bar colors. Start forces UseNewAI on, resets
 * PurchaseTracker and passes DPSCheckMode to the DPS display. It also lets DPSCheckMode and the
 * unlock switches turn on other flags, so those derived flags are final only after Start has run.
 * When EnableFastForward is set, Update lets the T key switch Time.timeScale between 1 and
 * TimeScale.
 */
using UnityEngine;
using UnityEngine.AI;

public class GlobalSettings : MonoBehaviour {

    /// <summary>
    /// Cached reference, null until Instance is first read.
    /// </summary>
    private static GlobalSettings _Instance;

    public static GlobalSettings Instance {
        get {
            // The lookup runs on first access and again whenever the cached reference is null, for
            // example after the component was destroyed. If no such component exists in the scene,
            // callers get null.
            if (_Instance == null) {
                _Instance = FindObjectOfType<GlobalSettings>();
            }
            return _Instance;
        }
    }

    [Header("General Settings")]
    public bool DisableSteam;
    public const int SteamAppId = 778840;
    public int PlayerLimit;
    public bool ShowNetworkingExample;
    public float ReflectionDamageMod = 0.5f;
    public float ReflectionDamageModEndless = 1f;
    public bool DisableAI;
    public bool DisableAIActions;
    public float NearDeathPercentage = 0.2f;
    /// <summary>
    /// Scale applied by the T key in Update while EnableFastForward is on; a value of 1 makes the
    /// key do nothing visible.
    /// </summary>
    public float TimeScale = 1f;
    public bool DisablePlayerDamage;
    public bool DisableAiDamage;
    public bool DisableAchievements;
    public bool AllowCheats;
    public bool DisableBonusDisplay;
    /// <summary>
    /// Hidden from the Inspector but still public, so its value comes from code or the serialized
    /// default.
    /// </summary>
    [HideInInspector]
    public bool DisableTutorial;
    [HideInInspector]
    public bool SkipCombatTutorial = false;
    public bool GiveAllAvatarsAndCores; // Give Each Player All Avatars And Cores
    public bool GiveRandomMods; // Gives Each Player Random Avatar and Core Mods
    public bool DisableSaving;
    public bool UnlimitedCredits;
    public bool EnableClientAI;
    public bool ReciduDamage;
    public bool ReciduDamageAI;
    public bool RedicuCoolDowns;
    public bool UnlockAllMaps;
    public bool UnrestrictedEndlessMode;
    public bool EndlessTestMode;
    public bool UnrestrictedStore;
    public bool NetworkWindowMode;
    [HideInInspector]
    public bool DisableLightingEffects;
    public bool EnableNetworkLogging;
    public bool OutputNetworkLog;
    public bool OutputNetworkByteInfo;
    public float MessagesReceivedPerFixedUpdate;
    public bool UseNetworkSimulation;
    public int outMinDelay, outAvgDelay, inMinDelay, inAvgDelay;
    public float packetLossPercentage;
    public bool EnableLogs;
    public bool OutputLogs;
    public bool StoreLogs;
    public bool SendAllLogs;
    public bool LogEnemyDamage;
    public bool DPSCheckMode;
    public bool UltiBoostMode;
    [HideInInspector]
    public bool TrailerMode;
    public float AIHealthPerPlayer;
    public float AIDamagePerPlayer;
    public float BrawlImpairmentMod;
    public bool TrackPurchases;
    public Color TeamOneHealthBarColor;
    public Color TeamTwoHealthBarColor;
    public NavMeshSurface DefaultNavMesh;
    /// <summary>
    /// Start sets this to true whatever value is stored.
    /// </summary>
    [HideInInspector]
    public bool UseNewAI;
    public AIBehaviour DefaultAIBehaviour;
    public bool EnableFastForward;
    public float PurchaseTracker;
    /// <summary>
    /// The Range attribute only limits the Inspector slider to 0 to 4; code can still assign values
    /// outside it.
    /// </summary>
    [Range(0, 4)]
    public int WaveIndex;

    [Header("AI Settings")]
    public float AIDamageModifier = 1f;
    public float AIHealthModifier = 1f;

    [Header("World Settings")]
    public float[] WorldCreditModifiers;
    public float[] WorldHealthModifiers;
    public float[] WorldDamageModifiers;
    public float[] PerPlayerHealthModifier;
    public float[] PerPlayerDamageModifier;
    public float StoreItemSellBack;

    [Header("Store Settings")]
    public float[] AvatarPrices;
    public float[] CorePrices;
    [Header("Sell Settings")]
    public float SellBaseModifier = 0.2f;
    public float SellInvestmentModifier = 0.8f;
    [Header("Core Settings")]
    public float[] CoreDamageModifiers;
    public float[] CoreCostModifiers;
    public float[] CorePerLevelMods;
    [Header("Avatar Settings")]
    public float[] AvatarCostModifiers;
    public float[] AvatarHealthModifiers;
    public float[] AvatarDamageModifiers;
    public float[] AvatarPerLevelMods;


    /// <summary>
    /// Serializable so that arrays of it show and save in the Inspector; each entry names a
    /// difficulty and gives its enemy health and damage mods.
    /// </summary>
    [System.Serializable]
    public class DifficultySet
    {
        public string difficultyName;
        public float enemyHealthMod;
        public float enemyDamageMod;
    }
    [Header("Difficulty Settings")]
    public DifficultySet[] difficultySets;


    [Header("Starting Items")]
    public Avatar[] startingAvatars;
    public Core[] startingCores;


    [Header("Endless Mode Settings")]
    public float endlessHealthMultiplier;
    public float endlessDamageMultiplier;
    public float perWaveHealthMultiplier;
    public float perWaveDamageMultiplier;

    public float avatarPerLevelDmgBonus;
    public float avatarPerLevelHealthBonus;
    public float corePerLevelDmgBonus;

    public float coreCostModStart;
    public float avatarCostModStart;

    public float coreEnhCostModifier;
    public float avatarEnhCostModifier;

    public float baseRewardCredits;
    public float perLevelRewardCredits;

    public int testStartingLevel;


    [Header("Pickup Item Settings")]
    public float MinConsumableWaitTime;
    public float MaxConsumableWaitTime;
    public float MinDropWaitTime;
    public float MaxDropWaitTime;
    public float ConsumableDuration;
    public float BlinkTime;
    public string PickupEffectName;
    public float[] PickupRarityChances;


    /// <summary>
    /// Quick chat phrase lists, one array per category, edited in the Inspector.
    /// </summary>
    [Header("Quick Chat")]
    public string[] Informational;

    public string[] Compliments;

    public string[] Reactions;

    public string[] Apologies;

    // Use this for initialization
    public void Start () {
        //set global variables
        UseNewAI = true;
        // Copies DPSCheckMode into the DPS display's Active flag when the component starts.
        DPSDisplay.Instance.Active = DPSCheckMode;
        PurchaseTracker = 0;

        // DPS check mode grants every item, turns AI off so the player cannot die mid-measurement,
        // and gives unlimited credits.
        if (DPSCheckMode) {
            GiveAllAvatarsAndCores = true; //Used for obtaining every.possible item
            DisableAI = true; //  We don't want the player death messing up ourting of the dps
            UnlimitedCredits = true;
        }

        // This must come after the DPS block: DPSCheckMode true sets GiveAllAvatarsAndCores true,
        // which then sets DisableSaving true here.
        if (UnlockAllMaps || GiveAllAvatarsAndCores) // don't save progress while unlocking everything
        {
            DisableSaving = true;
        }
    }

    private void Update()
    {
        if (EnableFastForward)
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                // At scale 1 this switches to TimeScale, and at any other scale back to 1; with
                // TimeScale 3, presses go 1, 3, 1.
                Time.timeScale = Time.timeScale == 1? TimeScale: 1;
            }
        }
    }

    /// <summary>
    /// Logs a non-empty prefab name that PrefabHolder's lookup gives a false or null result for,
    /// naming the core's first rarity name and the part. The lookup runs before the empty-name
    /// check.
    /// </summary>
    private void SearchForPrefab(Core core, string prefabName, string part)
    {
        if (!PrefabHolder.instance.GetPrefab(prefabName) && !string.IsNullOrEmpty(prefabName))
        {
            Debug.Log("can't find " + prefabName + " on " + core.RarityNames[0] + " " +part);
        }
    }

    /// <summary>
    /// Same check against AvatarPrefabHolder; the message repeats the prefab name in place of an
    /// avatar name.
    /// </summary>
    private void SearchForPrefab(Avatar avatar, string prefabName)
    {
        if (!AvatarPrefabHolder.instance.GetAvatarPrefab(prefabName) && !string.IsNullOrEmpty(prefabName))
        {
            Debug.Log("can't find " + prefabName + " on " + prefabName);
        }
    }

}
