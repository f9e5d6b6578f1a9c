/*
 * Holds the tunable settings of one action as an editor-created asset: projectile, effects, area,
 * charge, firing, ultimate, summoning and special values. Clone copies the asset along with its
 * ProjectileInfo and its ActionOnEnd, so later changes land on the copies rather than on the
 * source asset. Both ProcessMods overloads change the instance they receive in place and return
 * it. They add to numeric fields, overwrite flags through SetBool, or hand off to helpers that
 * walk Effects or the projectile effects. GetValue reads back the current value for an enhancement
 * type, so calling it after ProcessMods shows the modified numbers.
 */
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;

/// <summary>
/// Registers the type in the editor's Create menu; new assets get the file name "defaultAction".
/// </summary>
[CreateAssetMenu(fileName = "defaultAction")]
public class ActionInfo: ScriptableObject
{
    [Header("General")]
    public string ActionName;

    [Header("Projectile")]
    public ProjectileInfo ProjectileInfo;
    /// <summary>
    /// Defaults here apply only to newly created assets; existing assets keep their serialized
    /// values.
    /// </summary>
    public float ProjectileDuration = 5f;
    public int ProjectileAmount = 1;
    /// <summary>
    /// Raised additively by AngleOffset enhancements.
    /// </summary>
    public float AngleOffset = 15f;
    public bool NovaOverride;
    /// <summary>
    /// Starts at zero, so bounces come only from the asset or from NumberOfBounces mods.
    /// </summary>
    public int NumberOfBounces;
    
    /// <summary>
    /// Every effect-related helper and getter below enumerates this list without a null check, so
    /// it must exist whenever such a mod or getter runs.
    /// </summary>
    [Header("Effects")] [NotReorderable] public List<Effect> Effects;
    public float EffectDuration;
    [Header("Proximity EoT's")]
    public float Interval = 1f;
    public bool FollowsCaster;
    public bool FlamerMechanics;
    public bool OnlyEffectClosest;
    public float LaserLength;
    public float ProxDuration;
    public bool RemoveOnCasterDeath;

    [Header("Area")]
    public float BlastRadius = 5f;
    public bool BlastIgnoreWalls;
    
    [Header("Charging Mechanics")]
    public bool UseCharge;
    public float SecondsToFullCharge = 3f;
    public int GoalValue = 75;
    
    [Header("Firing Mechanics")]
    public int ClipSize = 1;
    public float Cooldown = 0.1f;
    public int ReloadAmount = 1;
    public float ReloadSpeed = 1f;
    public float HitIntensity = 1f;
    
    [Header("Ultimate Mechanics")]
    public bool GenerateFromHitting;
    public bool GenerateFromGettingHit;
    /// <summary>
    /// Both inputs can be overwritten by GenerateFromHitting and GenerateFromGettingHit mods, so
    /// this reflects the processed state, not just the asset.
    /// </summary>
    public bool IsUltimate => this.GenerateFromGettingHit || this.GenerateFromHitting;
    
    [Header("Summoning")] 
    public AvatarAI[] AvatarsToSummon;
    public int SummonAmtMin;
    public int SummonAmtMax;
    public float SummonRadius;
    public float SummonDuration;
    public float SummonDamageBonus;
    public float SummonLifeBonus;
    public bool AlwaysReloadMax;

    [Header("Special")] 
    public ActionInfo ActionOnEnd;
    public bool DetonationMechanics;
    /// <summary>
    /// Raised additively by SecToLowerCooldownOnHit mods.
    /// </summary>
    public float SecToLowerCooldownOnHit;
    public List<EnhancementMod> ModsOnBounce;
    public string[] SelfStartEffects;
    public bool RequiresStopping;

    
    [Header("AI Settings")] 
    public float UsableRange = 100f;

