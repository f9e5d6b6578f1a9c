/*
 * Repeatedly applies an action to enemy actors inside a trigger area. Start hooks
 * AddEffectedPlayer and RemoveEffectedPlayer to the ColliderController enter and exit events.
 * These keep actorsInRange and the visuals spawned on each actor in actorVisualSets. After a short
 * activation delay, Update drops destroyed or dead actors. Every interval seconds it runs
 * ExecutePerformAction on each tracked actor, or only on the closest, and can require an unblocked
 * line of sight from the owner. Visuals made for an actor are ended when that actor leaves or
 * dies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(ColliderController))]
public class EffectOverTimeController : MonoBehaviour
{
    public List<Effect> effects = new List<Effect>();
    public ActionInfo actionInfo;
	/// <summary>
	/// Passed unchanged to ExecutePerformAction on every tick, together with DamageOverride.
	/// </summary>
	public float damageMod = 1f;	
    /// <summary>
    /// Seconds between ticks; the first tick comes interval seconds after Start, for example 3
    /// seconds with the default.
    /// </summary>
    public float interval = 3f;
   
    /// <summary>
    /// When set, a target is skipped for a tick if map or boundary geometry lies between the owner
    /// and the target.
    /// </summary>
    public bool needsSight;

    public List<Actor> actorsInRange = new List<Actor>();

    /// <summary>
    /// Absolute Time.time after which the next tick fires; each tick pushes it forward by interval.
    /// </summary>
    private float nextTick;
    /// <summary>
    /// Seconds after Start before activated is set; until then Update only follows the owner.
    /// </summary>
    private float delay = 0.25f;

    public bool isUltimate;
    public bool hasOwner;
    public Transform ownerTransform;
    public bool CanGenerate = true;
    public bool followsOwner;
    /// <summary>
    /// When set, each tick affects only the living enemy nearest to the owner's position.
    /// </summary>
    public bool OnlyEffectClosest = false;

    /// <summary>
    /// Cleared once it fires so the destroy timer is set only a single time.
    /// </summary>
    public bool RemoveOnCasterDeath = false;

    /// <summary>
    /// Pairs one actor with the visual effect objects spawned on it, so they can be ended when the
    /// actor leaves or dies.
    /// </summary>
    public class ActorVisualSet
    {
        public Actor actor;
        public List<GameObject> visuals;
    }
    public List<ActorVisualSet> actorVisualSets;

    /// <summary>
    /// Not read by any of the methods here; team checks compare live Attributes.Team values
    /// instead.
    /// </summary>
    public int teamIndex;

    private bool activated;

    public float DamageOverride = 0;

    void Start()
    {
        actorVisualSets = new List<ActorVisualSet>();

        ColliderController cc = GetComponent<ColliderController>();
        // Enter and exit events drive the in-range list; OnDestroy removes both handlers again.
        cc.Collided += AddEffectedPlayer;
        cc.Exited += RemoveEffectedPlayer;
        nextTick = Time.time + interval;
        StartCoroutine(WaitThenActivate());

        // A kinematic body is not moved by forces or gravity, so the area only moves when Update
        // copies the owner's position.
        if (GetComponent<Rigidbody>()) {
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    IEnumerator WaitThenActivate() {
        yield return new WaitForSeconds(delay);
        activated = true;
    }

    /// <summary>
    /// Finds the set for this actor and sets each visual's DestroyAfterDuration timer to zero, then
    /// drops the set; visuals without that component are left as they are.
    /// </summary>
    public void RemoveActorVisuals(Actor actor) {
        for (int i = 0; i < actorVisualSets.Count; i ++) {
           
            ActorVisualSet current = actorVisualSets[i];
            
            if (current.actor == actor) {
                for (int j = 0; j < current.visuals.Count; j ++) {
                    GameObject visual = current.visuals[j];

                    if (visual.GetComponent<DestroyAfterDuration>()) {
                        visual.GetComponent<DestroyAfterDuration>().SetTimer(0f, false);
                    }
                }
                actorVisualSets.Remove(current);
            }
            
        }
    }

    /// <summary>
    /// Ignores colliders with no Actor in their parents, the owner's own collider, actors on the
    /// owner's team and actors already tracked. It then spawns one visual per effect that has a
    /// valid prefab.
    /// </summary>
    public void AddEffectedPlayer(Collider collider) {
        Actor actor = collider.gameObject.GetComponentInParent<Actor>();

        if (!actor || ownerTransform == collider.transform) {
            return;
        }

        // Team is read from the Attributes on the owner or its parents, so an owner whose
        // Attributes sits higher in the hierarchy still counts.
        if (actor.GetComponent<Attributes>().Team.Value == ownerTransform.GetComponentInParent<Attributes>().Team.Value) {
            return;
        }

        for (int i = 0; i < actorsInRange.Count; i ++) {
            if (actorsInRange[i] == actor) return;
        }

        Attributes attributes = actor.GetComponent<Attributes>();
        Transform actorTransform = actor.transform;

        ActorVisualSet avs = new ActorVisualSet();
        avs.actor = actor;
        avs.visuals = new List<GameObject>();

        foreach (Effect effect in actionInfo.Effects) {
            // Effects whose prefab name fails CheckVisualIntegrity get no visual at all.
            if (PrefabHolder.instance.CheckVisualIntegrity(effect.visualPrefabName)) {
                // MESH VISUAL EFFECT
                if (effect.visualEffectPos == SpawnLocation.Mesh) {
                    // BUILD A LIST OF RENDERERS TO SPAWN VISUALS ON
                    List<Renderer> rendererList = new List<Renderer>();

                    // ADD ALL RENDERERS
                    rendererList.AddRange(actor.transform.GetComponentsInChildren<Renderer>());

                     // ADD TURRET RENDERERS
                    if (!actor.AI.Value) {
                        // Actors that are not AI also have a separate turret, and its renderers
                        // get visuals too.
                        rendererList.AddRange(actor.GetComponent<CharacterMovement>().turret.GetComponentsInChildren<Renderer>());
                    }

                    // ADD VISUALS FOR ALL MESH RENDERERS
                    foreach (Renderer r in rendererList.ToList().Where(rend => rend is MeshRenderer || rend is SkinnedMeshRenderer)) {
                        // Only mesh and skinned mesh renderers pass the filter above, since the
                        // size check needs a mesh to measure.
                        Mesh rMesh = null;
                        if (r is MeshRenderer) rMesh = r.GetComponent<MeshFilter>().mesh;
                        else if (r is SkinnedMeshRenderer) rMesh = (r as SkinnedMeshRenderer).sharedMesh;

                        // Renderers with a mesh volume under 10 get no visual. Larger ones pass 50
                        // times the volume as an int to CreateVisualEffect; for example, a volume
                        // of 12 gives 600.
                        float rendVol = StaticFunctions.GetVolumeOfMesh(rMesh);
                        // DONT ATTACH ON SMALL OBJECTS
                        if (rendVol >= 10) avs.visuals.Add(attributes.TanxController.tanxContext.CreateVisualEffect(actorTransform.position, effect.visualPrefabName, actorTransform.rotation.eulerAngles.y, Vector3.one, 100f, true, (int)SpawnLocation.Mesh, attributes.GetComponent<Actor>(), r.gameObject.name, (int)(50f*rendVol)));
                    }
                } else { // ALL OTHER VISUAL EFFECT TYPES
                    // Non-mesh spawn spots create one visual for the whole actor, with no renderer
                    // name and 0 for the size value.
                    avs.visuals.Add(attributes.TanxController.tanxContext.CreateVisualEffect(actorTransform.position, effect.visualPrefabName, actorTransform.rotation.eulerAngles.y, Vector3.one, 100f, true, (int)effect.visualEffectPos, attributes.GetComponent<Actor>(), "", 0));
                }
            }
        }
        
        // Both lists grow together, so every tracked actor has a visual set, which may be empty.
        actorVisualSets.Add(avs);
        actorsInRange.Add(actor);
    }

    /// <summary>
    /// Uses the same actor and owner filters as AddEffectedPlayer, but no team check. It ends the
    /// actor's visuals and removes it from actorsInRange.
    /// </summary>
    public void RemoveEffectedPlayer(Collider collider)
    {
        Actor actor = collider.gameObject.GetComponentInParent<Actor>();

        if (!actor || ownerTransform == collider.transform)
        {
            return;
        }

        for (int i = 0; i < actorsInRange.Count; i++)
        {
            if (actorsInRange[i] == actor)
            {
                RemoveActorVisuals(actor);

                actorsInRange.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Unhooks the collider events so they stop calling into this destroyed component.
    /// </summary>
    void OnDestroy() {
        ColliderController cc = GetComponent<ColliderController>();
        if (cc) {
            cc.Collided -= AddEffectedPlayer;
            cc.Exited -= RemoveEffectedPlayer;
        }
    }

    void Update()
    {
        // Follows the owner before the activation check, so the area tracks the owner during the
        // start-up delay too.
        if (followsOwner) {
            transform.position = ownerTransform.position;
        }

        if (!activated) return;

        // A caster death ends the area through its own DestroyAfterDuration timer, set to zero.
        if (RemoveOnCasterDeath && ownerTransform.GetComponent<Attributes>().IsDead) {
            GetComponent<DestroyAfterDuration>().SetTimer(0f, false);
            RemoveOnCasterDeath = false;
        }

        // Walks backward so RemoveAt does not shift entries that have not been visited yet.
        for (int i = actorsInRange.Count - 1; i >= 0; i--)
        {
            Actor a = actorsInRange[i];

            // The Unity bool test is also false for destroyed actors, so those are pruned along
            // with dead ones.
            if (!a || a.GetComponent<Attributes>().IsDead) {
                RemoveActorVisuals(a);
                actorsInRange.RemoveAt(i);

            }

        }

        Attributes ownerAttributes = null;
        // With an owner set, a destroyed owner stops all ticking; without one, ownerAttributes
        // stays null.
        if (hasOwner) {
            if (!ownerTransform) return;
            ownerAttributes = ownerTransform.GetComponent<Attributes>();
        }

        if (Time.time > nextTick)
        {
            nextTick = Time.time + interval;

            // Distances are measured from the owner, not from the area's centre, and only living
            // enemies of the owner's team are candidates.
            Actor closestActor = null;
            float curBestDistance = Mathf.Infinity;
            foreach (Actor a in actorsInRange) {
                if (a && a.GetComponent<Attributes>().Team.Value != ownerTransform.GetComponentInParent<Attributes>().Team.Value &&
                    !a.GetComponent<Attributes>().IsDead && Vector3.Distance(a.transform.position, ownerTransform.position) < curBestDistance) {
                        closestActor = a;
                        curBestDistance = Vector3.Distance(a.transform.position, ownerTransform.position);
                    }
            }

            // Only the first target hit in a tick may play the particle, and ultimate actions
            // never do.
            bool playParticle = true;

            foreach (Actor a in actorsInRange)
            {
                if (!a) {
                    continue;
                }


                if (OnlyEffectClosest && a != closestActor) {
                    continue;
                }




                    CollisionMaterials collisionMaterials = a.GetComponent<CollisionMaterials>();
                    Attributes targetAttributes = a.GetComponent<Attributes>();

                    bool isVis = true;

                    // The owner itself is never affected, even if it is in the list.
                    if (ownerAttributes != targetAttributes) {
                        if (needsSight) {
                            // Casts at a fixed height of 0.5 from owner to target; any hit that is
                            // not the target, carries map or boundary collision material and is
                            // not a projectile blocks sight.
                            Vector3 castStart = new Vector3(ownerTransform.position.x, .5f, ownerTransform.position.z);
                            Vector3 castEnd = new Vector3(a.transform.position.x, .5f, a.transform.position.z);

                            foreach (RaycastHit rch in Physics.RaycastAll(new Ray(castStart, castEnd - castStart), Vector3.Distance(castStart, castEnd))) {
                                if (rch.collider.gameObject != a.gameObject) {
                                    CollisionMaterials collMat = rch.collider.gameObject.GetComponentInParent<CollisionMaterials>();
                                    if (collMat && !rch.collider.gameObject.GetComponent<Projectile>()) {
                                        if (collMat.Materials.Where(c => c.name == "boundaryCollisionMaterial" || c.name == "mapCollisionMaterial").Any()) {
                                            isVis = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (!needsSight || isVis) {
                            
                            // Source position is this area's position; the second argument is
                            // passed as null.
                            StaticFunctions.ExecutePerformAction(actionInfo, null, ownerAttributes, targetAttributes, damageMod, DamageOverride, transform.position, playParticle && !actionInfo.IsUltimate);
                            playParticle = false;
                        }
                    }
                }
            
        }
    }
}
