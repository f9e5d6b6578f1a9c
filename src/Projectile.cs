/*
 * Drives one fired projectile. Start registers it with the owner's bullet list, hooks
 * PerformAction to the ColliderController's Collided event, makes the root collider a trigger and
 * removes child colliders. On each contact PerformAction drops own-team owners and repeat hits. If
 * the struck actor is owned here, the hit goes to the network context. Otherwise, on the server,
 * the projectile reflects, bounces, or ends by zeroing its DestroyAfterDuration timer. Sibling hit
 * lists let one volley strike each target once until it bounces. ProjectileEnd applies the blast,
 * spawns the end action, unregisters from the owner and releases the action assets.
 */
using System.Collections.Generic;
using UnityEngine;
using PELDADOR.Networking2;
using System.Linq;

public class Projectile : MonoBehaviour
{
    /// <summary>
    /// Cache behind the ActionInfo property; writing through the setter skips the lookup from the
    /// owner's equipped cores.
    /// </summary>
    ActionInfo _ActionInfo;
    public Attributes ActorAttributes;
    /// <summary>
    /// Read fresh on each access by casting the Context of this object's NetworkBehaviour;
    /// TanxController dereferences that result.
    /// </summary>
    public TanxContext TanxContext => (TanxContext)GetComponent<NetworkBehaviour>().Context;
    public TanxController TanxController => TanxContext.tanxController;
    /// <summary>
    /// Objects already struck. PerformAction ignores actors listed here, and Bounce and Reflect
    /// reset it to the surface just hit.
    /// </summary>
    public List<GameObject> hitObjects = new List<GameObject>();
    /// <summary>
    /// Other projectiles of the same shot; AddHitObject mirrors each hit into their lists so
    /// CheckHitObjects can skip a target a sibling already struck.
    /// </summary>
    public List<GameObject> siblingObjects = new List<GameObject>();
    public int ActionIndex;
    /// <summary>
    /// Multiplier passed to the blast and to ExecutePerformAction.
    /// </summary>
    public float DamageMod = 1;
    /// <summary>
    /// Zero means no override; Reflect only computes one while it is still zero.
    /// </summary>
    public float DamageOverride = 0;
    /// <summary>
    /// Decremented on each destructing-material contact, and a bounce happens only while it is
    /// above zero.
    /// </summary>
    public int bouncesLeft;
    public Vector3 FiringPos;
    public bool HitPlayer;
    public bool Terminated;
    /// <summary>
    /// When set, the lookup takes the ActionOnEnd of the core's action instead of the action
    /// itself.
    /// </summary>
    public bool IsEndEffect = false;
    public bool hasReflected;
    public bool SpawnEndEffects = true;
    public bool CanGenerate = true;

    public ActionInfo ActionInfo
    {
        get
        {
            // The Unity object check treats a destroyed instance as missing. The lookup then needs
            // ActorAttributes and the Actor's equipped core at ActionIndex.
            if(!_ActionInfo)
            {
                if (IsEndEffect)
                {
                    _ActionInfo = ActorAttributes.GetComponent<Actor>().EquippedCoreInstances[ActionIndex].Value.GetEnhancedActionInfo().ActionOnEnd;
                }
                else
                {
                    _ActionInfo = ActorAttributes.GetComponent<Actor>().EquippedCoreInstances[ActionIndex].Value.GetEnhancedActionInfo();
                }    
            }

            return _ActionInfo;
        }
        set { _ActionInfo = value; }
    }
    public ActionInfo BaseActionInfo { get; set; }
    public bool HasBounced
    {
        get
        {
            if (!ActionInfo) return true;
            // True with no action, or once bouncesLeft is below NumberOfBounces. If bouncesLeft
            // started at NumberOfBounces 2, it stays false until the first bounce leaves 1.
            return bouncesLeft < ActionInfo.NumberOfBounces;
        }
    }

