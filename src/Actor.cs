/*
 * Tracks one networked combatant: who owns it, the actions built from its equipped cores, and
 * per-action ammo, reload and cooldown state. On the owning instance, Update first refills clips
 * (ProcessClipMechanics) and then counts timers down (ProcessCooldownTimers). CanAct decides
 * whether an action may fire, and Act spends a shot, resets that action's timers and passes the
 * call to TanxContext.ActionExecutor. The static ApplyAction resolves a hit on a target: it adds
 * attribute effects, spawns visuals, runs damage through a chain of multipliers, charges ultimates
 * and records kill stats. Actions is built lazily and cached, and its indices line up with
 * ActionSlots and the three timer arrays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;

/// <summary>
/// Several components are fetched with GetComponent and used without a null check (Attributes,
/// CharacterMovement, HealthbarGenerator and, when AI.Value is set, AI), so those components are
/// expected on the same object.
/// </summary>
public class Actor : NetworkBehaviour
{
     
    /// <summary>
    /// Connection id of the owning client. Owned and PlayerInfo both compare against it.
    /// </summary>
    public NFInt Owner;
    /// <summary>
    /// A context connection id of -1 makes every actor count as owned. Otherwise only the actor
    /// whose Owner matches the local connection id is owned.
    /// </summary>
    public bool Owned { get { if (Context.ConnectionId == -1)return true; else return Context.ConnectionId == Owner.Value; } }
    public GameObject FlashObject;
    public Transform[] firingPositions;
    public Transform centerFiringPosition;
    /// <summary>
    /// Index into firingPositions that GetNextFirePos reads. That method uses the index but does
    /// not advance it.
    /// </summary>
    public NFInt firePositionIndex;
    public string deathEffectName;
    int teamIndex;
    public NFBool IsTeleporting;
    /// <summary>
    /// Set to the current time, together with GettingHit, each time ApplyAction processes a Health
    /// effect on this actor. This happens even when the damage was reduced to zero.
    /// </summary>
    public NFFloat LastTimeGettingHit;
    public NFBool GettingHit;
    public NFBool isFlyer;
    public NFVector3 BlackHoleOrigin;

    /// <summary>
    /// Both arrays are indexed by action index and have a fixed length of 10. CreateChargePrefab
    /// writes chargeObjects[index].
    /// </summary>
    public GameObject[] flamerObjects = new GameObject[10];
    public GameObject[] chargeObjects = new GameObject[10];
    public List<GameObject> ownedProjectileObjects = new List<GameObject>();

    /// <summary>
    /// These three arrays start with length 10. Start replaces them with arrays sized to
    /// Actions.Count, but only on the owned instance.
    /// </summary>
    public float[] ReloadTimers = new float[10];
    public float[] CooldownTimers = new float[10];
    public float[] ShotsRemaining = new float[10];

    public List<EffectOverTimeController> eotsToRemoveOnDeath;

    /// <summary>
    /// immune is set to true in Start and cleared at the end of Activate. While it is set,
    /// ApplyAction blocks Rooted and Silenced and zeroes negative health changes.
    /// </summary>
    public bool Activated = false;
    public bool immune = false;

    public List<CollisionMaterials> MapObjects = new List<CollisionMaterials>();

    public NFBool AI;

    public NFBool IsSummon;
    public NFFloat SummonExpiration;

    public GameObject PlayerIndicator;

    public AvatarBase Avatar;

    public NFVector3 movingPlatformDirection;
    /// <summary>
    /// Turns off physics contact between the first collider found in this actor's children and the
    /// collider of every RagdollPlane in the scene.
    /// </summary>
    public void Awake()
    {
        
        RagdollPlane[] planes = FindObjectsOfType<RagdollPlane>();
        foreach (RagdollPlane plane in planes)
        {
            Physics.IgnoreCollision(GetComponentInChildren<Collider>(), plane.gameObject.GetComponent<Collider>(),true);
        }
    }

    /// <summary>
    /// Places the actor's collider on a layer whose name has the game id appended. The exception is
    /// a flyer AI on the server, which goes on the "Flyer Collider" layer. AI actors schedule their
    /// own activation two seconds later; Start does not activate non-AI actors.
    /// </summary>
    void Start()
    {
        immune = true;
        Activated = false;
        Collider collider = GetComponentInChildren<Collider>();

        if (IsServer)
        {
            // When AI.Value is true, an AI component is assumed to be present, because its Avatar
            // is read without a check.
            if (AI.Value && GetComponent<AI>().Avatar.NavMeshType == NavMeshAreaType.Flyer)
            {
                collider.gameObject.layer = LayerMask.NameToLayer("Flyer Collider");
            }
            else
            {
                collider.gameObject.layer = LayerMask.NameToLayer("Player Collider" + TanxContext.GameId.ToString());
            }
        }
        else
        {
            collider.gameObject.layer = LayerMask.NameToLayer("Player Collider" + TanxContext.GameId.ToString());
        }

        if (AI.Value == true)
        {
            
            StartCoroutine(WaitThenActivate());
        }

        EnableTreads();


        IsTeleporting.Value = false;

        // An owned actor without an AI component moves the shared audio listener to its own spawn
        // position.
        if(Owned && !GetComponent<AI>())
        AudioListenerHelper.AudioListener.transform.position = transform.position;

        // Reading Actions here builds and caches the action list. Each slot then starts with a
        // full clip. Null actions keep 0 shots.
        if (Owned)
        {
            ReloadTimers = new float[Actions.Count];
            CooldownTimers = new float[Actions.Count];
            ShotsRemaining = new float[Actions.Count];
            for (int i = 0; i < Actions.Count; i++)
            { 
                if (Actions[i] != null)
                {
                    ShotsRemaining[i] = Actions[i].ClipSize; 
                }
            }
        }
    }

    /// <summary>
    /// Runs once per frame on the owned instance. A slot that is Expending (continuous fire) drains
    /// ShotsRemaining at 15 per second instead of losing one per shot, so a clip of 30 empties in 2
    /// seconds. When the clip runs dry, the server is told to remove the flamer object and
    /// Expending is cleared. Reload and cooldown timers count down only while the slot is not
    /// expending. ActionSlots must have at least Actions.Count entries.
    /// </summary>
    void ProcessCooldownTimers()
    {
        float deltaTime = Time.deltaTime;
        for (int i = 0; i < Actions.Count; i++)
        {
            if(ActionSlots[i].Value.Expending.Value)
            {
                if (ShotsRemaining[i] > 0)
                {
                    ShotsRemaining[i] -= deltaTime*15;
                }
                else
                {
                    ShotsRemaining[i] = 0;
                    TanxContext.SendRemoveFromFlamerListToServer(this, i);
                    ActionSlots[i].Value.Expending.Value = false;
                }
            }
            else
            {
                if (ReloadTimers[i] > 0)
                {
                    // The modifier scales the speed of the countdown. A modifier of 2 makes a 2
                    // second reload finish in 1 second.
                    ReloadTimers[i] -= deltaTime * GetReloadModifier(i); 
                }
                if (CooldownTimers[i] > 0)
                { 
                    CooldownTimers[i] -= deltaTime * GetCooldownModifier(i);
                }
            }   
        }
    }

    IEnumerator WaitThenActivate()
    {
        yield return new WaitForSeconds(2);
        Activate();
    }

    /// <summary>
    /// Turns the actor on: enables the skinned mesh, healthbar generation and AI readiness. An AI
    /// with positive avatar speed is also set to moving. Non-AI actors have their turret
    /// unparented. immune is cleared last, so the actor cannot be rooted, silenced or damaged until
    /// every earlier step has run.
    /// </summary>
    public void Activate()
    {
        Activated = true; 
        GetComponent<CharacterMovement>().ActivateSMR();
        GetComponent<HealthbarGenerator>().generate = true;
        if(GetComponent<AI>())
        {
            GetComponent<AI>().ready = true;
            if(GetComponent<AI>().Avatar.Speed > 0f)
            {
                GetComponent<CharacterMovement>().AIMoving.Value = true;
            }
        }
        if(!AI.Value)
        GetComponent<CharacterMovement>().UnparentTurret();
        

        // PlayerIndicator is optional. When it is assigned, it must carry a MeshRenderer.
        if ((PlayerIndicator))
        {
            PlayerIndicator.GetComponent<MeshRenderer>().enabled = true;
        }
        immune = false;
    }

    /// <summary>
    /// Returns remaining shots as a fraction of total clip capacity over all actions. For example,
    /// clips of 4 and 2 with 2 and 1 shots left give 3 / 6 = 0.5. A null action adds its remaining
    /// shots but no capacity. When the total capacity is 0, the float division yields NaN or
    /// infinity.
    /// </summary>
    public float ChargesLeft {
        get { 
            float totalClipCount = 0;
            float totalRemainingShots = 0;
            for (int i = 0; i < Actions.Count; i++)
            {
                if (Actions[i] != null)
                {
                    totalClipCount += Actions[i].ClipSize;
                }
                totalRemainingShots += ShotsRemaining[i];
            }
            return totalRemainingShots / totalClipCount; 
        } 
    }
     
    /// <summary>
    /// The checks run in this order: paused single-player game, index out of range, Silenced
    /// attribute, empty clip, running cooldown. The reload timer is not checked, so an action can
    /// fire mid-reload as long as shots remain and the cooldown has reached 0.
    /// </summary>
    public bool CanAct(int actionIndex)
    { 
        if(TanxController.playerOverlayUI.Paused && TanxController.tanxContext.PlayingSingle)
        {
            return false;
        }
        if (actionIndex >= Actions.Count)
        { 
            return false;
        }
        if(GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Silenced) > 0)
        {
            return false;
        }

        ActionInfo actionInfo = Actions[actionIndex];
        ActionSlot actionSlot = ActionSlots[actionIndex].Value;

        // The test is an exact comparison with 0. Flamer draining and the ultimate logic both set
        // the value to exactly 0 when empty.
        if(ShotsRemaining[actionIndex] == 0)
        {
            return false;
        }

        if (CooldownTimers[actionIndex] > 0)
        { 
            return false;
        }

        return true;
    }


    /// <summary>
    /// Act does not call CanAct, so callers are expected to gate it. Every shot resets the reload
    /// timer to the full ReloadSpeed, which means ProcessClipMechanics refills the clip only once
    /// ReloadSpeed has passed since the last shot.
    /// </summary>
    public void Act(int actionIndex, NetworkBehaviour target, Vector3 direction, float damageOverride = 0)
    {
        if(AI.Value && GlobalSettings.Instance.DisableAIActions)
        {
            return;
        }

        ActionSlot slot = ActionSlots[actionIndex].Value;
        ActionInfo actionInfo = Actions[actionIndex];

        ReloadTimers[actionIndex] = actionInfo.ReloadSpeed;
        // Flamer-style actions are not charged per call. ProcessCooldownTimers drains them over
        // time while the slot is Expending.
        if (!actionInfo.FlamerMechanics)
        {
            ShotsRemaining[actionIndex]--;
        }
        CooldownTimers[actionIndex] = actionInfo.Cooldown;
        if(actionInfo.IsUltimate == true)
        {
            // Firing an ultimate empties UltimateValue by subtracting its current amount.
            GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.UltimateValue, -GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.UltimateValue), ConsumableEffectMethod.Base);
        }

        Actor targetActor = null;
        if(target != null)
        {
            targetActor = target.GetComponent<Actor>();
        }

        TanxContext.ActionExecutor(this, actionIndex, targetActor, direction, damageOverride);
    }

    /// <summary>
    /// Ultimate slots have 1 shot while UltimateValue is at least the action's GoalValue and 0
    /// otherwise. This is updated only when the overlay's ActionCooldownPanel exists. Other slots
    /// refill the whole clip in one step once they are not expending, are below capacity and their
    /// reload timer is at or below 0. For example, with ClipSize 3 and ReloadSpeed 2, firing once
    /// and waiting 2 seconds at modifier 1 restores all 3 shots.
    /// </summary>
    public void ProcessClipMechanics()
    {
        for(int i = 0; i < Actions.Count; i++)
        {
            if (Actions[i] != null)
            {
                if (Actions[i].IsUltimate)
                {
                    if (TanxController.playerOverlayUI.ActionCooldownPanel)
                    {
                        if (GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.UltimateValue) >= Actions[i].GoalValue)
                        {
                            if (ShotsRemaining[i] != 1)
                            {
                                ShotsRemaining[i] = 1;
                            }
                        }
                        else
                        {
                            if (ShotsRemaining[i] != 0)
                            { 
                                ShotsRemaining[i] = 0;
                            }
                        }
                    }
                }
                else
                { 
                        ActionSlot slot = ActionSlots[i].Value;
                        if (!slot.Expending.Value && ShotsRemaining[i] < Actions[i].ClipSize && ReloadTimers[i] <= 0 && ShotsRemaining[i] < Actions[i].ClipSize)
                        {
                            ShotsRemaining[i] = Actions[i].ClipSize;
                        }
                    
                }
            }
        }
    }

    /// <summary>
    /// ProcessClipMechanics runs before ProcessCooldownTimers, so a refill sees the reload timer as
    /// it stood before this frame's countdown.
    /// </summary>
    void Update()
    { 
        if (Owned)
        {
            ProcessClipMechanics();
            ProcessCooldownTimers(); 
        }
        // On the server, a Silenced value of exactly 1 stops continuous fire on slots 0 to 3 and
        // removes their flamer objects. These indices are used regardless of Actions.Count.
        if(Context.ConnectionType == ConnectionType.Server)
        {
            if(GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Silenced) == 1)
            {
                for(int i = 0; i < 4; i++)
                {
                    if(ActionSlots[i].Value.Expending.Value == true)
                    {
                        ActionSlots[i].Value.Expending.Value = false;
                        TanxController.tanxContext.RemoveFromObjectList(TanxController.tanxContext.FlamerObjects, this, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cache behind Actions. It is null until first read.
    /// </summary>
    private List<ActionInfo> _Actions;
    /// <summary>
    /// Builds the list once, with one entry per equipped core in the same order. An empty core adds
    /// null, which keeps indices aligned with ActionSlots. For projectile actions, the core's
    /// audio-visual set is picked by rarity index; when the core has no set for that rarity, an
    /// error is logged and no set is assigned. After RemoveActionInfos the cache is an empty list
    /// rather than null, so it is not rebuilt.
    /// </summary>
    public List<ActionInfo> Actions
    {
        get
        {
            if(_Actions == null)
            {
                List<ActionInfo> actions = new List<ActionInfo>();
                foreach (NF<CoreInstance> coreInstance in EquippedCoreInstances)
                {
                    if(coreInstance == null || coreInstance.Value == null)
                    {
                        actions.Add(null);
                    }
                    else
                    {
                        ActionInfo info = coreInstance.Value.GetEnhancedActionInfo();
                        if (info.ProjectileInfo)
                        {
                            if (coreInstance.Value.Core.AudioVisualSets.Length <= StaticFunctions.GetRarityIndex(coreInstance.Value.Core, coreInstance.Value.Rarity))
                            {
                                Debug.LogError(coreInstance.Value.Core + " with rarity " + coreInstance.Value.Rarity + " doesn't have audio visual");
                            }
                            else
                            {
                                info.ProjectileInfo.audioVisualSet = coreInstance.Value.Core.AudioVisualSets[StaticFunctions.GetRarityIndex(coreInstance.Value.Core, coreInstance.Value.Rarity)];
                            }
                        }
                        actions.Add(info);
                    }
                }
                _Actions = actions;
            }
            return _Actions;
        }
    }

    public NList<NF<CoreInstance>, CoreInstance> EquippedCoreInstances;
    public NList<NF<ActionSlot>, ActionSlot> ActionSlots;
    /// <summary>
    /// Looks up the player whose connection id equals Owner. LINQ First throws if no player
    /// matches.
    /// </summary>
    public PlayerInfo PlayerInfo {
        get
        {
            return TanxContext.PlayerInfos.First(x=>x.Value.ConnectionId.Value == Owner.Value).Value;
        }
    }
    public TanxContext TanxContext
    {
        get { return (TanxContext)Context; }
    }

    public TanxController TanxController
    {
        get { return TanxContext.tanxController; }
    }

    /// <summary>
    /// Adds up the Amount of every effect on the given attribute and returns 1 when the sum is 0,
    /// so the result can be used directly as a multiplier. For example, 0.5 and 0.25 give 0.75; no
    /// matching effects, or +0.5 and -0.5, give 1.
    /// </summary>
    public float SumAttribute0to1(CharacterAttribute characterAttribute, AttributeEffect[] AttributeEffects)
    {
        float sum = AttributeEffects.Where(ae=>ae.CharacterAttribute == characterAttribute).Sum(ae=>ae.Amount);
        if(sum == 0)
        {
            return 1;
        }
        return sum;
    }

    /// <summary>
    /// True while any current effect stops ultimate generation. ApplyAction checks this on the
    /// attacker before granting ultimate charge.
    /// </summary>
    public bool UltimateActive
    {
        get
        {
            return GetComponent<Attributes>().Effects.Where(eff=>eff.Value.effect.StopUltiGeneration).Any();             
        }
    }

    /// <summary>
    /// Destroys each cached ActionInfo and then empties the cached list.
    /// </summary>
    public void RemoveActionInfos()
    {
        for(int i = 0; i < Actions.Count; i++)
        {
            StaticFunctions.DestroyActionInfo(Actions[i]);
        }
        Actions.Clear();
    }

    /// <summary>
    /// On the server, the turret's RotationSync is also removed when the actor is destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        RemoveActionInfos();
        if(IsServer)
        {
            if (GetComponent<CharacterMovement>().turret)
            {
                GetComponent<CharacterMovement>().turret.GetComponent<RotationSync>().Remove();
            }
        } 
        base.OnDestroy();
    }

    /// <summary>
    /// Adds a tread trail under each TreadSpawn that does not already have a TrailRenderer, so
    /// repeated calls do not stack trails. The new trail takes the spawn point's layer.
    /// </summary>
    public void EnableTreads()
    {
        TreadSpawn[] treadSpawns = GetComponentsInChildren<TreadSpawn>();
        foreach(var tread in treadSpawns)
        {
            if (!tread.GetComponentInChildren<TrailRenderer>())
            {
                GameObject trail = GameObject.Instantiate(TanxContext.TreadPrefab, tread.transform);
                trail.transform.localPosition = Vector3.zero; 
                trail.layer = tread.gameObject.layer;
            }
        }
    }

    /// <summary>
    /// Detaches each trail and marks it to autodestruct. Existing trail segments stay in the world
    /// and fade independently of the actor.
    /// </summary>
    public void DisableTreads()
    {
        TreadSpawn[] treadSpawns = GetComponentsInChildren<TreadSpawn>();
        foreach (var tread in treadSpawns)
        {
            if (tread.GetComponentInChildren<TrailRenderer>())
            {
                TrailRenderer trail = tread.GetComponentInChildren<TrailRenderer>();
                trail.transform.parent = null;
                trail.autodestruct = true;
            }
        }
    }

    /// <summary>
    /// Returns only 1 or 0. CloserThan needs distance &lt; proxLimit and FartherThan needs distance
    /// &gt; proxLimit, so a distance exactly at the limit gives 0 for both. For example, with a
    /// limit of 5, distance 3 gives 1 for CloserThan and 0 for FartherThan.
    /// </summary>
    public static float GetProximityMultiplier(float distance, float proxLimit, ProximityEffectType type)
    {
        float proxMod = 0;
        if (type == ProximityEffectType.CloserThan)
        {
            if (distance < proxLimit)
            {
                proxMod = 1;
            }
        }

        if (type == ProximityEffectType.FartherThan)
        {
            if (distance > proxLimit)
            {
                proxMod = 1;
            }
        }

        return proxMod;
    }

    /// <summary>
    /// When the current firing position has children, the first position without children is used
    /// instead. If every position has children, the current one is kept. The firing animation is
    /// sent for firePositionIndex whenever that transform carries a FiringPosition component.
    /// </summary>
    public Vector3 GetNextFirePos()
    {
        Vector3 firingPos;
        if (firingPositions[firePositionIndex.Value].childCount > 0)
        {
            if (firingPositions.Where(fp => fp.childCount == 0).Any())
            {
                firingPos = firingPositions.Where(fp => fp.childCount == 0).FirstOrDefault().position;
            }
            else
            {
                firingPos = firingPositions[firePositionIndex.Value].position;
            }
        }
        else
        { 
            firingPos = firingPositions[firePositionIndex.Value].position;
        }

        if(firingPositions[firePositionIndex.Value].GetComponent<FiringPosition>())
        {
            TanxContext.SendFiringAnimations(this, firePositionIndex.Value);
        }

        return firingPos;
    }
    /// <summary>
    /// Applies one effect of an action to a target. The target's attribute effects are added first,
    /// then visuals and sound, then consumable changes, then kill bookkeeping. A target that has
    /// already died is skipped completely. The target is immune if its Actor flag is set or its
    /// Immune attribute is positive.
    /// </summary>
    public static void ApplyAction(ActionInfo actionInfo, Effect effect, Attributes targetAttributes, Attributes actorAttributes, float damageMod, bool canGenerate, float damageOverride = 0)
    { 
        if (targetAttributes.Died.Value)
        { return; }

        bool immune = targetAttributes.GetComponent<Actor>().immune || targetAttributes.GetAttributeValue(CharacterAttribute.Immune) > 0;
        
        ObjectEffects objectEffects = effect.effects;
        
        foreach (AttributeEffect attributeEffect in objectEffects.attributeEffects)
        {
            // Immunity blocks only Rooted and Silenced here. Other attribute effects still apply.
            if((attributeEffect.CharacterAttribute == CharacterAttribute.Rooted || attributeEffect.CharacterAttribute == CharacterAttribute.Silenced) && immune)
            {
                //Don't apply it
            }
            else
            {
                // The duration is written onto the shared AttributeEffect before the instance is
                // created from it.
                attributeEffect.duration = actionInfo.EffectDuration;
                AttributeEffectInstance instance = targetAttributes.TanxController.tanxContext.CreateAttributeEffectInstance(attributeEffect);
                if(targetAttributes.TanxController.BrawlMode)
                {
                    if (instance.effect.CharacterAttribute == CharacterAttribute.Rooted ||
                    instance.effect.CharacterAttribute == CharacterAttribute.Silenced)
                    {
                        // Impairments end at Time.time + Duration × BrawlImpairmentMod × the
                        // avatar's ImpairmentModifier. For example, Duration 2, a brawl mod of 0.5
                        // and a modifier of 1.5 give an expiry 1.5 seconds from now.
                        instance.timer = Time.time + (instance.effect.Duration * GlobalSettings.Instance.BrawlImpairmentMod) * targetAttributes.GetComponent<Actor>().Avatar.ImpairmentModifier;
                    }
                } 
                else
                {
                    if (instance.effect.CharacterAttribute == CharacterAttribute.Rooted ||
                        instance.effect.CharacterAttribute == CharacterAttribute.Silenced)
                        {
                        instance.timer = Time.time + (instance.effect.Duration) * targetAttributes.GetComponent<Actor>().Avatar.ImpairmentModifier;
                    }
                }
                targetAttributes.Effects.Add(instance); 
            }
        }
        
        Transform targetTrans = targetAttributes.transform;

        // Proximity effects get no visual here. In Mesh mode, one visual is created per mesh or
        // skinned renderer whose mesh volume is at least 10, with 50 × volume passed as the last
        // argument. For non-AI targets, the renderers of the detached turret are included.
        if(PrefabHolder.instance.CheckVisualIntegrity(effect.visualPrefabName))
        {
            if(!effect.isProximityEffect)
            {
                if (effect.visualEffectPos == SpawnLocation.Mesh)
                {
                    List<Renderer> meshrenders = new List<Renderer>();
                    meshrenders.AddRange(targetTrans.GetComponentsInChildren<Renderer>());
                    if (!targetAttributes.GetComponent<Actor>().AI.Value)
                    {
                        meshrenders.AddRange(targetAttributes.GetComponent<CharacterMovement>().turret.GetComponentsInChildren<Renderer>());
                    }
                    List<Renderer> clearMeshes = meshrenders.Where(rend => rend is MeshRenderer || rend is SkinnedMeshRenderer).ToList();

                    foreach(Renderer rend in clearMeshes)
                    {
                        Mesh mesh = null;
                        if(rend is MeshRenderer)
                        {
                            mesh = rend.GetComponent<MeshFilter>().mesh;
                        }
                        else if(rend is SkinnedMeshRenderer)
                        {
                            mesh = (rend as SkinnedMeshRenderer).sharedMesh;
                        }
                        if (StaticFunctions.GetVolumeOfMesh(mesh) >= 10)
                        {
                            targetAttributes.TanxController.tanxContext.CreateVisualEffect(targetTrans.position, effect.visualPrefabName, targetTrans.rotation.eulerAngles.y, new Vector3(1, 1, 1), actionInfo.EffectDuration, true, (int)effect.visualEffectPos, targetAttributes.GetComponent<Actor>(), rend.gameObject.name, (int)(50*StaticFunctions.GetVolumeOfMesh(mesh)));
                        }
                    }
                }
                else
                {
                    targetAttributes.TanxController.tanxContext.CreateVisualEffect(targetTrans.position, effect.visualPrefabName, targetTrans.rotation.eulerAngles.y, new Vector3(1, 1, 1), actionInfo.EffectDuration, true, (int)effect.visualEffectPos, targetAttributes.GetComponent<Actor>(), "", 0);
                }
            }
        }

        if(!string.IsNullOrEmpty(effect.soundEffectName))
        {
            targetAttributes.TanxContext.Send2DSound(effect.soundEffectName, 1);
        }

        // Health changes go through the modifier chain below. Any other consumable is applied with
        // its raw amount.
        foreach (ConsumableEffect consumableEffect in objectEffects.consumableEffects)
        {
            if (consumableEffect.consumableAttribute == CharacterAttribute.Health)
            {
                float effectAmount = consumableEffect.amount;

                // The DPS display totals the base amount, before any multiplier.
                if(DPSDisplay.Instance)
                {
                    if(DPSDisplay.Instance.CalculateDPS == false)
                    {
                        DPSDisplay.Instance.CalculateDPS = true;
                    }
                    DPSDisplay.Instance.TotalDamageDealt += effectAmount;
                }

                effectAmount *= damageMod;
                // A positive damageOverride replaces the amount with -damageOverride, which
                // discards damageMod. It is then scaled for endless mode, for AI attackers by
                // DamageBoost / 100, and by player count. For example, a per-planet modifier of 20
                // with 3 players gives 1 + 20 × 2 / 100 = 1.4.
                if (damageOverride > 0)
                {
                    effectAmount = -damageOverride;
                    if (targetAttributes.TanxContext.endlessMode.Value == true) {
                        effectAmount *= GlobalSettings.Instance.endlessDamageMultiplier;
                    }

                    var actorContext = actorAttributes.TanxContext;
                    if (actorAttributes.GetComponent<AI>())
                    {
                        effectAmount *= actorAttributes.GetAttributeValue(CharacterAttribute.DamageBoost) / 100f;
                    }
                    if (actorContext.PlayerInfos.Count.Value > 1)
                    {
                        effectAmount *= 1 + (GlobalSettings.Instance.PerPlayerDamageModifier[actorContext.PlanetIndex.Value] * (actorContext.PlayerInfos.Count.Value - 1)  / 100f);
                    }
                }
                if (actorAttributes != null)
                {
                    if (actorAttributes.GetComponent<AI>() && GlobalSettings.Instance.DisableAiDamage)
                    {
                        effectAmount = 0;
                    }
                    if (!actorAttributes.GetComponent<AI>() && GlobalSettings.Instance.DisablePlayerDamage)
                    {
                        effectAmount = 0;
                    }
                }
                
                // Immunity zeroes only negative amounts, so healing still reaches an immune
                // target.
                if (immune && effectAmount < 0)
                {
                    effectAmount = 0;
                }
                targetAttributes.GetComponent<Actor>().LastTimeGettingHit.Value = Time.time;
                targetAttributes.GetComponent<Actor>().GettingHit.Value = true;
                
                // AI attackers are scaled by the global AIDamageModifier. Players are scaled by
                // DamageBoost / 100, so 100 leaves damage unchanged and 150 gives 1.5×.
                if (actorAttributes != null)
                {
                    if(actorAttributes.GetComponent<AI>())
                    {
                        effectAmount *= GlobalSettings.Instance.AIDamageModifier;
                    }
                    else
                    {
                        effectAmount *= actorAttributes.GetAttributeValue(CharacterAttribute.DamageBoost) / 100f;
                    }
                    if (GlobalSettings.Instance.ReciduDamage && !actorAttributes.GetComponent<AI>())
                    {
                        effectAmount *= 10000f;
                    }
                    if (GlobalSettings.Instance.ReciduDamageAI && actorAttributes.GetComponent<AI>())
                    {
                        effectAmount *= 10000f;
                    }

                    if (actorAttributes.TanxController.BrawlMode)
                    {
                        // In brawl, team 0 uses the red handicap and every other team uses the
                        // blue one.
                        effectAmount =  actorAttributes.Team.Value == 0 ? effectAmount * actorAttributes.TanxContext.BrawlRedTeamHandicapMod.Value : effectAmount * actorAttributes.TanxContext.BrawlBlueTeamHandicapMod.Value;
                    }

                    if (!actorAttributes.GetComponent<AI>() && actorAttributes.GetComponent<Actor>())
                    {
                        // The attacker's DamageDealt stat receives the fully modified amount, with
                        // the same sign as the health change.
                        TanxController.ModifyPlayerStat(actorAttributes.GetComponent<Actor>().PlayerInfo, Stats.DamageDealt, effectAmount);
                    }
                }

                // Health is read before and after the adjustment to find out whether the target
                // actually lost health. In DPSCheckMode the adjustment is skipped.
                var consumableAmount = targetAttributes.GetConsumableAttributeValue(CharacterAttribute.Health);

                if(!GlobalSettings.Instance.DPSCheckMode)
                {
                    targetAttributes.AdjustConsumable(consumableEffect.consumableAttribute, effectAmount, consumableEffect.effectMethod);
                }
                var newConsumableAmount = targetAttributes.GetConsumableAttributeValue(CharacterAttribute.Health);

                if (GlobalSettings.Instance.LogEnemyDamage)
                {
                    Debug.Log(actorAttributes.gameObject.name + ": " + (-effectAmount).ToString("F1"));
                }
                // A non-AI target that loses health resets the controller's untouched flag and
                // streak.
                if (newConsumableAmount < consumableAmount && !targetAttributes.GetComponent<AI>())
                {
                    targetAttributes.TanxController.Untouched = false;
                    targetAttributes.TanxController.UntouchedStreak = 0;
                }
                if (!targetAttributes.GetComponent<AI>() && targetAttributes.GetComponent<Actor>())
                {
                    TanxController.ModifyPlayerStat(targetAttributes.GetComponent<Actor>().PlayerInfo, Stats.DamageRecieved, effectAmount);
                    // "Damage Taken" receives the negated amount, truncated to an int.
                    targetAttributes.TanxContext.SendSteamStatChange(targetAttributes.GetComponent<Actor>(), "Damage Taken", (int)(-effectAmount));
                }                
                // The healthbar shows current health divided by the Health attribute (maximum).
                targetAttributes.GetComponent<HealthbarGenerator>().HealthValue.Value = targetAttributes.GetConsumableAttributeValue(CharacterAttribute.Health) / targetAttributes.GetAttributeValue(CharacterAttribute.Health);
                // Ultimate charge is granted only when the base amount is negative (before
                // modifiers), generation is allowed and the attacker is not under an
                // ultimate-stopping effect.
                if (consumableEffect.amount < 0 && canGenerate && actorAttributes != null && !actorAttributes.GetComponent<Actor>().UltimateActive)
                {
                    // Base charge is (ReloadSpeed / 2) × (1 / ClipSize) × 10. For example,
                    // ReloadSpeed 2 with ClipSize 1 gives 10. ReloadSpeed 3 with ClipSize 6 gives
                    // 2.5, and the clip bonus below doubles that to 5.
                    float totalAmountGenerated = ((actionInfo.ReloadSpeed / 2f) * (1f / actionInfo.ClipSize)) * 10;
                    if (actionInfo.ClipSize > 3)//apply extra ult bonus to non weapons (sprinkler)
                    {
                        totalAmountGenerated *= (actionInfo.ClipSize / 3f); //add 1.33x for 4 charges, 2x for 6 charges, etc
                    }
                    if (effect.applyOnBlast || actionInfo.NumberOfBounces > 0)
                    {
                        totalAmountGenerated *= .5f;
                    }
                    if (targetAttributes.TanxController.TutorialInProgress)
                    {
                        totalAmountGenerated *= 2.5f;
                    }
                    if (actionInfo.FlamerMechanics)
                    {
                        totalAmountGenerated /= 2f;
                    }
                    if (GlobalSettings.Instance.UltiBoostMode)
                    {
                        totalAmountGenerated *= 20;
                    }
                    if (targetAttributes != null)
                    {
                        // The target gains the charge once per action flagged
                        // GenerateFromGettingHit. Two flagged actions grant it twice.
                        foreach (ActionInfo targetAction in targetAttributes.GetComponent<Actor>().Actions)
                        {
                            if (targetAction != null)
                            {
                                if (targetAction.GenerateFromGettingHit == true)
                                {
                                    targetAttributes.AdjustConsumable(CharacterAttribute.UltimateValue, totalAmountGenerated, ConsumableEffectMethod.Base);
                                }
                            }
                        }
                    }
                    if (actorAttributes != null)
                    {
                        // The attacker likewise gains the charge once per action flagged
                        // GenerateFromHitting.
                        foreach (ActionInfo actorAction in actorAttributes.GetComponent<Actor>().Actions)
                        {
                            if (actorAction != null)
                            {
                                if (actorAction.GenerateFromHitting == true)
                                {
                                    actorAttributes.AdjustConsumable(CharacterAttribute.UltimateValue, totalAmountGenerated, ConsumableEffectMethod.Base);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                targetAttributes.AdjustConsumable(consumableEffect.consumableAttribute, consumableEffect.amount, consumableEffect.effectMethod);
            }
        }
        //kill count
        if (targetAttributes.GetConsumableAttributeValue(CharacterAttribute.Health) <= 0)
        {
            if (!targetAttributes.TanxController.TutorialInProgress && actorAttributes != null && !actorAttributes.GetComponent<AI>())
            {

                BonusManager.instance.lastKillPos = targetAttributes.transform.position;
                if (!targetAttributes.GetComponent<Actor>().IsSummon.Value)
                {
                    BonusManager.instance.KillStreak++;
                }
                TanxController.ModifyPlayerStat(actorAttributes.GetComponent<Actor>().PlayerInfo, Stats.Kills, 1);

                if (actionInfo.Effects.Where(eff => eff.applyOnBlast).Any())
                {
                    actorAttributes.TanxContext.SendSteamStatChange(actorAttributes.GetComponent<Actor>(), "AOE Kills", 1);
                }

                // A stun kill requires both Rooted and Silenced to equal exactly 1.
                if (targetAttributes.GetAttributeValue(CharacterAttribute.Rooted) == 1 && targetAttributes.GetAttributeValue(CharacterAttribute.Silenced) == 1)
                {
                    actorAttributes.TanxContext.SendSteamStatChange(actorAttributes.GetComponent<Actor>(), "Stun Kills", 1);
                }
                actorAttributes.TanxContext.SendSteamStatChange(actorAttributes.GetComponent<Actor>(), "Total Kills", 1);
                actorAttributes.TanxContext.SendSteamStatChange(actorAttributes.GetComponent<Actor>(), actionInfo.ActionName, 1);
            }

        }
    }

    /// <summary>
    /// Ignored while a teleport is in progress.
    /// </summary>
    public void Teleport(Vector3 destination)
    {
        if (!IsTeleporting.Value)
        {
            StartCoroutine(ExecuteTeleport(destination));
        }
    }

    /// <summary>
    /// IsTeleporting stays true from the first effect until the end of the frame, after the
    /// position has been set. A second effect is then spawned at the new position.
    /// </summary>
    IEnumerator ExecuteTeleport(Vector3 destination)
    {
        IsTeleporting.Value = true;
        TanxContext.CreateVisualEffect(transform.position, "Teleport Effect", 0);
        TanxContext.SetPositionFromServer(destination, this);
        yield return new WaitForEndOfFrame();
        TanxContext.CreateVisualEffect(transform.position, "Teleport Effect", 0);
        IsTeleporting.Value = false;

    }
    
    /// <summary>
    /// Spawns the action's charge visual at the centre firing position, parents it to the turret
    /// with zero local rotation and stores it per action index. Removing DestroyAfterDuration keeps
    /// it alive until something else destroys it. index must be below 10.
    /// </summary>
    public void CreateChargePrefab(int index)
    {
        GameObject go = TanxContext.CreateVisualEffect(centerFiringPosition.position, Actions[index].ProjectileInfo.audioVisualSet.chargePrefabName, 0);
        go.transform.SetParent(GetComponent<CharacterMovement>().turret);
        go.transform.localRotation = Quaternion.Euler(Vector3.zero);
        chargeObjects[index] = go;

        Destroy(go.GetComponent<DestroyAfterDuration>());
    }

    /// <summary>
    /// Starts from 1 / avatar ReloadModifier, or 1 / the AI's per-action value when one exists for
    /// this index. It is then multiplied by 1 + CooldownModifier attribute, and by 3 in the debug
    /// cooldown mode. For example, ReloadModifier 2 and an attribute of 0.5 give 0.5 × 1.5 = 0.75,
    /// so a 2 second reload takes about 2.67 seconds.
    /// </summary>
    public float GetReloadModifier(int actionIndex)
    {
        float targetReloadModifier = 1 / Avatar.ReloadModifier;
        
        if (Avatar is AvatarAI)
        {
            AvatarAI avatarAI = Avatar as AvatarAI;
            if (avatarAI.ActionReloadModifiers.Length > actionIndex)
            {
                targetReloadModifier = 1 / avatarAI.ActionReloadModifiers[actionIndex];
            }
        }

        targetReloadModifier *= 1 + GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.CooldownModifier); 
        if(GlobalSettings.Instance.RedicuCoolDowns == true)
        {
            targetReloadModifier *= 3f;
        }
        return targetReloadModifier;
    }

    /// <summary>
    /// Same structure as GetReloadModifier, but using the avatar's and the AI's cooldown values.
    /// Both methods add the CooldownModifier attribute.
    /// </summary>
    public float GetCooldownModifier(int actionIndex)
    {
        float targetCooldownModifier = 1 / Avatar.CooldownModifier;

        if (Avatar is AvatarAI)
        {
            AvatarAI avatarAI = Avatar as AvatarAI;
            if (avatarAI.ActionCooldownModifiers.Length > actionIndex)
            {
                targetCooldownModifier = 1 / avatarAI.ActionCooldownModifiers[actionIndex];
            }
        }

        targetCooldownModifier *= 1 + GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.CooldownModifier); 
        if(GlobalSettings.Instance.RedicuCoolDowns == true)
        { 
            targetCooldownModifier *= 3f;
        }
        return targetCooldownModifier;
    }
    /// <summary>
    /// Returns the base ActionInfo of the first core whose base action name matches, or null when
    /// none does.
    /// </summary>
    public ActionInfo GetRawAction(ActionInfo action)
    {
        foreach (Core core in CoreHolder.instance.cores)
        { 
            if (core.BaseActionInfo.ActionName == action.ActionName)
            {
                return core.BaseActionInfo;
            }
        }

        return null;
    }
}
