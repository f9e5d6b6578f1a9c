/*
 * Holds a character's attribute effects and its consumable pools such as health, and turns them
 * into per-frame state. GetAttributeValue folds every active effect on one attribute into a single
 * number, which Update uses for scale, stealth and health over time. AdjustConsumable applies
 * changes to consumables and calls ProcessDeath once health reaches zero. On the server, Update
 * also expires timed effects, and ProcessDeath ragdolls the body and recomputes wave progress.
 * Start hooks OnPlayerDeath to changes of Died.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PELDADOR.Networking2;

public class Attributes : NetworkBehaviour {

    /// <summary>
    /// The controller's MyPlayerInfo; Stealthed compares its team with Team to choose how visible
    /// this object stays.
    /// </summary>
    public PlayerInfo MyPlayerInfo
    {
        get { return TanxController.MyPlayerInfo; }
    }
    /// <summary>
    /// A plain cast, so it throws InvalidCastException if Context is some other type.
    /// </summary>
    public TanxContext TanxContext
    {
        get { return (TanxContext)Context; }
    }
    public TanxController TanxController
    {
        get { return TanxContext.tanxController; }
    }

    /// <summary>
    /// Team number; Stealthed compares it with the viewer's team, and team 0 never gets an item
    /// drop in ProcessDeath.
    /// </summary>
    public NFInt Team;
    bool applyingDamage;

    /// <summary>
    /// Attributes that also keep a current pool value in ConsumableValues;
    /// InitializeConsumableValues makes one pool per element, and here that is only Health.
    /// </summary>
    public static readonly CharacterAttribute[] consumableAttributes = new CharacterAttribute[] { 
        CharacterAttribute.Health,
    };

    /// <summary>
    /// Active effect instances; GetAttributeValue reads them every time it is called, and
    /// ProcessEffectTimers and RemoveEffectsWithAttribute remove from them.
    /// </summary>
    public NList<NF<AttributeEffectInstance>, AttributeEffectInstance> Effects;

    /// <summary>
    /// Original colour of each renderer material that has a _Color property, recorded in
    /// Initialize.
    /// </summary>
    public Dictionary<Material, Color> colorDict = new Dictionary<Material, Color>();
    public List<GameObject> RagdollObjects;

    bool _Stealthed;
    /// <summary>
    /// Setting true leaves child renderers at 30% alpha when the viewer's team matches Team, or
    /// makes them fully transparent otherwise, and setting false restores alpha 1. Reading
    /// rend.material gives each renderer its own material instance, which OnDestroy later destroys.
    /// </summary>
    public bool Stealthed
    {
        get { return _Stealthed; }
        set
        {
            if (value == true)
            {
                if (MyPlayerInfo.Team.Value == Team.Value)
                {
                    foreach (Renderer rend in GetComponentsInChildren<Renderer>())
                    {
                        rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0.3f);
                    }
                }
                else
                {
                    foreach (Renderer rend in GetComponentsInChildren<Renderer>())
                    {
                        rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 0);
                    }
                }
            }
            else
            {
                foreach (Renderer rend in GetComponentsInChildren<Renderer>())
                {
                    rend.material.color = new Color(rend.material.color.r, rend.material.color.g, rend.material.color.b, 1);
                }
            }
            _Stealthed = value;
        }
    }

    /// <summary>
    /// Destroys the per-renderer material instances made by reading rend.material, then lets the
    /// base class clean up.
    /// </summary>
    protected override void OnDestroy()
    {
        foreach(Renderer rend in GetComponentsInChildren<Renderer>())
        {
            Destroy(rend.material);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Reports false until ConsumableValues exists; after that it reports dead once Health is at or
    /// below zero.
    /// </summary>
    public bool IsDead
    {
        get 
        {
            if (ConsumableValues == null)
            {
                return false;
            }
            return GetConsumableAttributeValue(CharacterAttribute.Health) <= 0; }
    }

    /// <summary>
    /// Set to true by ProcessDeath; OnPlayerDeath reacts to its changes.
    /// </summary>
    public NFBool Died;

    /// <summary>
    /// Change handler for Died, hooked in Start. On a change to true it stops child particle
    /// systems, hides the player indicator mesh and calls ReparentTurret; a change to false does
    /// nothing.
    /// </summary>
    public void OnPlayerDeath(bool oldValue, bool newValue)
    {
        Actor actor = GetComponent<Actor>();
        if (newValue)
        {
            foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
            {
                particle.Stop();
            }
            if (actor.PlayerIndicator != null)
                actor.PlayerIndicator.GetComponent<MeshRenderer>().enabled = false;
            GetComponent<CharacterMovement>().ReparentTurret();
        }
    }
    public NFBool IsDisabled;


    /// <summary>
    /// Direction and strength of the latest hit, which ActivateRagdoll turns into the launch force.
    /// </summary>
    public Vector3 LastHitDir;
    public float LastHitIntensity;

    /// <summary>
    /// For AI objects, Update removes the object once this is set and BulletList is empty.
    /// </summary>
    public bool TryToDestroy;

    public List<GameObject> BulletList;
    public NList<NF<Consumable>, Consumable> ConsumableValues;
    [HideInInspector] public Vector3 InitialScale;

    /// <summary>
    /// The server resets Died. Every peer caches material colours. The server also seeds
    /// consumables when the list exists.
    /// </summary>
    public override void Initialize()
    {
        BulletList = new List<GameObject>();
        if (TanxContext.IsServer)
        {
            Died.Value = false;
        }


        foreach(Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            if(renderer.material.HasProperty("_Color"))
                colorDict[renderer.material] = renderer.material.color;
        }
        if (IsServer && ConsumableValues != null)
        {
            InitializeConsumableValues();
        }
    }


    /// <summary>
    /// Matches are gathered first and removed afterwards, so Effects is never changed while it is
    /// being enumerated.
    /// </summary>
    public void RemoveEffectsWithAttribute(CharacterAttribute attribute)
    {
        List<AttributeEffectInstance> effectsToRemove = new List<AttributeEffectInstance>();
        foreach (NF<AttributeEffectInstance> effectInstance in Effects)
        {
            if (effectInstance.Value.effect.CharacterAttribute == attribute)
            {
                effectsToRemove.Add(effectInstance.Value);
            }
        }
        foreach (AttributeEffectInstance effectInstance in effectsToRemove)
        {
            Effects.Remove(effectInstance);
        }
    }

    /// <summary>
    /// Records the starting scale that Update multiplies by the Scale attributes. AI objects get an
    /// ObjectFader that starts at zero alpha and fades in.
    /// </summary>
    void Start()
    {
        Died.OnChange += OnPlayerDeath;
        InitialScale = gameObject.transform.localScale;
        if (GetComponent<AI>() != null)
        {
            gameObject.AddComponent<ObjectFader>().SetAlphaToZero();
            gameObject.GetComponent<ObjectFader>().FadeInMaterials = true;
        }
        foreach (ScaleParticleLifetime particleEffect in GetComponentsInChildren<ScaleParticleLifetime>())
        {
            // Particle lifetimes follow the X scale, which is 1 when no ScaleX effect is active.
            particleEffect.LifetimeScale = GetScale(CharacterAttribute.ScaleX);
        }

        RagdollObjects = GatherRagdollObjects();
    }

    /// <summary>
    /// Among non-stacking effects, only the largest positive and the most negative amount count,
    /// tracked separately for Base and Percentage; every stacking effect adds on top. The Base
    /// total is scaled by (1 + percent/100). The largest Set amount above -1 then replaces the
    /// result, and Health is clamped at 0. With no matching effects the result is 0. Example:
    /// non-stacking Base 100 and 80, stacking Base 20, non-stacking Percentage 50 and -10 gives
    /// (100+20)*(1+40/100) = 168.
    /// </summary>
    public float GetAttributeValue(CharacterAttribute characterAttribute)
    {
        float toReturn = 0;
        float addedValue = 0;
        float multiplier = 0;
        float setValue = -1;
        float highestBasePos = 0;
        float lowestBaseNeg = 0;
        float highestPercentPos = 0;
        float lowestPercentNeg = 0;

        List<AttributeEffectInstance> effects = new List<AttributeEffectInstance>();
        // Entries whose field or value is null are skipped.
        foreach (var effect in Effects)
        {
           if(effect != null && effect.Value != null)
            {
                if(effect.Value.effect.CharacterAttribute == characterAttribute)
                {
                    effects.Add(effect.Value);
                }
            }
        }
        foreach (AttributeEffectInstance effect in effects)
        {
            if (effect != null)
            {
                if (!effect.effect.CanStack)
                {
                    if(effect.effect.EffectMethod == EffectMethod.Base)
                    {
                        if(effect.effect.Amount > 0)
                        {
                            if(effect.effect.Amount > highestBasePos)
                            {
                                highestBasePos = effect.effect.Amount;
                            }
                        }
                        else
                        {
                            if(effect.effect.Amount < lowestBaseNeg)
                            {
                                lowestBaseNeg = effect.effect.Amount;
                            }
                        }
                    }
                    if(effect.effect.EffectMethod == EffectMethod.Percentage)
                    {
                        if (effect.effect.Amount > 0)
                        {
                            if (effect.effect.Amount > highestPercentPos)
                            {
                                highestPercentPos = effect.effect.Amount;
                            }
                        }
                        else
                        {
                            if (effect.effect.Amount < lowestPercentNeg)
                            {
                                lowestPercentNeg = effect.effect.Amount;
                            }
                        }
                    }
                }
                // Set is checked for stacking and non-stacking effects alike, and the highest Set
                // amount wins.
                if (effect.effect.EffectMethod == EffectMethod.Set)
                {
                    if(effect.effect.Amount > setValue)
                    {
                        setValue = effect.effect.Amount;
                    }
                }
            }
        }
        // The non-stacking part is the strongest buff plus the strongest debuff: +30 and -10 give
        // +20 even if +15 and -5 are also present.
        addedValue = highestBasePos + lowestBaseNeg;
        multiplier = highestPercentPos + lowestPercentNeg;
        foreach (AttributeEffectInstance effect in effects)
        {
            if (effect.effect.CanStack)
            {
                if(effect.effect.EffectMethod == EffectMethod.Base)
                {
                    addedValue += effect.effect.Amount;
                }
                if(effect.effect.EffectMethod == EffectMethod.Percentage)
                {
                    multiplier += effect.effect.Amount;
                }
            }
        }
        toReturn = addedValue;
        // multiplier is in percent, so 25 turns 80 into 100.
        toReturn = toReturn * (1 + (multiplier / 100));
        if (setValue > -1)
        {
            toReturn = setValue;
        }
        if(characterAttribute == CharacterAttribute.Health)
        {
            if(toReturn < 0)
            {
                toReturn = 0;
            }
        }
        return toReturn;
    }

    void Update()
    {
        // Removal waits until BulletList is empty, then drops the actor from the context lists and
        // removes it. Clearing TryToDestroy first makes this happen once.
        if (GetComponent<AI>())
        {
            if (TryToDestroy && BulletList.Count == 0)
            {
                TryToDestroy = false;
                TanxContext.AllPlayerObjects.Remove(GetComponent<Actor>());
                TanxContext.SpawnedObjects.Remove(gameObject);
                GetComponent<Actor>().Remove();
            }
        }

        float scaleX = GetScale(CharacterAttribute.ScaleX);
        float scaleY = GetScale(CharacterAttribute.ScaleY);
        float scaleZ = GetScale(CharacterAttribute.ScaleZ);
        // Scale attributes act as factors on the initial scale, and a zero value means no change
        // (see GetScale).
        gameObject.transform.localScale = new Vector3(scaleX * InitialScale.x, scaleY * InitialScale.y, scaleZ * InitialScale.z);

        // The setter only runs when stealth actually changes, so renderer materials are not
        // rewritten every frame.
        if(GetAttributeValue(CharacterAttribute.Stealthed) > 0)
        {
            if(!Stealthed)
            {
                Stealthed = true;
            }
        }
        else
        {
            if (Stealthed)
            {
                Stealthed = false;
            }
        }

        if (GetComponent<Actor>() != null && !Died.Value)
        {
            if(!(GetAttributeValue(CharacterAttribute.GoThroughWalls) > 0))
            {
                bool destination = GetComponent<CharacterMovement>().OverrideDestination;
            }
        }

        // applyingDamage keeps at most one health-over-time coroutine running.
        if(GetAttributeValue(CharacterAttribute.HealthPerSecond) != 0 && !applyingDamage)
        {
            StartCoroutine(ApplyDamageOverTime(1f));
        }

        // Only the server expires timed effects.
        if(IsServer)
        {
            ProcessEffectTimers();
        }
    }

    /// <summary>
    /// Waits first, so the first health change lands one interval after the start. Each tick
    /// re-reads HealthPerSecond, so a new rate takes effect on the next tick. A negative rate is
    /// damage, which AdjustConsumable reduces by armour. The loop ends once the rate reads 0.
    /// </summary>
    IEnumerator ApplyDamageOverTime(float interval)
    {
        applyingDamage = true;
        while (GetAttributeValue(CharacterAttribute.HealthPerSecond) != 0)
        {
            yield return new WaitForSeconds(interval);
            AdjustConsumable(CharacterAttribute.Health, GetAttributeValue(CharacterAttribute.HealthPerSecond), ConsumableEffectMethod.Base);
        }
        applyingDamage = false;
    }

    /// <summary>
    /// A scratch list reused every frame so the expiry pass does not allocate a new list.
    /// </summary>
    List<AttributeEffectInstance> effectsToRemove = new List<AttributeEffectInstance>();
    /// <summary>
    /// Effects with Duration 0 never expire here. Others are removed once Time.time reaches their
    /// timer, so the timer holds an absolute expiry time rather than the time left.
    /// </summary>
    private void ProcessEffectTimers()
    {
        effectsToRemove.Clear();
        foreach (NF<AttributeEffectInstance> effect in Effects)
        {
            if(effect.Value.effect.Duration != 0)
            {
                if (Time.time >= effect.Value.timer)
                {
                    effectsToRemove.Add(effect.Value);
                }
            }
        }
        
        foreach (AttributeEffectInstance effectInstance in effectsToRemove)
        {
            Effects.Remove(effectInstance);
        }
    }
    /// <summary>
    /// Turns a zero result, which is what GetAttributeValue gives with no scale effects, into 1 so
    /// the object keeps its initial size.
    /// </summary>
    private float GetScale(CharacterAttribute scaleAttribute)
    {
        float scaleTypeValue = GetAttributeValue(scaleAttribute);
        if (scaleTypeValue == 0)
        {
            return 1;
        }
        return scaleTypeValue;
    }

    /// <summary>
    /// Returns the pool's current value, or -1 when no pool matches. On a server a missing pool is
    /// then created, but this call still returns -1. With duplicate entries, the last one wins.
    /// </summary>
    public float GetConsumableAttributeValue(CharacterAttribute consumableAttribute)
    {
        float returnValue = -1;
        foreach(var consumable in ConsumableValues)
        {
            if(consumable.Value.attribute == consumableAttribute)
            {
                returnValue = consumable.Value.value.Value;
            }
        }
        if(returnValue == -1 && Context.ConnectionType == ConnectionType.Server)
        {
            AddConsumableValue(consumableAttribute);
        }
        return returnValue;
    }

    /// <summary>
    /// Makes sure each consumable attribute has a pool, then fills it to the attribute's full
    /// computed value, such as Health to its maximum.
    /// </summary>
    public void InitializeConsumableValues()
    {
        bool consumableFound = false;
        foreach (var consumableAttribute in consumableAttributes)
        {
            foreach(var consumable in ConsumableValues)
            {
                if(consumableAttribute == consumable.Value.attribute)
                {
                    consumableFound = true;
                }
            }
            if (!consumableFound)
            {
                AddConsumableValue(consumableAttribute);
            }
            foreach (var consumable in ConsumableValues)
            {
                if (consumableAttribute == consumable.Value.attribute)
                {
                    consumable.Value.value.Value = GetAttributeValue(consumableAttribute);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first pool for the attribute, or null when none matches.
    /// </summary>
    public Consumable GetConsumable(CharacterAttribute attribute)
    {
        foreach(var consumable in ConsumableValues)
        {
            if(consumable.Value.attribute == attribute)
            {
                return consumable.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Appends without checking for an existing entry, so callers check first.
    /// </summary>
    public void AddConsumableValue(CharacterAttribute consumableAttribute)
    {
        ConsumableValues.Add(TanxContext.CreateConsumable(consumableAttribute));
    }
    /// <summary>
    /// Creates the pool if missing. Base adds amount; PercentageOfCurrent and PercentageOfMax take
    /// amount percent of the current pool or of the attribute's full value; Set assigns amount
    /// directly.
    /// </summary>
    public void AdjustConsumable(CharacterAttribute consumableAttribute, float amount, ConsumableEffectMethod method)
    {
        float amountToAdjust = 0;

        bool found = false;
        for(int i = 0; i < ConsumableValues.Count.Value; i++)
        {
            if(ConsumableValues[i].Value.attribute == consumableAttribute)
            {
                found = true;
            }
        }
        if (!found)
        {
            AddConsumableValue(consumableAttribute);
        }
        Consumable consumable = GetConsumable(consumableAttribute);
        float startingAmount = consumable.value.Value;

        if(method == ConsumableEffectMethod.Base)
        {
            amountToAdjust = amount;
        }
        else if(method == ConsumableEffectMethod.PercentageOfCurrent)
        {
            // For example, 50 with current health 60 gives 30.
            amountToAdjust = GetConsumableAttributeValue(consumableAttribute) * (amount / 100);
        }
        else if(method == ConsumableEffectMethod.PercentageOfMax)
        {
            // For example, -10 with a maximum health of 200 gives -20.
            amountToAdjust = GetAttributeValue(consumableAttribute) * (amount / 100);
        }
        else if(method == ConsumableEffectMethod.Set)
        {
            // Set bypasses armour and the upper clamp, but still triggers death when health ends
            // at or below zero.
            consumable.value.Value = amount;
            if (consumableAttribute == CharacterAttribute.Health && IsDead && !Died.Value)
            {
                ProcessDeath();
            }
        }
        if (method != ConsumableEffectMethod.Set)
        {
            if (consumableAttribute == CharacterAttribute.Health)
            {
                // Armour is a percent cut on losses only: 25 armour turns -40 into -30.
                if (amountToAdjust < 0)
                {
                    amountToAdjust = amountToAdjust * (1 - (GetAttributeValue(CharacterAttribute.Armor) / 100));
                }
                float maxHealth = GetAttributeValue(consumableAttribute);
                // Healing stops at the maximum: 90 + 20 with a maximum of 100 stores 100.
                if (startingAmount + amountToAdjust > maxHealth)
                {
                    consumable.value.Value = maxHealth;
                }
                else
                {
                    consumable.value.Value += amountToAdjust;
                }
                // Checking Died makes ProcessDeath run once per death.
                if (IsDead && !Died.Value)
                {
                    ProcessDeath();
                }
            }
            else
            {
                // Other consumables get no armour reduction and no upper limit.
                consumable.value.Value += amountToAdjust;
            }
        }
    }

    /// <summary>
    /// Marks Died, plays the death effect and disables the player. Server-only steps then stop
    /// expending action slots, ragdoll the body and update wave progress. An item may also drop
    /// when TanxContext reports a server.
    /// </summary>
    public void ProcessDeath()
    {
        Actor actor = GetComponent<Actor>();
        for (int i = 0; i < actor.Actions.Count; i++)
        {
            TanxContext.SendRemoveFromFlamerListToServer(actor, i);
        }
        Died.Value = true;
        TanxController.tanxContext.CreateVisualEffect(transform.position, "Death Effect", 0);
        DisablePlayer();
        // Drops an item only for a non-summon AI outside brawl mode on a nonzero team, and only
        // after NextDropSpawn has passed.
        if (TanxController.NextDropSpawn < Time.time && TanxContext.IsServer && GetComponent<Actor>().AI.Value && !GetComponent<Actor>().IsSummon.Value
                && !TanxController.BrawlMode && Team.Value != 0)
        {
            TanxContext.SpawnRandomConsumableItem(true, GetComponent<Actor>());
        }

        if (Context.ConnectionType == ConnectionType.Server)
        {
            // Checks the first four action slots; any slot still expending is switched off and
            // taken out of FlamerObjects.
            for (int i = 0; i < 4; i++)
            {
                if (GetComponent<Actor>().ActionSlots[i].Value.Expending.Value)
                {
                    GetComponent<Actor>().ActionSlots[i].Value.Expending.Value = false;
                    TanxController.tanxContext.RemoveFromObjectList(TanxController.tanxContext.FlamerObjects, actor, i);
                }
            }
            ActivateRagdoll();
            List<AI> allEnemies = new List<AI>();
            List<AI> livingEnemies = new List<AI>();
            // Enemies are the AI objects among all player objects. This one already has Died set,
            // so it no longer counts as living.
            for (int i = 0; i < TanxController.tanxContext.AllPlayerObjects.Count.Value; i++)
            {
                Actor player = TanxController.tanxContext.AllPlayerObjects[i].Value;
                if (player.GetComponent<AI>())
                {
                    allEnemies.Add(player.GetComponent<AI>());
                }
            }
            for (int i = 0; i < allEnemies.Count; i++)
            {
                AI enemy = allEnemies[i];
                if (!enemy.GetComponent<Attributes>().Died.Value)
                {
                    livingEnemies.Add(enemy);
                }
            }
            float waveEnemyCount;
            if (TanxContext.endlessMode.Value)
            {
                waveEnemyCount = TanxContext.TotalEndlessEnemies.Value;
            }
            else
            {
                waveEnemyCount = TanxContext.CurrentWave.Enemies.Length;
            }
            // Progress is a fraction: 10 wave enemies with 4 still alive gives 0.6. Endless mode
            // uses TotalEndlessEnemies as the total.
            TanxContext.WaveCompletedValue.Value = (waveEnemyCount - livingEnemies.Count) / waveEnemyCount;
        }
    }

    /// <summary>
    /// The launch force is the flattened hit direction times 4 plus an upward 5, all scaled by
    /// LastHitIntensity; for example, direction (1,0,0) with intensity 2 gives (8,10,0). The torque
    /// is a random integer from -500 to 499 on each axis. Any override effect first has its
    /// DestroyAfterDuration timer set to 0.
    /// </summary>
    public void ActivateRagdoll()
    {
        Vector3 lastHitDirNormal = LastHitDir.normalized;

        if (GetComponent<CharacterMovement>().OverrideEffect)
        {
            GetComponent<CharacterMovement>().OverrideEffect.GetComponent<DestroyAfterDuration>().SetTimer(0, false);
        }

        TanxController.tanxContext.RagdollExecutor(this, new Vector3(lastHitDirNormal.x * 4, 5, lastHitDirNormal.z * 4) * LastHitIntensity,
            new Vector3(Random.Range(-500, 500), Random.Range(-500, 500), Random.Range(-500, 500)));
    }

    /// <summary>
    /// Lists every child object that carries a skinned or regular mesh, each only once even if it
    /// has both.
    /// </summary>
    public List<GameObject> GatherRagdollObjects()
    {
        List<GameObject> objects = new List<GameObject>();

        foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            if (!objects.Contains(renderer.gameObject))
            {
                objects.Add(renderer.gameObject);
            }
        }

        foreach (MeshFilter mesh in GetComponentsInChildren<MeshFilter>())
        {
            if (!objects.Contains(mesh.gameObject))
            {
                objects.Add(mesh.gameObject);
            }
        }
        return objects;
    }

    /// <summary>
    /// Waits one second, then checks each frame until the Rigidbody's velocity is exactly zero,
    /// then starts the ObjectFader fade-out.
    /// </summary>
    private IEnumerator StopThenSetAsObstacle()
    {
        yield return new WaitForSeconds(1);
        Rigidbody rb = GetComponent<Rigidbody>();
        while (rb.velocity != Vector3.zero)
        {
            yield return new WaitForEndOfFrame();
        }
        GetComponent<ObjectFader>().FadeOutMaterials = true;
    }

    /// <summary>
    /// Turns off movement, AI and navigation. For an owned actor without AI, the shared audio
    /// listener is moved to the origin.
    /// </summary>
    public void DisablePlayer()
    {
        GetComponent<CharacterMovement>().DeactivateSMR();
        if (GetComponent<AI>() != null)
        {
            GetComponent<AI>().enabled = false;
        }
        if (GetComponent<UnityEngine.AI.NavMeshAgent>() != null)
        {
            GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        }
        if (GetComponent<CharacterMovement>() != null)
        {
            GetComponent<CharacterMovement>().MovementEnabled.Value = false;
        }
        if (GetComponent<Actor>().Owned && GetComponent<AI>() == null)
        {
            AudioListenerHelper.AudioListener.transform.position = Vector3.zero;
        }
    }
}