    /// <summary>
    /// ActorAttributes must be assigned before Start runs, because registration and the firing
    /// effect read it.
    /// </summary>
    private void Start()
    {
        //register with owner
        if (!GetComponent<EffectOverTimeController>())
        {
            // Effect-over-time objects stay off the owner's BulletList; ProjectileEnd removes the
            // entry again.
            ActorAttributes.BulletList.Add(gameObject);
        }

        //register collision callback
        GetComponent<ColliderController>().Collided += PerformAction;

        //make collider a trigger
        if (GetComponent<Collider>())
        {
            // A trigger collider does not push other bodies, so contact does not alter the
            // scripted movement.
            GetComponent<Collider>().isTrigger = true;
        }

        // Only the root collider survives, so contacts come through the collider the
        // ColliderController sits on, and the sphere casts size themselves from it.
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            if (c.gameObject != gameObject)
            {
                Destroy(c);
            }
        }

        FiringPos = transform.position;

        //create firing effect
        if (ActionInfo != null && ActionInfo.ProjectileInfo != null && PrefabHolder.instance.CheckVisualIntegrity(ActionInfo.ProjectileInfo.audioVisualSet.firingPrefabName))
        {
            // Spawned only when the action has projectile info and PrefabHolder accepts the firing
            // prefab name; only the yaw of the rotation is passed.
            ActorAttributes.TanxContext.CreateVisualEffect(transform.position, ActionInfo.ProjectileInfo.audioVisualSet.firingPrefabName, transform.rotation.eulerAngles.y);
        }
    }

    /// <summary>
    /// Linear search of the CoreHolder cores by action name; returns the first match's unenhanced
    /// BaseActionInfo, or null when no name matches.
    /// </summary>
    public ActionInfo GetRawAction()
    {
        foreach (var c in CoreHolder.instance.cores)
        {
            if (c.BaseActionInfo.ActionName == ActionInfo.ActionName)
            {
                return c.BaseActionInfo;
            }
        }

        return null;
    }

    public void ProjectileEnd()
    {
        // Flamer actions skip the blast, end action and list cleanup; only the asset release below
        // still runs for them.
        if (!ActionInfo.FlamerMechanics)
        {
            if (SpawnEndEffects)
            {
                // The blast runs before the end action spawns and uses the same override,
                // multiplier and CanGenerate flag.
                StaticFunctions.ApplyBlastRadius(ActionInfo, ActorAttributes, transform.position, DamageOverride, DamageMod, CanGenerate);

                if (ActionInfo.ActionOnEnd)
                {
                    SpawnActionOnEnd();
                }
            }

            if (ActorAttributes)
            {
                ActorAttributes.GetComponent<Actor>().ownedProjectileObjects.Remove(gameObject);
                ActorAttributes.BulletList.Remove(gameObject);
            }

            siblingObjects.Clear();
            hitObjects.Clear();
        }

        // With zero ProxDuration the action instance is treated as this projectile's own.
        // ProjectileInfo is destroyed first because it is reached through ActionInfo.
        if (ActionInfo.ProxDuration == 0)
        {
            if (ActionInfo.ProjectileInfo)
            {
                Destroy(ActionInfo.ProjectileInfo);
            }

            Destroy(ActionInfo);
        }
        
        // Clearing the owner makes later SpawnActionOnEnd calls return early, and the ActionInfo
        // getter can no longer look the action up.
        ActorAttributes = null;
        BaseActionInfo = null;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Adds the object to each live sibling's list and then to this one, skipping duplicates;
    /// destroyed siblings fail the Unity null check and are passed over.
    /// </summary>
    public void AddHitObject(GameObject obj)
    {
        if (siblingObjects.Count > 0)
        {
            foreach (var s in siblingObjects)
            {
                if (s)
                {
                    if (!s.GetComponent<Projectile>().hitObjects.Contains(obj))
                    {
                        s.GetComponent<Projectile>().hitObjects.Add(obj);
                    }
                }
            }
        }

        if (!hitObjects.Contains(obj))
        {
            hitObjects.Add(obj);
        }
    }

    public bool CheckHitObjects(GameObject obj)
    {
        // Objects with no Actor above them are never reported as already hit, so surfaces are
        // tested again on every contact.
        if (!obj.GetComponentInParent<Actor>())
        {
            return false;
        }

        if (hitObjects.Contains(obj)) return true;

        // Sibling lists are consulted only before the first bounce; after that this projectile
        // tracks its hits alone.
        if (!HasBounced && siblingObjects.Count > 0)
        {
            foreach(var s in siblingObjects)
            {
                if (s)
                {
                    if (s.GetComponent<Projectile>().hitObjects.Contains(obj))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Collided handler. The shooter check, missing CollisionMaterials and repeat hits all return
    /// before anything is recorded.
    /// </summary>
    void PerformAction(Collider collider)
    {
        if (GetComponent<EffectOverTimeController>()) return;
        // Skips the shooter only while this projectile still shares the shooter's team; once
        // Reflect changes its team, the shooter can be struck.
        if (ActorAttributes == collider.GetComponentInParent<Attributes>() && ActorAttributes.Team.Value == GetComponent<Attributes>().Team.Value) return;

        Actor actor = collider.GetComponentInParent<Actor>();
        CollisionMaterials materialResult = collider.GetComponentInParent<CollisionMaterials>();

        if (!materialResult) return;

        // Reflectable when a material is named reflectableCollisionMaterial and the collider is
        // either not an actor or an actor on another team than the shooter.
        bool reflectable = materialResult.Materials.Where(cm => cm.name == "reflectableCollisionMaterial").Any() && (actor == null || actor.PlayerInfo.Team.Value != ActorAttributes.Team.Value);

        if (CheckHitObjects(collider.gameObject)) return;

        //if the collision object is an effect over time do nothing
        if (collider.gameObject.GetComponent<EffectOverTimeController>()) return;

        //if the collision object is a player not owned here
        if (actor != null && !actor.Owned && !reflectable) return;

        // Recorded before dispatch, so later contacts with the same actor stop at CheckHitObjects.
        AddHitObject(collider.gameObject);

        //send hit info to behaviour or perform action
        if (actor != null && actor.Owned && !reflectable)
        {
            // The peer that owns the struck actor reports the hit through the context; reflectable
            // actors go to the server branch instead.
            TanxContext.SendExecuteAction(GetComponent<ProjectileBehaviour>(), actor);
        }
        else if(GetComponent<ProjectileBehaviour>().IsServer)
        {
            if (reflectable)
            {
                // Returns before the material checks, so the reflecting contact never destroys the
                // projectile.
                Reflect(collider.gameObject, actor);
                return;
            }

            if (!ActionInfo) return;
            if (!ActionInfo.ProjectileInfo) return;

            // Materials are matched by name, so distinct instances sharing a name still count.
            var intersection = materialResult.Materials.Select(m => m.name).Intersect(ActionInfo.ProjectileInfo.destructingCollisionMaterials.Select(m => m.name));

            if (intersection.Any())
            {
                // Striking another Projectile ends this one without blast or end action.
                if (collider.GetComponent<Projectile>())
                {
                    SpawnEndEffects = false;
                }
                else if(bouncesLeft > 0)
                {
                    // For example, with 1 left this contact bounces and leaves 0, so the next
                    // destructing contact ends the projectile.
                    bouncesLeft--;

                    Bounce(collider.gameObject);

                    if (ActionInfo.ModsOnBounce.Count > 0)
                    {
                        // The bounce mods are applied after each bounce, and the result replaces
                        // the cached action.
                        ActionInfo = ActionInfo.ProcessMods(ActionInfo, ActionInfo.ModsOnBounce.ToArray());
                    }

                    return;
                }

                // Zeroing the DestroyAfterDuration timer is the end path, the same one Detonate
                // uses.
                GetComponent<DestroyAfterDuration>().SetTimer(0);
            }
        }        
    }

    /// <summary>
    /// Uses the projectile's current position as origin; the last argument is false for ultimate
    /// actions.
    /// </summary>
    public void ExecuteAction(Actor targetActor)
    {
        StaticFunctions.ExecutePerformAction(ActionInfo, this, ActorAttributes, targetActor.GetComponent<Attributes>(), DamageMod,
            DamageOverride, transform.position, !ActionInfo.IsUltimate);
    }

    public void ExecuteAction(Actor targetActor, Vector3 origin)
    {
        StaticFunctions.ExecutePerformAction(ActionInfo, this, ActorAttributes, targetActor.GetComponent<Attributes>(), DamageMod,
            DamageOverride, origin, !ActionInfo.IsUltimate);
    }

    public void Detonate()
    {
        GetComponent<DestroyAfterDuration>().SetTimer(0);
    }

    /// <summary>
    /// Turns toward the mirrored direction, shows the bounce effect at the swept hit point, then
    /// resets collision memory so only the bounce surface stays recorded.
    /// </summary>
    public void Bounce(GameObject bounceSurface)
    {
        RaycastHit hit;
        GetComponent<DirectionalMovementTiming>().ChangeDirection(GetBounceDirection(bounceSurface, out hit));

        if (PrefabHolder.instance.CheckVisualIntegrity(ActionInfo.ProjectileInfo.audioVisualSet.bouncePrefabName))
        {
            ActorAttributes.TanxContext.CreateVisualEffect(hit.point, ActionInfo.ProjectileInfo.audioVisualSet.bouncePrefabName, transform.rotation.eulerAngles.y);
        }

        var remove = new List<GameObject>();

        // Every earlier hit other than this surface is unblocked in both ColliderControllers, so
        // the new path can strike it again.
        foreach (var hitObject in hitObjects)
        {
            if (hitObject != bounceSurface)
            {
                RemoveFromAlreadyCollidedList(hitObject, this.gameObject);
                remove.Add(hitObject);
            }
        }

        hitObjects.Clear();
        hitObjects.Add(bounceSurface);
    }

    /// <summary>
    /// Sends the shot back, unblocks it against the shooter, and on the first reflection takes the
    /// reflecting actor's team and sets a damage override.
    /// </summary>
    public void Reflect(GameObject bounceSurface, Actor targetActor)
    {
        if (ActionInfo.FlamerMechanics) return;

        RaycastHit hit;
        GetComponent<DirectionalMovementTiming>().ChangeDirection(GetReflectDirection(bounceSurface, out hit));

        // Unblocks against the object holding the shooter's first child collider, so the returning
        // shot can collide with the shooter.
        RemoveFromAlreadyCollidedList(gameObject, ActorAttributes.GetComponentInChildren<Collider>().gameObject);

        if (PrefabHolder.instance.CheckVisualIntegrity(ActionInfo.ProjectileInfo.audioVisualSet.bouncePrefabName))
        {
            ActorAttributes.TanxContext.CreateVisualEffect(hit.point, ActionInfo.ProjectileInfo.audioVisualSet.bouncePrefabName, transform.rotation.eulerAngles.y);
        }

        var remove = new List<GameObject>();

        foreach (var hitObject in hitObjects)
        {
            if (hitObject != bounceSurface)
            {
                RemoveFromAlreadyCollidedList(hitObject, this.gameObject);
                remove.Add(hitObject);
            }
        }

        hitObjects.Clear();
        hitObjects.Add(bounceSurface);
        // Siblings are dropped so the reflected shot neither shares nor checks their hit lists.
        siblingObjects.Clear();

        // The team change and override happen once; later reflections only reverse direction.
        if (!hasReflected)
        {
            // First effect carrying a Health consumable; its amount is the base for the override.
            var e = ActionInfo.Effects.Where(eff => eff.effects.consumableEffects.Where(cef => cef.consumableAttribute == CharacterAttribute.Health).Any()).FirstOrDefault();

            var healthValue = 0f;
            if (targetActor)
            {
                GetComponent<Attributes>().Team.Value = targetActor.GetComponent<Attributes>().Team.Value;
            }

            if (e != null)
            {
                healthValue = e.effects.consumableEffects.Where(cef => cef.consumableAttribute == CharacterAttribute.Health).FirstOrDefault().amount;
            }
            
            if (DamageOverride == 0)
            {
                // Negated health amount scaled by the shooter's DamageBoost percent: amount -20
                // with DamageBoost 150 gives 30.
                DamageOverride = -healthValue * (ActorAttributes.GetAttributeValue(CharacterAttribute.DamageBoost) / 100);
            }

            // When the shooter avatar's first rarity name contains Guard, the global reflection
            // modifier also applies, using the endless variant in endless mode.
            if (ActorAttributes.GetComponent<Actor>().Avatar.RarityNames[0].Contains("Guard"))
            {
                DamageOverride *= TanxContext.endlessMode.Value ? GlobalSettings.Instance.ReflectionDamageModEndless : GlobalSettings.Instance.ReflectionDamageMod;
            }

            hasReflected = true;
        }
    }

    //removes these objects from each others list, meaning that they can now collide with each other
    public static void RemoveFromAlreadyCollidedList(GameObject obj1, GameObject obj2)
    {
        // Null or destroyed objects make this a no-op, and each side is edited only if it has a
        // ColliderController.
        if (obj1 == null || obj2 == null) return;
        if (obj1.GetComponent<ColliderController>())
        {
            obj1.GetComponent<ColliderController>().alreadyCollided.Remove(obj2);
        }

        if (obj2.GetComponent<ColliderController>())
        {
            obj2.GetComponent<ColliderController>().alreadyCollided.Remove(obj1);
        }
    }


    public Vector3 GetReflectDirection(GameObject bounceSurface, out RaycastHit hit)
    {
        // Sweeps from 10 units behind the projectile for 11 units, ending 1 unit past it, with a
        // radius equal to the collider's bounds width on x.
        var direction = GetComponent<DirectionalMovementTiming>().Direction.Value.normalized;
        var inverse = -direction; //negate for future use
        var fullDistance = transform.position - (10 * direction);

        RaycastHit[] sphereCast = Physics.SphereCastAll(new Ray(fullDistance, direction), GetComponent<Collider>().bounds.size.x, (10 + 1));

        //raycast to figure out exact collision point
        hit = sphereCast.Where(rh => rh.collider.gameObject == bounceSurface).OrderBy(rh => rh.distance).FirstOrDefault();


        //reflect should be the opposite direction away from the collider
        var reflect = inverse;

        // Returns the reversed travel direction; hit only gives the effect position and stays
        // default if the sweep missed the surface.
        return reflect;
    }

    public Vector3 GetBounceDirection(GameObject bounceSurface, out RaycastHit hit)
    {
        var direction = GetComponent<DirectionalMovementTiming>().Direction.Value.normalized;
        var fullDistance = transform.position - (10 * direction);

        RaycastHit[] sphereCast = Physics.SphereCastAll(new Ray(fullDistance, direction), GetComponent<Collider>().bounds.size.x, (10 + 1));

        //raycast to figure out exact collision point
        hit = sphereCast.Where(rh => rh.collider.gameObject == bounceSurface).OrderBy(rh => rh.distance).FirstOrDefault();

        // Mirrors the travel direction about the nearest swept normal. If the sweep missed, the
        // normal is zero and the direction comes back unchanged.
        var reflect = Vector3.Reflect(direction, hit.normal);

        return reflect;
    }

    public void SpawnActionOnEnd()
    {
        SpawnActionOnEnd(false);
    }

    /// <summary>
    /// Casts ActionOnEnd from the current position with the travel or bounced direction,
    /// DamageOverride and this projectile's team; returns early without DirectionalMovementTiming
    /// or an owner.
    /// </summary>
    public void SpawnActionOnEnd(bool bounce, GameObject bounceSurface = null)
    {
        //ignore if the object is not active
        if (!GetComponent<DirectionalMovementTiming>()) return;

        Vector3 direction;

        if (bounce)
        {
            RaycastHit hit;
            direction = GetBounceDirection(bounceSurface, out hit);
        }
        else
        {
            direction = GetComponent<DirectionalMovementTiming>().Direction.Value;
        }
        
        if (ActionInfo.ActionOnEnd != null)
        {
            if (ActorAttributes == null) return;

            var player = ActorAttributes.GetComponent<Actor>();

            StaticFunctions.ExecuteCast(ActionInfo.ActionOnEnd, ActorAttributes, null,
                direction, DamageOverride, transform.position, ActionIndex, this, true, GetComponent<Attributes>().Team.Value);
        }
    }
}