    /// <summary>
    /// Produces an independent copy that the ProcessMods overloads can change without touching the
    /// source asset or its referenced ProjectileInfo and end-action assets.
    /// </summary>
    public ActionInfo Clone()
    {
        // Instantiate copies serialized fields, but fields that reference other assets still point
        // at the originals; the next steps replace those references with copies.
        var clone = Instantiate(this);
        if (clone.ActionOnEnd)
        {
            var endActionClone = Instantiate(clone.ActionOnEnd);
            // Reads the original's ActionOnEnd, which at this point is the same object the clone
            // refers to, so the test is equivalent.
            if (ActionOnEnd.ProjectileInfo)
            {
                endActionClone.ProjectileInfo = Instantiate(ActionOnEnd.ProjectileInfo);
            }
            // The copied end action also gets a copied ProjectileInfo, so EndProjectile mods do
            // not reach the shared projectile asset.
            clone.ActionOnEnd = endActionClone;
        }
        // The implicit bool of a UnityEngine.Object is false for null or destroyed objects, so an
        // action without projectile data keeps a null reference.
        if (this.ProjectileInfo)
        {
            clone.ProjectileInfo = Instantiate(this.ProjectileInfo);
        }
        
        return clone;
    }

    /// <summary>
    /// Applies each levelled enhancement of the core's Core.Enhancements to actionInfo in list
    /// order and returns the same, now mutated, instance.
    /// </summary>
    public static ActionInfo ProcessMods(ActionInfo actionInfo, CoreInstance coreInstance)
    {
        // Runs in step with the foreach so GetEnhancementLevel is asked about the enhancement
        // currently visited; every path through the loop must advance it, including both early
        // continues, or later enhancements would read the wrong level.
        int enhancementIndex = 0;
        foreach (var enhancement in coreInstance.Core.Enhancements)
        {
            // An unlearned enhancement (level 0) changes nothing.
            if (coreInstance.GetEnhancementLevel(enhancementIndex) == 0)
            {
                enhancementIndex++;
                continue;
            }
            
            // Scales by level: a PerLevelValue of 0.5 at level 3 gives 1.5.
            var enhancementValue = enhancement.PerLevelValue * coreInstance.GetEnhancementLevel(enhancementIndex);

            
            // Skips enhancements whose per-level value is zero, so flag mods never reach
            // SetBool(0) on this path.
            if (enhancementValue == 0f)
            {
                enhancementIndex++;
                continue;
            }
            
            /* * * * * * * * * * *
                 *  Apply Mods   *
                 * * * * * * * * * * */

            if (enhancement.EnhancementType == EnhancementType.AngleOffset)
            {
                // Each type check below is a separate if, and numeric ones add to the current
                // value, so several enhancements of one type stack.
                actionInfo.AngleOffset += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.BlastRadius)
            {
                actionInfo.BlastRadius += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ClipSize)
            {
                // The cast truncates toward zero: 1.5 adds 1, and 0.7 adds nothing.
                actionInfo.ClipSize += (int) enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.Cooldown)
            {
                actionInfo.Cooldown += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.LaserLength)
            {
                actionInfo.LaserLength += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.SummonDamageBonus)
            {
                actionInfo.SummonDamageBonus += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.SummonDuration)
            {
                actionInfo.SummonDuration += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.SummonLifeBonus)
            {
                actionInfo.SummonLifeBonus += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.FlamerMechanics)
            {
                // Flags are overwritten rather than stacked: the truncated value 0 gives false and
                // any other integer gives true, so the last matching enhancement wins.
                actionInfo.FlamerMechanics = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.FollowsCaster)
            {
                actionInfo.FollowsCaster = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.Interval)
            {
                actionInfo.Interval += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.NovaOverride)
            {
                actionInfo.NovaOverride = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.NumberOfBounces)
            {
                actionInfo.NumberOfBounces += (int) enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ProjectileAmount)
            {
                actionInfo.ProjectileAmount += (int) enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ProjectileDuration)
            {
                actionInfo.ProjectileDuration += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ProjectileSpeed)
            {
                // Needs a ProjectileInfo; adds to every projectile effect whose attribute is
                // Speed.
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.Speed, enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.ReloadAmount)
            {
                actionInfo.ReloadAmount += (int) enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ReloadSpeed)
            {
                actionInfo.ReloadSpeed += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.GenerateFromGettingHit)
            {
                actionInfo.GenerateFromGettingHit = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.GenerateFromHitting)
            {
                actionInfo.GenerateFromHitting = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.GoalValue)
            {
                actionInfo.GoalValue += (int) enhancementValue;
            }
            
            if (enhancement.EnhancementType == EnhancementType.ChanceValue)
            {
                // Adds to chanceValue on every Effect in the list.
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ChanceValue, enhancementValue);
            }
            
            if (enhancement.EnhancementType == EnhancementType.CritMultiplier)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.CritMultiplier, enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.ProximityLimit)
            {
                // Adds to proximityLimit on every Effect in the list.
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityLimit, enhancementValue);
            }
            if (enhancement.EnhancementType == EnhancementType.ProximityMultiplier)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityMultiplier, enhancementValue);
            }
            if (enhancement.EnhancementType == EnhancementType.ProximityType)
            {
                // Replaces each effect's proximityType with the enum member whose value equals the
                // truncated enhancement value.
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityType, enhancementValue);
            }
            
            if (enhancement.EnhancementType == EnhancementType.EffectDuration)
            {
                actionInfo.EffectDuration += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ProxDuration)
            {
                actionInfo.ProxDuration += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.ProjectileSize)
            {
                // The same amount goes to all three scale axes, so size grows uniformly; GetValue
                // reports only ScaleX.
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleX, enhancementValue);
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleY, enhancementValue);
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleZ, enhancementValue);
            }

            // Damage Profile Mods
            if (enhancement.EnhancementType == EnhancementType.Damage)
            {
                // Damage is applied to Health entries in both the attribute and consumable effects
                // of every Effect.
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.Health, enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.DamageBoost)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.DamageBoost, enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.BlackHoleIntensity)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.BlackHoleIntensity, enhancementValue);
            }

            // Charging Mods
            if (enhancement.EnhancementType == EnhancementType.UseCharge)
            {
                actionInfo.UseCharge = SetBool((int) enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.SecondsToFullCharge)
            {
                actionInfo.SecondsToFullCharge += enhancementValue;
            }
            
            // Control Mods
            
            if (enhancement.EnhancementType == EnhancementType.SecToLowerCooldownOnHit)
            {
                actionInfo.SecToLowerCooldownOnHit += enhancementValue;
            }

            if (enhancement.EnhancementType == EnhancementType.PlayerSpeed)
            {
                // Acts on Speed entries inside Effects, unlike ProjectileSpeed, which acts on the
                // projectile's own effects.
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.Speed, enhancementValue);
            }
            
            if (enhancement.EnhancementType == EnhancementType.TeleportDistance)
            {
                // Only effects that already teleport (distance above zero) are lengthened.
                ChangeTeleportDistanceValue(actionInfo.Effects, enhancementValue);
            }
            
            // Fires only at exactly 1: a per-level value of 0.5 at level 2 qualifies, but at level
            // 3 (1.5) nothing happens.
            if (enhancement.EnhancementType == EnhancementType.Piercing && enhancementValue == 1f)
            {
                // Removes one entry named "playerCollisionMaterial" from the projectile's
                // destructing materials; if the name appears twice, only the first entry goes.
                if (actionInfo.ProjectileInfo.destructingCollisionMaterials.Where(cm => cm.name == "playerCollisionMaterial").Any())
                {
                    actionInfo.ProjectileInfo.destructingCollisionMaterials.Remove(actionInfo.ProjectileInfo.destructingCollisionMaterials.Where(cm => cm.name == "playerCollisionMaterial").FirstOrDefault());
                }
            }
            
            // Ignored when the action has no end action.
            if (enhancement.EnhancementType == EnhancementType.EndProjectileAmount && actionInfo.ActionOnEnd)
            {
                actionInfo.ActionOnEnd.ProjectileAmount += (int) enhancementValue;
            }
            
            if (enhancement.EnhancementType == EnhancementType.EndProjectileSpeed && actionInfo.ActionOnEnd)
            {
                // Besides ActionOnEnd, this needs the end action's ProjectileInfo.
                ModifyProjectile(actionInfo.ActionOnEnd.ProjectileInfo.projectileEffects, CharacterAttribute.Speed, enhancementValue);
            }

            if (enhancement.EnhancementType == EnhancementType.ChargeDamage)
            {
                // ChargeDamage adjusts the Damage-typed mods in each effect's chargeMods, not the
                // Health amounts that Damage changes.
                ChangeChargeEffectSetting(actionInfo.Effects, EnhancementType.Damage, enhancementValue);
            }
            
            // Advances the index on the normal path.
            enhancementIndex++;
        }

        // Returns the argument itself; the caller's reference already sees the changes.
        return actionInfo;
    }
    
    /// <summary>
    /// Applies a flat list of mods in array order, using each EnhancementValue as is; there is no
    /// level scaling and no skip on zero.
    /// </summary>
    public static ActionInfo ProcessMods(ActionInfo actionInfo, EnhancementMod[] enhancementMods)
    {
        foreach (var enhancementMod in enhancementMods)
        {
            // Without the zero check of the level-based overload, a flag mod with value 0 forces
            // its flag to false, and a ProximityType mod of 0 selects the enum member valued 0.
            var enhancementValue = enhancementMod.EnhancementValue;

            
            /* * * * * * * * * * *
                 *  Apply Mods   *
                 * * * * * * * * * * */

            if (enhancementMod.EnhancementType == EnhancementType.AngleOffset)
            {
                // Same stacking and truncation rules as the level-based overload: 2 AngleOffset
                // mods of 5 add 10.
                actionInfo.AngleOffset += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.BlastRadius)
            {
                actionInfo.BlastRadius += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ClipSize)
            {
                actionInfo.ClipSize += (int) enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.Cooldown)
            {
                actionInfo.Cooldown += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.LaserLength)
            {
                actionInfo.LaserLength += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.SummonDamageBonus)
            {
                actionInfo.SummonDamageBonus += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.SummonDuration)
            {
                actionInfo.SummonDuration += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.SummonLifeBonus)
            {
                actionInfo.SummonLifeBonus += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.FlamerMechanics)
            {
                actionInfo.FlamerMechanics = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.FollowsCaster)
            {
                actionInfo.FollowsCaster = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.Interval)
            {
                actionInfo.Interval += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.NovaOverride)
            {
                // The last NovaOverride mod in the array decides the flag.
                actionInfo.NovaOverride = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.NumberOfBounces)
            {
                actionInfo.NumberOfBounces += (int) enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProjectileAmount)
            {
                actionInfo.ProjectileAmount += (int) enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProjectileDuration)
            {
                actionInfo.ProjectileDuration += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProjectileSpeed)
            {
                // Needs a ProjectileInfo on the action.
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.Speed, enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.ReloadAmount)
            {
                actionInfo.ReloadAmount += (int) enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ReloadSpeed)
            {
                actionInfo.ReloadSpeed += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.GenerateFromGettingHit)
            {
                actionInfo.GenerateFromGettingHit = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.GenerateFromHitting)
            {
                actionInfo.GenerateFromHitting = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.GoalValue)
            {
                actionInfo.GoalValue += (int) enhancementValue;
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.ChanceValue)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ChanceValue, enhancementValue);
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.CritMultiplier)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.CritMultiplier, enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProximityLimit)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityLimit, enhancementValue);
            }
            if (enhancementMod.EnhancementType == EnhancementType.ProximityMultiplier)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityMultiplier, enhancementValue);
            }
            if (enhancementMod.EnhancementType == EnhancementType.ProximityType)
            {
                ChangeEffectSetting(actionInfo.Effects, EnhancementType.ProximityType, enhancementValue);
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.EffectDuration)
            {
                actionInfo.EffectDuration += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProxDuration)
            {
                actionInfo.ProxDuration += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.ProjectileSize)
            {
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleX, enhancementValue);
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleY, enhancementValue);
                ModifyProjectile(actionInfo.ProjectileInfo.projectileEffects, CharacterAttribute.ScaleZ, enhancementValue);
            }

            // Damage Profile Mods
            if (enhancementMod.EnhancementType == EnhancementType.Damage)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.Health, enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.DamageBoost)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.DamageBoost, enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.BlackHoleIntensity)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.BlackHoleIntensity, enhancementValue);
            }

            // Charging Mods
            if (enhancementMod.EnhancementType == EnhancementType.UseCharge)
            {
                actionInfo.UseCharge = SetBool((int) enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.SecondsToFullCharge)
            {
                actionInfo.SecondsToFullCharge += enhancementValue;
            }
            
            // Control Mods
            
            if (enhancementMod.EnhancementType == EnhancementType.SecToLowerCooldownOnHit)
            {
                actionInfo.SecToLowerCooldownOnHit += enhancementValue;
            }

            if (enhancementMod.EnhancementType == EnhancementType.PlayerSpeed)
            {
                ChangeEffectValue(actionInfo.Effects, CharacterAttribute.Speed, enhancementValue);
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.TeleportDistance)
            {
                ChangeTeleportDistanceValue(actionInfo.Effects, enhancementValue);
            }
            
            // A Piercing mod with value 2 does nothing here; only exactly 1 removes the material.
            if (enhancementMod.EnhancementType == EnhancementType.Piercing && enhancementValue == 1f)
            {
                if (actionInfo.ProjectileInfo.destructingCollisionMaterials.Where(cm => cm.name == "playerCollisionMaterial").Any())
                {
                    actionInfo.ProjectileInfo.destructingCollisionMaterials.Remove(actionInfo.ProjectileInfo.destructingCollisionMaterials.Where(cm => cm.name == "playerCollisionMaterial").FirstOrDefault());
                }
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.EndProjectileAmount && actionInfo.ActionOnEnd)
            {
                // The truncated value is added to the end action's projectile count.
                actionInfo.ActionOnEnd.ProjectileAmount += (int) enhancementValue;
            }
            
            if (enhancementMod.EnhancementType == EnhancementType.EndProjectileSpeed && actionInfo.ActionOnEnd)
            {
                ModifyProjectile(actionInfo.ActionOnEnd.ProjectileInfo.projectileEffects, CharacterAttribute.Speed, enhancementValue);
            }

            if (enhancementMod.EnhancementType == EnhancementType.ChargeDamage)
            {
                ChangeChargeEffectSetting(actionInfo.Effects, EnhancementType.Damage, enhancementValue);
            }
            
        }

        // Returns the same instance that was passed in.
        return actionInfo;
    }
    
    /// <summary>
    /// Maps 0 to false and every other integer, including negatives, to true.
    /// </summary>
    public static bool SetBool(int setting) {
        if (setting == 0) return false;
        else return true;
    }

    /// <summary>
    /// Adds value to the amount of every entry whose attribute matches; with no match the array is
    /// unchanged.
    /// </summary>
    public static void ModifyProjectile(AttributeEffect[] effects, CharacterAttribute attribute, float value)
    {
        foreach (var effect in effects)
        {
            if (effect.CharacterAttribute == attribute)
            {
                // Writes through to the shared entry objects held by the projectile data, not to
                // local copies.
                effect.amount += value;
            }
        }
    }

    /// <summary>
    /// Walks both the attributeEffects and consumableEffects of every Effect, adding value to every
    /// entry that matches the attribute.
    /// </summary>
    public static void ChangeEffectValue(List<Effect> effects, CharacterAttribute attribute, float value)
    {
        foreach (var effect in effects)
        {
            foreach (var attributeEffect in effect.effects.attributeEffects)
            {
                if (attributeEffect.CharacterAttribute == attribute)
                {
                    attributeEffect.amount += value;
                }
            }
            foreach (var consumableEffect in effect.effects.consumableEffects)
            {
                if (consumableEffect.consumableAttribute == attribute)
                {
                    consumableEffect.amount += value;
                }
            }
        }
    }

    /// <summary>
    /// Adds value only where teleportDistance is above zero: distances 0 and 5 with value 2 become
    /// 0 and 7.
    /// </summary>
    public static void ChangeTeleportDistanceValue(List<Effect> effects, float value)
    {
        foreach (var effect in effects)
        {
            if (effect.teleportDistance > 0f)
            {
                effect.teleportDistance += value;
            }
        }
    }
    
    /// <summary>
    /// Applies one effect setting to every Effect. ProximityLimit and ChanceValue are added to the
    /// effect's own fields. CritMultiplier and ProximityMultiplier add to matching mods inside
    /// chanceMods or proximityMods. ProximityType replaces the type.
    /// </summary>
    public static void ChangeEffectSetting(List<Effect> effects, EnhancementType type, float value)
    {
        foreach (var effect in effects)
        {
            if (type == EnhancementType.ProximityLimit)
            {
                effect.proximityLimit += value;
            }
            if (type == EnhancementType.ChanceValue)
            {
                effect.chanceValue += value;
            }
            if (type == EnhancementType.CritMultiplier || type == EnhancementType.ProximityMultiplier)
            {
                // The type picks the list: CritMultiplier walks chanceMods and ProximityMultiplier
                // walks proximityMods, and in each only mods of that same type change.
                foreach (var mod in type == EnhancementType.CritMultiplier ? effect.chanceMods : effect.proximityMods)
                {
                    if (mod.EnhancementType == type)
                    {
                        mod.EnhancementValue += value;
                    }
                }
            }
            if (type == EnhancementType.ProximityType)
            {
                // A fractional value is truncated before the lookup; a value with no matching
                // member falls back to the first member GetEnumValue finds.
                effect.proximityType = GetEnumValue<ProximityEffectType>((int) value);
            }
        }
    }
    
    /// <summary>
    /// Adds value to every mod of the given type in each effect's chargeMods.
    /// </summary>
    public static void ChangeChargeEffectSetting(List<Effect> effects, EnhancementType type, float value)
    {
        foreach (var effect in effects)
        {
            foreach (var mod in effect.chargeMods)
            {
                if (mod.EnhancementType == type)
                {
                    mod.EnhancementValue += value;
                }
            }
        }
    }
    
    /// <summary>
    /// Maps an integer to the member of enum T with that underlying value.
    /// </summary>
    public static T GetEnumValue<T>(int intValue) where T : struct, System.IConvertible
    {
        // The struct and IConvertible constraints also admit types such as int, so the enum
        // requirement is checked at run time.
        if (!typeof(T).IsEnum)
        {
            throw new System.Exception("T must be an Enumeration type.");
        }

        // Fallback: the first element Enum.GetValues returns, used when no member matches.
        T val = ((T[])System.Enum.GetValues(typeof(T)))[0];
        foreach (T enumValue in (T[])System.Enum.GetValues(typeof(T)))
        {
            // Compares underlying values: intValue 2 picks the member valued 2, and 99 with no
            // such member keeps the fallback.
            if (System.Convert.ToInt32(enumValue).Equals(intValue))
            {
                val = enumValue;
                break;
            }
        }
        return val;
    }

    /// <summary>
    /// Reads the current value behind an enhancement type. Types without a branch below, such as
    /// flag types, ChanceValue or Piercing, return 0.
    /// </summary>
    public float GetValue(EnhancementType enhancementType)
    {
        float value = 0f;
        
        /* * * * * * * * * * *
                 *  Get Common Values *
                 * * * * * * * * * * */

        if (enhancementType == EnhancementType.AngleOffset)
        {
            value = AngleOffset;
        }

        if (enhancementType == EnhancementType.BlastRadius)
        {
            value = BlastRadius;
        }

        if (enhancementType == EnhancementType.ClipSize)
        {
            value = ClipSize;
        }

        if (enhancementType == EnhancementType.LaserLength)
        {
            value = LaserLength;
        }

        if (enhancementType == EnhancementType.SummonDamageBonus)
        {
            value = SummonDamageBonus;
        }

        if (enhancementType == EnhancementType.SummonDuration)
        {
            value = SummonDuration;
        }

        if (enhancementType == EnhancementType.SummonLifeBonus)
        {
            value = SummonLifeBonus;
        }

        if (enhancementType == EnhancementType.Cooldown)
        {
            value = Cooldown;
        }

        if (enhancementType == EnhancementType.Interval)
        {
            value = Interval;
        }

        if (enhancementType == EnhancementType.NumberOfBounces)
        {
            value = NumberOfBounces;
        }

        if (enhancementType == EnhancementType.ProjectileAmount)
        {
            value = ProjectileAmount;
        }

        if (enhancementType == EnhancementType.ProjectileDuration)
        {
            value = ProjectileDuration;
        }

        if (enhancementType == EnhancementType.ProjectileSpeed)
        {
            // Reports the first Speed entry, whereas ModifyProjectile changes all of them.
            value = GetProjectileEffectValue(CharacterAttribute.Speed);
        }

        if (enhancementType == EnhancementType.ReloadAmount)
        {
            value = ReloadAmount;
        }

        if (enhancementType == EnhancementType.ReloadSpeed)
        {
            value = ReloadSpeed;
        }

        if (enhancementType == EnhancementType.GoalValue)
        {
            value = GoalValue;
        }
        
        if (enhancementType == EnhancementType.EffectDuration)
        {
            value = this.EffectDuration;
        }

        if (enhancementType == EnhancementType.ProxDuration)
        {
            value = this.ProxDuration;
        }

        if (enhancementType == EnhancementType.ProjectileSize)
        {
            value = GetProjectileEffectValue(CharacterAttribute.ScaleX);
        }

        if (enhancementType == EnhancementType.Damage)
        {
            // Damage is read from the first Health entry found.
            value = GetEffectValue(CharacterAttribute.Health);
        }

        if (enhancementType == EnhancementType.DamageBoost)
        {
            value = GetEffectValue(CharacterAttribute.DamageBoost);
        }

        if (enhancementType == EnhancementType.BlackHoleIntensity)
        {
            value = GetEffectValue(CharacterAttribute.BlackHoleIntensity);
        }

        if (enhancementType == EnhancementType.SecondsToFullCharge)
        {
            value = SecondsToFullCharge;
        }

        if (enhancementType == EnhancementType.SecToLowerCooldownOnHit)
        {
            value = SecToLowerCooldownOnHit;
        }

        if (enhancementType == EnhancementType.PlayerSpeed)
        {
            value = GetEffectValue(CharacterAttribute.Speed);
        }

        if (enhancementType == EnhancementType.TeleportDistance)
        {
            // The loop has no break, so the last effect with a positive distance wins: distances 3
            // and 8 give 8.
            foreach (var effect in Effects)
            {
                if (effect.teleportDistance > 0f)
                {
                    value = effect.teleportDistance;
                }
            }
        }

        if (enhancementType == EnhancementType.ChargeDamage)
        {
            // Reads the first Damage-typed charge mod across Effects.
            value = GetChargeEffectValue(EnhancementType.Damage);
        }

        if (enhancementType == EnhancementType.EndProjectileAmount)
        {
            // Unlike ProcessMods, the end-value getters need ActionOnEnd to be set.
            value = GetEndEffectValue(EnhancementType.ProjectileAmount);
        }
        
        if (enhancementType == EnhancementType.EndProjectileSpeed)
        {
            value = GetEndEffectValue(EnhancementType.ProjectileSpeed);
        }
        
        return value;
    }

    /// <summary>
    /// Searches each Effect's attribute effects, then its consumable effects, before moving to the
    /// next Effect, and returns the first match. A result of 0 cannot be told apart from a missing
    /// entry.
    /// </summary>
    public float GetEffectValue(CharacterAttribute attribute)
    {
        foreach (var effect in Effects)
        {
            foreach (var attributeEffect in effect.effects.attributeEffects)
            {
                if (attributeEffect.CharacterAttribute == attribute)
                {
                    return attributeEffect.amount;
                }
            }
            foreach (var consumableEffect in effect.effects.consumableEffects)
            {
                if (consumableEffect.consumableAttribute == attribute)
                {
                    return consumableEffect.amount;
                }
            }
        }
        
        return 0f;
    }

    /// <summary>
    /// Needs ProjectileInfo; returns the first matching entry, or 0 if none matches.
    /// </summary>
    public float GetProjectileEffectValue(CharacterAttribute attribute)
    {
        foreach (var effect in ProjectileInfo.projectileEffects)
        {
            if (effect.CharacterAttribute == attribute)
            {
                return effect.amount;
            }
        }
        return 0f;
    }

    /// <summary>
    /// Returns the value of the first charge mod of the given type across all Effects, or 0.
    /// </summary>
    public float GetChargeEffectValue(EnhancementType mod)
    {
        foreach (var effect in Effects)
        {
            foreach (var enhancementMod in effect.chargeMods)
            {
                if (enhancementMod.EnhancementType == mod)
                {
                    return enhancementMod.EnhancementValue;
                }
            }
        }
        
        return 0f;
    }

    /// <summary>
    /// Handles only ProjectileAmount and ProjectileSpeed; other types return 0.
    /// </summary>
    public float GetEndEffectValue(EnhancementType mod)
    {
        if (mod == EnhancementType.ProjectileAmount)
        {
            // The integer projectile count is returned as a float.
            return ActionOnEnd.ProjectileAmount;
        }

        if (mod == EnhancementType.ProjectileSpeed)
        {
            // Also needs the end action's ProjectileInfo.
            foreach (var effect in ActionOnEnd.ProjectileInfo.projectileEffects)
            {
                if (effect.CharacterAttribute == CharacterAttribute.Speed)
                {
                    return effect.amount;
                }
            }
        }

        return 0f;
    }
}
