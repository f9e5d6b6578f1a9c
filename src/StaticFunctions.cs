/*
 * Runs the server side of actions, either applying an action's effects to everything in a blast
 * sphere or on a direct hit, and carries out a whole cast. The file also has helpers for credit
 * rewards, upgrade cost multipliers, random AI choice, world scaling and filling empty core slots.
 * ExecuteCast is the entry point: it spends ultimate charge, spawns an optional start visual (with
 * an over-time controller for lingering actions) and applies self-cast effects. It then calls
 * either ApplyBlastRadius or the context's projectile creation, and finally places summons using
 * GetSummonSpawnLocations. ApplyBlastRadius and ExecutePerformAction both route each matching
 * effect to Actor.ApplyAction by team relation. Shared values come only from the GlobalSettings,
 * AvatarAIHolder and PrefabHolder singletons.
 */
using PELDADOR.Networking2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class StaticFunctions
{
    /// <summary>
    /// Applies only the action's effects flagged applyOnBlast to every character inside BlastRadius
    /// around Pos. It returns at once on clients, and also when no effect is flagged.
    /// damageOverride, damageMod and canGenerate are passed unchanged to every Actor.ApplyAction
    /// call.
    /// </summary>
    public static void ApplyBlastRadius(ActionInfo ActionInfo, Attributes ActorAttributes, Vector3 Pos, float damageOverride, float damageMod, bool canGenerate)
    {
        if (!ActorAttributes.IsServer)
        {
            return;
        }
        if (ActionInfo.Effects.Where(e => e.applyOnBlast).Any())
        {
            Effect[] effects = ActionInfo.Effects.Where(e => e.applyOnBlast).ToArray();
            // Collects candidates in two passes: first gather visible GameObjects, then resolve
            // each one to a character. One character with several colliders is still affected
            // once, because of the blastedAttributes check further down.
            Collider[] colliders = Physics.OverlapSphere(Pos, ActionInfo.BlastRadius);

            List<GameObject> detectedObjects = new List<GameObject>();
            foreach (var item in colliders)
            {
                // The ray runs from the blast center to the collider's transform position (its
                // pivot, not its nearest point) and stops exactly at that distance. Only obstacles
                // between the two points can count as walls.
                RaycastHit[] hits = Physics.RaycastAll(new Ray(Pos, item.transform.position - Pos), Vector3.Distance(Pos, item.transform.position));

                bool lineOfSight = true;
                foreach (var hit in hits)
                {
                    if (hit.collider.gameObject != item.gameObject)
                    {
                        // A hit blocks sight only if it is some other object, is not a
                        // particle-ground or ragdoll-plane helper, and has a CollisionMaterials
                        // parent with a map or boundary material. Other colliders in the way, such
                        // as other characters, never block the blast.
                        if (!hit.collider.gameObject.GetComponent<ParticleGroundCollider>() && !hit.collider.gameObject.GetComponent<RagdollPlane>() && hit.collider.gameObject.GetComponentInParent<CollisionMaterials>())
                        { 
                            foreach (var mat in hit.collider.gameObject.GetComponentInParent<CollisionMaterials>().Materials)
                            {
                                if (mat.name == "mapCollisionMaterial" || mat.name == "boundaryCollisionMaterial")
                                {
                                    lineOfSight = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!detectedObjects.Contains(item.gameObject))
                {
                    // BlastIgnoreWalls lets a blocked object through, so walls then have no effect
                    // on who is hit.
                    if (lineOfSight || ActionInfo.BlastIgnoreWalls)
                    {
                        detectedObjects.Add(item.gameObject);
                    }
                }
            }

            List<Attributes> blastedAttributes = new List<Attributes>();
            foreach (GameObject colObj in detectedObjects)
            {
                Attributes attributes = colObj.GetComponentInParent<Attributes>();
                Actor actor = colObj.GetComponentInParent<Actor>();
                CollisionMaterials mats = colObj.GetComponentInParent<CollisionMaterials>();

                // Objects without both Attributes and Actor in their parents are skipped, such as
                // scenery. Immune characters and characters already processed through another
                // collider are skipped too.
                if (attributes == null || actor == null || attributes.GetAttributeValue(CharacterAttribute.Immune) > 0 || blastedAttributes.Contains(attributes))
                    continue;
                blastedAttributes.Add(attributes);

                // The stored hit direction points from the blast center outward to the target.
                attributes.LastHitDir = (attributes.transform.position - Pos);
                attributes.LastHitIntensity = ActionInfo.HitIntensity;

                foreach (var effect in effects)
                {
                    // An effect reaches a target only if the target's collision materials share at
                    // least one entry with the effect's effectedMaterials. Each target-type check
                    // below is independent, so one effect can apply more than once to the same
                    // target.
                    if (mats.Materials.Intersect(effect.effectedMaterials).Any())
                    {
                        // Allies of the caster are matched by equal team value, and the caster
                        // itself counts as its own team.
                        if (effect.targets.Contains(EffectedTarget.TeamOnGettingHit) && attributes.Team.Value == ActorAttributes.Team.Value)
                        {
                            Actor.ApplyAction(ActionInfo, effect, attributes, ActorAttributes, damageMod, canGenerate, damageOverride);
                            if (effect.teleportToCaster)
                            {
                                CharacterMovement colObjCharMove = colObj.GetComponentInParent<CharacterMovement>();
                                // The beckon visual is stored as the mover's OverrideEffect before
                                // the pull starts. The destination comes from GetBeckonLocation
                                // using the caster's and the target's positions.
                                colObjCharMove.OverrideEffect = actor.TanxContext.CreateVisualEffect(colObjCharMove.transform.position, "Beckon Effect", 0, Vector3.one, 5f, true, 0, colObj.GetComponent<Actor>(), "");
                                PELDADOR.Networking2.TanxContext.ExecuteBeckon(colObjCharMove, PELDADOR.Networking2.TanxContext.GetBeckonLocation(ActorAttributes.transform.position, colObj.gameObject.transform.position));
                            }
                        }
                        if (effect.targets.Contains(EffectedTarget.OtherTeamOnGettingHit) && attributes.Team.Value != ActorAttributes.Team.Value)
                        {
                            Actor.ApplyAction(ActionInfo, effect, attributes, ActorAttributes, damageMod, canGenerate, damageOverride);
                            // Only the first attribute effect is checked. When it is
                            // BlackHoleIntensity, the blast center becomes the enemy actor's pull
                            // origin, with the height kept.
                            if(effect.effects.attributeEffects.Length > 0 && effect.effects.attributeEffects[0].CharacterAttribute == CharacterAttribute.BlackHoleIntensity)
                            {
                                actor.BlackHoleOrigin.Value = Pos;
                                
                            }
                            if (effect.teleportToCaster)
                            {
                                CharacterMovement colObjCharMove = colObj.GetComponentInParent<CharacterMovement>();
                                colObjCharMove.OverrideEffect = actor.TanxContext.CreateVisualEffect(colObjCharMove.transform.position, "Beckon Effect", 0, Vector3.one, 5f, true, 0, colObj.GetComponent<Actor>(), "");
                                PELDADOR.Networking2.TanxContext.ExecuteBeckon(colObjCharMove, PELDADOR.Networking2.TanxContext.GetBeckonLocation(ActorAttributes.transform.position, colObj.gameObject.transform.position));
                            }
                        }
                        if (effect.targets.Contains(EffectedTarget.SelfOnGettingHit) && attributes == ActorAttributes)
                        {
                            Actor.ApplyAction(ActionInfo, effect, ActorAttributes, ActorAttributes, damageMod, canGenerate, damageOverride);
                        }
                        // SelfOnApplying fires on the caster once for each blasted target that
                        // passes the material test. Three targets hit therefore apply it to the
                        // caster three times.
                        if (effect.targets.Contains(EffectedTarget.SelfOnApplying))
                        {
                            Actor.ApplyAction(ActionInfo, effect, ActorAttributes, ActorAttributes, damageMod, canGenerate, damageOverride);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a random avatar AI from the holder. With includeFlyers true it keeps only avatars
    /// whose first rarity name contains "Maker" or "Builder". With includeFlyers false it keeps
    /// non-flyer avatars whose first rarity name contains neither.
    /// </summary>
    public static AvatarAI GetRandomAI(bool includeFlyers)
    {
        List<AvatarAI> avatars = new List<AvatarAI>();
        List<AvatarAI> avatarsToRemove = new List<AvatarAI>();

        if (includeFlyers)
        {
            avatars = AvatarAIHolder.instance.Avatars.Where(av => av.RarityNames[0].Contains("Maker") || av.RarityNames[0].Contains("Builder")).ToList();
        } else
        {
            avatars = AvatarAIHolder.instance.Avatars.Where(av => av.NavMeshType != NavMeshAreaType.Flyer && !av.RarityNames[0].Contains("Maker") && !av.RarityNames[0].Contains("Builder")).ToList();
        }

        // Guards and avatars with no planet index (-1) are then dropped. They are gathered first
        // and removed afterwards so the loop does not change the list it is indexing.
        for (int i = 0; i < avatars.Count; i++)
        {
            AvatarAI item = avatars[i];
            if (item.RarityNames[0].Contains("Guard") || AvatarAIHolder.instance.GetAvatarAIPlanetIndex(item.RarityNames[0]) == -1)
                avatarsToRemove.Add(item);
        }
        foreach (var item in avatarsToRemove)
        {
            avatars.Remove(item);
        }

        // The integer Random.Range excludes its upper bound, so every remaining avatar is equally
        // likely. At least one avatar must survive the filters, or indexing an empty list throws.
        return avatars[Random.Range(0, avatars.Count)];
    }
    /// <summary>
    /// Scales a Text's font size and formats it with no decimals. For example, size 30 with
    /// multiplier 0.7 gives "21".
    /// </summary>
    public static string GetFontSizeFraction(Text text, float multiplier)
    {
        return (text.fontSize * multiplier).ToString("F0");
    }
    /// <summary>
    /// Linear search for the rarity's position in the item's rarity list. A missing rarity also
    /// returns 0, which looks the same as the first entry.
    /// </summary>
    public static int GetRarityIndex(Item item, ItemRarity rarity)
    {
        for (int i = 0; i < item.Rarities.Count; i++)
        {
            if (item.Rarities[i] == rarity)
            {
                return i;
            }
        }
        return 0;
    }
    /// <summary>
    /// The int cast truncates before the integer division. For example, 17.8 with interval 5 gives
    /// 17 / 5 = 3, times 5 = 15. Negative amounts move toward zero, so -7.5 gives -5, and an
    /// interval of 0 throws DivideByZeroException.
    /// </summary>
    public static float RoundDownToNearest(float amount, int roundInterval)
    {
        return (((int)amount / roundInterval) * roundInterval);
    }
    /// <summary>
    /// Destroys a runtime action asset together with its projectile info and one level of
    /// ActionOnEnd with its projectile info. Object.Destroy is deferred to the end of the frame, so
    /// reading ActionOnEnd after queueing destruction of siblings still works.
    /// </summary>
    public static void DestroyActionInfo(ActionInfo actionInfo)
    {
        if (actionInfo == null)
            return;
        
        if (actionInfo.ProjectileInfo)
            Object.Destroy(actionInfo.ProjectileInfo);
        if (actionInfo.ActionOnEnd)
        {
            if (actionInfo.ActionOnEnd.ProjectileInfo)
                Object.Destroy(actionInfo.ActionOnEnd.ProjectileInfo);
            Object.Destroy(actionInfo.ActionOnEnd);
        }
        Object.Destroy(actionInfo);
    }
    /// <summary>
    /// Both indexes are zero-based and turned into one-based numbers. The base grows by 8 per
    /// planet and 1 per wave set, and is raised to a power that rises by 1/45 per planet. The
    /// result is scaled by the planet's percentage modifier and floored to whole hundreds. Example:
    /// planet 0, wave set 0 gives (8 + 1 - 8) * 500 = 500, and 500^1.0222 is about 574. With a
    /// modifier of 100 that becomes 573 * 100 = 57300.
    /// </summary>
    public static int GetCreditLootValue(float planetIndex, float waveSetIndex)
    {
        float planetNumber = planetIndex + 1;
        float waveSetNumber = waveSetIndex + 1f;
        float exponent = 1f + planetNumber / 45f;
        // planetIndex is cast to int to index WorldCreditModifiers, so it must be a whole number
        // within that array.
        return (int)(Mathf.Floor(Mathf.Pow((planetNumber * 8f + (waveSetNumber - 8f)) * 500f, exponent) * GlobalSettings.Instance.WorldCreditModifiers[(int)planetIndex] / 100f) * 100);
    }
    /// <summary>
    /// Endless mode reward: a flat base plus a per-level amount, with the per-level part truncated
    /// to an int.
    /// </summary>
    public static int GetCreditLootValue(int endlessLevel)
    {
        return (int)GlobalSettings.Instance.baseRewardCredits + (int)(GlobalSettings.Instance.perLevelRewardCredits * endlessLevel);
    }
    /// <summary>
    /// Returns the volume of the mesh's local axis-aligned bounding box, not of the actual surface.
    /// A sphere of diameter 1 reports 1, not about 0.52.
    /// </summary>
    public static float GetVolumeOfMesh(Mesh mesh)
    {
        return mesh.bounds.size.x * mesh.bounds.size.y * mesh.bounds.size.z;
    }
    /// <summary>
    /// Resetting the local scale first makes lossyScale equal the parents' combined world scale.
    /// Dividing the desired world scale by it then gives the needed local scale, so a parent scale
    /// of 2 and a target of 4 gives a local scale of 2. Unity's lossyScale is only approximate
    /// under rotated, non-uniform parents.
    /// </summary>
    public static void SetGlobalScale(Transform trans, Vector3 globalScale)
    {
        trans.localScale = Vector3.one;
        trans.localScale = new Vector3(globalScale.x / trans.lossyScale.x, globalScale.y / trans.lossyScale.y, globalScale.z / trans.lossyScale.z);
    }

    public static void CheckForCoreSwap(PlayerInfo info, int fromIndex, int toIndex)
    {
        
    }

    /// <summary>
    /// Fills each of the four core slots whose equipped index is -1 or lower. It uses a core whose
    /// CoreType matches the selected avatar's action slot type and which is not already equipped in
    /// any slot.
    /// </summary>
    public static void CheckForNullSlots(PlayerInfo info)
    {
        Avatar avatar = info.AvailableAvatars[info.SelectedAvatarIndex.Value].Value.Avatar;
        for (int i = 0; i < 4; i++)
        {
            if (info.EquippedCoreIndexes[i].Value <= -1)
            {
                int index = -1;
                foreach (var item in info.AvailableCores)
                {
                    // index tracks the position of the current core in AvailableCores, because the
                    // list is walked with foreach.
                    index += 1;
                    if (item.Value.Core.CoreType == avatar.ActionSlots[i])
                    {
                        // The equipped set is rebuilt for every matching core, so it includes a
                        // core just assigned to this slot. A later matching, unequipped core
                        // therefore replaces it, and the slot ends up with the last such core in
                        // the list.
                        List<int> indices = new List<int>();
                        foreach (var coreSlot in info.EquippedCoreIndexes)
                        {
                            indices.Add(coreSlot.Value);
                        }

                        if (!indices.Contains(index))
                        {
                            info.EquippedCoreIndexes[i].Value = index;
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Tests eight evenly spaced points on a horizontal circle of the given radius around origin
    /// and returns the clear ones in angle order. Callers take positions from the front of this
    /// list.
    /// </summary>
    public static List<Vector3> GetSummonSpawnLocations(float radius, Vector3 origin, bool isFlyer)
    {
        List<Vector3> spawnPositions = new List<Vector3>();
        int segments = 8;
        for (int i = 0; i < segments; i++)
        {
            // Each step turns forward by 45 degrees around the up axis. Step 0 is +Z, step 2 (90
            // degrees) is +X, and so on.
            Vector3 direction = Quaternion.AngleAxis(i * (360f / segments), Vector3.up) * Vector3.forward;
            Vector3 targetPos = origin + direction * radius;


            // A point is clear when a radius-1 sphere there touches nothing except ignorable
            // colliders. These are particle-ground and ragdoll-plane helpers, characters,
            // projectiles and actable terrain.
            List<Collider> collidersList = Physics.OverlapSphere(targetPos, 1).ToList();
            List<Collider> ignoreColliders = new List<Collider>();
            List<Collider> particleColliders = collidersList.Where(col => col.gameObject.GetComponent<ParticleGroundCollider>()).ToList();
            List<Collider> ragdollPlaneColliders = collidersList.Where(col => col.gameObject.GetComponent<RagdollPlane>()).ToList();
            List<Collider> characterColliders = collidersList.Where(col => col.gameObject.GetComponentInParent<Actor>()).ToList();
            List<Collider> projColliders = collidersList.Where(col => col.gameObject.GetComponent<Projectile>()).ToList();
            List<Collider> actableTerrainColliders = collidersList.Where(col => col.gameObject.GetComponent<ActableTerrainCollider>()).ToList();

            ignoreColliders.AddRange(particleColliders);
            ignoreColliders.AddRange(ragdollPlaneColliders);
            ignoreColliders.AddRange(characterColliders);
            ignoreColliders.AddRange(projColliders);
            ignoreColliders.AddRange(actableTerrainColliders);


            // For flying summons, colliders marked notTraversable or notTraversableBoundary are
            // also ignored, so flyers can spawn over terrain that walkers cannot use.
            if (isFlyer)
            {
                foreach (var col in collidersList)
                {
                    CollisionMaterials mats = col.GetComponentInParent<CollisionMaterials>();
                    if (mats)
                    {
                        if (mats.Materials.Where(mat => mat.name == "notTraversable" || mat.name == "notTraversableBoundary").Any())
                        {
                            ignoreColliders.Add(col);
                        }
                    }
                }
            }
            foreach (Collider ignoreCol in ignoreColliders)
            {
                collidersList.Remove(ignoreCol);
            }
            if (collidersList.Count == 0)
            {
                spawnPositions.Add(targetPos);
            }
        }

        // An empty result is only logged. ExecuteCast then reduces the summon count to zero.
        if (spawnPositions.Count == 0)
        {
            Debug.Log("Couldn't find any clear summoning spawn locations!");
        }

        return spawnPositions;
    }

    /// <summary>
    /// Server-only entry point for performing one action from a caster's action slot. actionIndex
    /// picks both the core (for rarity and the base action) and the action slot (for the damage
    /// modifier).
    /// </summary>
    public static void ExecuteCast(ActionInfo actionInfo, Attributes casterAttributes, Attributes targetAttributes, Vector3 direction, float damageOverride, Vector3 castingOrigin, int actionIndex, Projectile parentProjectile = null, bool isEndEffect = false, int teamOverride = -1)
    {
        if (!casterAttributes.IsServer)
        {
            return;
        }

        GameObject goSelfStartEffect = null;
        ActionInfo info = actionInfo;


        Actor actorCaster = casterAttributes.GetComponent<Actor>();
        Actor targetActor = null;
        int rarityIndex;
        // The rarity index selects which start visual to use. For AI casters it is the core's
        // RarityIndex minus one, floored at 0, so 0 and 1 both map to 0 and 3 maps to 2. For
        // players it is the position of the equipped core's rarity within that core's rarity list.
        if (actorCaster.AI.Value)
        {

            rarityIndex = System.Math.Max(actorCaster.GetComponent<AI>().Avatar.Cores[actionIndex].RarityIndex - 1, 0);
        } else
        {
            PlayerInfo targetPlayerInfo = casterAttributes.TanxContext.PlayerInfos[actorCaster.Owner.Value].Value;
            CoreInstance coreInstance = targetPlayerInfo.AvailableCores[targetPlayerInfo.EquippedCoreIndexes[actionIndex].Value].Value;
            rarityIndex = GetRarityIndex(coreInstance.Core, coreInstance.Rarity);
        }
        float damageMod = actorCaster.ActionSlots[actionIndex].Value.DamageModifier.Value;

        if (targetAttributes != null)
        {
            targetActor = targetAttributes.GetComponent<Actor>();
        }

        // Casting an ultimate subtracts the caster's whole current UltimateValue, leaving it at
        // zero.
        if (info.IsUltimate)
        {
            casterAttributes.AdjustConsumable(CharacterAttribute.UltimateValue, -casterAttributes.GetConsumableAttributeValue(CharacterAttribute.UltimateValue), ConsumableEffectMethod.Base);
        }

        // The start visual is spawned only when the effects array has an entry for this rarity and
        // PrefabHolder accepts that prefab name.
        if (info.SelfStartEffects.Length >= rarityIndex + 1 && PrefabHolder.instance.CheckVisualIntegrity(info.SelfStartEffects[rarityIndex]))
        {
            ActionInfo baseAction;
            if (actorCaster.AI.Value)
            {
                baseAction = actorCaster.GetComponent<AI>().Avatar.Cores[actionIndex].Core.BaseActionInfo;
            } else
            {
                PlayerInfo targetPlayerInfo = casterAttributes.TanxContext.PlayerInfos[actorCaster.Owner.Value].Value;
                baseAction = targetPlayerInfo.AvailableCores[targetPlayerInfo.EquippedCoreIndexes[actionIndex].Value].Value.Core.BaseActionInfo;
            }

            // The visual is scaled by how far this action's blast radius differs from the core's
            // base action. For example, base radius 4 and current radius 6 give a scale of 1.5.
            float scaleValue = info.BlastRadius / baseAction.BlastRadius;
            Vector3 scaleVec = new Vector3(scaleValue, scaleValue, scaleValue);
            // ProxDuration 0 means an instant action with a plain visual. Otherwise the visual
            // lasts ProxDuration and carries a controller that reapplies the action's effects
            // every Interval for the caster's team.
            if (info.ProxDuration == 0)
            {
                goSelfStartEffect = casterAttributes.TanxContext.CreateVisualEffect(castingOrigin, info.SelfStartEffects[rarityIndex], 0, scaleVec, info.ProxDuration, info.FollowsCaster, 0, actorCaster);
            } else
            {
                goSelfStartEffect = casterAttributes.TanxContext.CreateVisualEffect(castingOrigin, info.SelfStartEffects[rarityIndex], 0, scaleVec, info.ProxDuration, info.FollowsCaster, 0, actorCaster);
                goSelfStartEffect.GetComponent<DestroyAfterDuration>().SetTimer(info.ProxDuration, true);

                //Prox Action
                EffectOverTimeController cont = goSelfStartEffect.AddComponent<EffectOverTimeController>();

                cont.actionInfo = info;
                cont.isUltimate = info.IsUltimate;
                cont.needsSight = info.FlamerMechanics;
                cont.interval = info.Interval;
                cont.teamIndex = casterAttributes.Team.Value;
                cont.hasOwner = true;
                cont.ownerTransform = casterAttributes.transform;
                cont.OnlyEffectClosest = info.OnlyEffectClosest;
                cont.damageMod = damageMod;
                cont.RemoveOnCasterDeath = info.RemoveOnCasterDeath;

                
                foreach (var effect in info.Effects)
                {
                    cont.effects.Add(effect);
                }

                // On top of the scale already passed in, the lingering visual's local scale is
                // multiplied by the ratio to the actor's raw action radius. When GetRawAction
                // returns null the ratio stays 1.
                float scaleMulti = 1;

                if (actorCaster.GetRawAction(info) != null)
                {
                    scaleMulti = info.BlastRadius / actorCaster.GetRawAction(info).BlastRadius;
                }

                goSelfStartEffect.transform.localScale = new Vector3(goSelfStartEffect.transform.localScale.x * scaleMulti, goSelfStartEffect.transform.localScale.y * scaleMulti, goSelfStartEffect.transform.localScale.z * scaleMulti);
            }
        }
        
        foreach (var effect in info.Effects)
        {

            // Self-cast effects teleport first, if they have a distance, and are then applied to
            // the caster. Effects flagged applyOnBlast are left to ApplyBlastRadius, which applies
            // them as SelfOnApplying or SelfOnGettingHit instead.
            if (effect.targets.Contains(EffectedTarget.SelfOnCast))
            {
                if (effect.teleportDistance > 0)
                {
                    casterAttributes.GetComponent<Actor>().Teleport(TanxController.GetTeleportLocation(effect.effectedMaterials, casterAttributes.transform.position, casterAttributes.transform.forward, effect.teleportDistance));
                }
                
                if (!effect.applyOnBlast)
                {
                    // Charge generation is turned off while the caster's ultimate is active and
                    // for ultimate actions themselves. The same rule is passed to the blast below.
                    Actor.ApplyAction(info, effect, casterAttributes, casterAttributes, damageMod, !actorCaster.UltimateActive && !info.IsUltimate, damageOverride);
                }
            }

            // Attribute removals run for every effect on the action, whatever its targets, and
            // always on the caster.
            if(effect.attributeEffectsToRemove.Length > 0)
            {
                foreach (var attrToRemove in effect.attributeEffectsToRemove)
                {
                    casterAttributes.RemoveEffectsWithAttribute(attrToRemove);
                }
            }
        }
        // Actions without a projectile resolve as an immediate blast at the casting origin.
        // Actions with one hand all the hit parameters to the context's projectile creation
        // instead.
        if (info.ProjectileInfo == null)
        {
            StaticFunctions.ApplyBlastRadius(info, casterAttributes, castingOrigin, damageOverride, damageMod, !actorCaster.UltimateActive && !info.IsUltimate);
        }
        if (info.ProjectileInfo != null)
        {
            casterAttributes.TanxContext.CreateProjectiles(info, actorCaster, targetActor, direction, castingOrigin, actionIndex, damageOverride, damageMod, parentProjectile, isEndEffect, teamOverride);
        }
        if (info.AvatarsToSummon.Length > 0)
        {
            // If any summoned avatar is a flyer, the whole group uses flyer spawn rules.
            List<Vector3> spawnPositions = StaticFunctions.GetSummonSpawnLocations(info.SummonRadius, castingOrigin, info.AvatarsToSummon.Where(avatar => avatar.NavMeshType == NavMeshAreaType.Flyer).Any());

            // The integer Random.Range excludes its maximum, so the +1 makes SummonAmtMax
            // reachable. The count is then capped by the number of clear positions.
            int summonAmount = Random.Range(info.SummonAmtMin, info.SummonAmtMax + 1);
            int avatarToSpawnIndex = 0;
            if (summonAmount > spawnPositions.Count)
            {
                summonAmount = spawnPositions.Count;
            }
            for (int i = 0; i < summonAmount; i++)
            {
                Vector3 spawnPosition = spawnPositions[i];
                GameObject summon = casterAttributes.TanxContext.CreateSummon(actorCaster, spawnPosition, actionIndex, avatarToSpawnIndex);
                summon.transform.position = spawnPosition;

                // Avatars are handed out in a cycle. With three avatar types and five summons, the
                // indexes are 0, 1, 2, 0, 1.
                if (avatarToSpawnIndex + 1 == info.AvatarsToSummon.Length)
                {
                    avatarToSpawnIndex = 0;
                }
                else
                {
                    avatarToSpawnIndex += 1;
                }
            }
        }

    }

    /// <summary>
    /// Applies a non-blast hit of an action on one target and, when a projectile caused it, updates
    /// the projectile's hit, kill and destruction state. caster may lack Attributes, in which case
    /// effects apply with a null source and no team checks.
    /// </summary>
    public static void ExecutePerformAction(ActionInfo action, Projectile projectile, NetworkBehaviour caster, NetworkBehaviour target, float damageMod, float damageOverride, Vector3 origin, bool canGenerate)
    {
        Attributes casterAttributes = caster.GetComponent<Attributes>();
        Attributes attributes = target.GetComponent<Attributes>();
        CollisionMaterials mats = target.GetComponentInParent<CollisionMaterials>();

        // The server check uses the target's Attributes, and a target with no CollisionMaterials
        // is logged and ignored.
        if (!attributes.IsServer)
            return;

        if (mats == null)
        {
            Debug.Log("Collision materials null on " + target.gameObject);
            return;
        }

        bool hitActor = false;
        bool killedTarget = false;
        Actor actor = null;
        int team = -1;
        if (casterAttributes)
        {
            actor = casterAttributes.GetComponent<Actor>();
            team = casterAttributes.Team.Value;

            // Charge generation is also disabled while the caster's ultimate is active.
            if (canGenerate)
            {
                if (actor.UltimateActive)
                {
                    canGenerate = false;
                }
            }
        }
        // A projectile's own team overrides the caster's team for every team comparison below.
        if(projectile)
        {
            team = projectile.GetComponent<Attributes>().Team.Value;
        }

        Actor tarActor = attributes.GetComponent<Actor>();
        // Dead targets take no further effects, and their last-hit data is left unchanged.
        if (attributes.Died.Value)
            return;
        // The hit direction points from the caster to the impact origin, not from the origin to
        // the target.
        attributes.LastHitDir = origin - caster.transform.position;
        attributes.LastHitIntensity = action.HitIntensity;

        foreach (var effect in action.Effects)
        {

            
            // Only effects not reserved for blasts and sharing a collision material with the
            // target apply here.
            if (!effect.applyOnBlast && mats.Materials.Intersect(effect.effectedMaterials).Any())
            {
                AttributeEffect attrEffect = effect.effects.attributeEffects.Where(ae => ae.CharacterAttribute == CharacterAttribute.BlackHoleIntensity).FirstOrDefault();
                if(attrEffect != null)
                {
                    if(attrEffect.Amount > 0 && attrEffect != null)
                    {
                        // The black-hole pull origin is the impact point flattened to height 0.
                        tarActor.BlackHoleOrigin.Value = new Vector3(origin.x, 0, origin.z);
                    }
                }
                // Without caster Attributes every matching effect is applied to the target,
                // whatever its target flags.
                if (casterAttributes == null)
                {
                    hitActor = true;
                    Actor.ApplyAction(action, effect, attributes, null, damageMod, canGenerate, damageOverride);
                }
                else
                {
                    if (effect.targets.Contains(EffectedTarget.TeamOnGettingHit) && attributes.Team.Value == team)
                    {
                        hitActor = true;
                        Actor.ApplyAction(action, effect, attributes, casterAttributes, damageMod, canGenerate, damageOverride);
                    }
                    if (effect.targets.Contains(EffectedTarget.OtherTeamOnGettingHit) && attributes.Team.Value != team)
                    {
                        hitActor = true;
                        if (effect.teleportToCaster)
                        {
                            CharacterMovement targetMovement = attributes.GetComponent<CharacterMovement>();
                            targetMovement.OverrideEffect = tarActor.TanxContext.CreateVisualEffect(targetMovement.transform.position, "Beckon Effect", 0, Vector3.one, 5f, true, 0, tarActor, "");
                            PELDADOR.Networking2.TanxContext.ExecuteBeckon(targetMovement, PELDADOR.Networking2.TanxContext.GetBeckonLocation(caster.transform.position, attributes.gameObject.transform.position));
                        }
                        Actor.ApplyAction(action, effect, attributes, casterAttributes, damageMod, canGenerate, damageOverride);
                        // Kills are tracked only for non-AI casters, and only when an
                        // enemy-targeted effect leaves the target dead.
                        if (!casterAttributes.GetComponent<AI>() && attributes.Died.Value)
                        {
                            killedTarget = true;
                        }
                    }
                    if (effect.targets.Contains(EffectedTarget.SelfOnGettingHit) && attributes == caster)
                    {
                        Actor.ApplyAction(action, effect, casterAttributes, casterAttributes, damageMod, canGenerate, damageOverride);
                    }
                    if (effect.targets.Contains(EffectedTarget.SelfOnApplying))
                    {
                        Actor.ApplyAction(action, effect, casterAttributes, casterAttributes, damageMod, canGenerate, damageOverride);
                    }
                }
            }
        }

        //Sets the attribute hitting the player for the player controller
        if (projectile)
        {
            // HitPlayer is true when any team-checked or sourceless effect was applied during this
            // hit.
            projectile.HitPlayer = hitActor;

            // A kill counts as a bounce kill once the projectile has used at least one bounce,
            // which means bouncesLeft has dropped below NumberOfBounces.
            if (killedTarget && projectile.bouncesLeft < action.NumberOfBounces)
            {
                attributes.TanxController.SendBonusNotification("Bounce Kill", false, attributes.transform.position);
            }
            // Kills by a reflected projectile add to the caster's aegis kill count.
            if(killedTarget && projectile.hasReflected)
            {
                actor.TanxContext.SendAegisKillIncrement(actor);
            }

            // Hitting a destructing collision material, matched by name, on a target that is not
            // on the projectile's team ends the projectile, unless the bounce branch returns
            // first.
            if (mats.Materials.Select(m => m.name).Intersect(action.ProjectileInfo.destructingCollisionMaterials.Select(m => m.name)).Any() && (attributes == null || attributes.Team.Value != team))
            {
                if (!attributes && projectile.bouncesLeft > 0)
                {
                    projectile.bouncesLeft--;
                    projectile.Bounce(attributes.gameObject);
                    if (action.ModsOnBounce.Count > 0)
                    {
                        action = ActionInfo.ProcessMods(action, action.ModsOnBounce.ToArray());
                    }

                    return;
                }
                // When the thing hit is itself a projectile, the end effects are suppressed.
                if (attributes && attributes.GetComponent<Projectile>())
                {
                    projectile.SpawnEndEffects = false;
                }

                // A timer of zero makes DestroyAfterDuration remove the projectile.
                projectile.GetComponent<DestroyAfterDuration>().SetTimer(0f, false);
            } else
            {
                // Non-destructing hits on another team only spawn the projectile's end visual, at
                // its position and yaw, when PrefabHolder accepts the name.
                if (attributes.Team.Value != casterAttributes.Team.Value)
                {
                    if (PrefabHolder.instance.CheckVisualIntegrity(action.ProjectileInfo.audioVisualSet.endPrefabName))
                    {
                        projectile.ActorAttributes.TanxController.tanxContext.CreateVisualEffect(projectile.transform.position, action.ProjectileInfo.audioVisualSet.endPrefabName, projectile.transform.rotation.eulerAngles.y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Upgrades up to coreCostModStart cost nothing extra. Above that, cost rises linearly: with a
    /// start of 10, a damage mod of 30 and a modifier of 0.5, the result is 1 + 0.2 * 0.5 = 1.1.
    /// </summary>
    public static float GetCostModifier(CoreInstance coreInstance)
    {
        float damageMod = coreInstance.CoreDamageMod.Value;
        damageMod -= GlobalSettings.Instance.coreCostModStart;
        if (damageMod > 0)
        {
            return 1 + (damageMod / 100f) * GlobalSettings.Instance.coreEnhCostModifier;
        }
        return 1;
    }
    /// <summary>
    /// Same rule as for cores, but the avatar's damage and health mods are added together before
    /// the start threshold is subtracted.
    /// </summary>
    public static float GetCostModifier(AvatarInstance avatarInstance)
    {
        float avatarMod = avatarInstance.AvatarDamageMod.Value;
        avatarMod += avatarInstance.AvatarHealthMod.Value;
        avatarMod -= GlobalSettings.Instance.avatarCostModStart;
        if (avatarMod > 0)
        {
            return 1 + (avatarMod / 100f) * GlobalSettings.Instance.avatarEnhCostModifier;
        }
        return 1;
    }
}
