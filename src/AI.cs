using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AI : MonoBehaviour
{
    public TanxController TanxController { get; set; }

    public AvatarAI Avatar;
    
    public bool ready;
    public GameObject TargetVisual;
    public float NextHorizontalChange;
    public float NextVerticalChange;
    public float HorizontalDirection = 1f;
    public float VerticalDirection = 1f;
    RaycastHit[] rayCollisions = new RaycastHit[200];
    public bool InCloseCombat;
    public bool WaitingForStop;
    private void Start()
    {
        GetComponent<CollisionMaterials>().ProcessStartingCollisionMaterials();

        path = new NavMeshPath();

        nextBeaconTeleport = Time.time + Avatar.TeleportInterval;

        foreach (ActionInfo action in GetComponent<Actor>().Actions)
        {
            if (action.LaserLength > 0)
            {
                Avatar.FlamerRange = action.LaserLength;
                break;
            }
        }

        GetComponent<Actor>().isFlyer.Value = Avatar.NavMeshType == NavMeshAreaType.Flyer;
        
        foreach (Collider coll in TanxController.CurrentMapObjects)
        {
            Physics.IgnoreCollision(GetComponentInChildren<Collider>(), coll);
        }
    }
    
    public Actor Summoner;
    public float nextBeaconTeleport;
    public int currentTeleportBeaconIndex;

    private void Update()
    {
        AfterPhysics();

        if (Summoner)
        {
            Attributes attributes = GetComponent<Attributes>();
            Attributes summonerAttributes = Summoner.GetComponent<Attributes>();

            if (!attributes.IsDead)
            {
                if (Time.time > GetComponent<Actor>().SummonExpiration.Value || summonerAttributes.IsDead)
                {
                    attributes.LastHitDir = Vector3.zero;
                    attributes.LastHitIntensity = 0f;
                    attributes.AdjustConsumable(CharacterAttribute.Health, -100f, ConsumableEffectMethod.PercentageOfMax);
                }
            }
        }

        if (Avatar.UseTeleportBeacons && !GetComponent<Attributes>().IsDead)
        {
            if (Time.time > nextBeaconTeleport)
            {
                ExecuteBeaconTeleport();
            }
        }
    }

    void AfterPhysics()
    {
        if (!GetComponent<CharacterMovement>().OverrideDestination)
        {
            GetComponent<PositionSync>().Vector3Position = new Vector3(transform.position.x, 0, transform.position.z);
            GetComponent<RotationSync>().FloatRotation = transform.rotation.eulerAngles.y;
        }
    }
    NavMeshPath path;

    private void FixedUpdate()
    {
        if (GlobalSettings.Instance.DisableAI) return;

        if (ready)
        {
            AIUpdate();
        }
    }

    AIBehaviourChain CurrentBehaviourChain
    {
        get;
        set;
    }
    AIMovement CurrentMovement
    {
        get
        {
            int index = CurrentMovementIndex % CurrentBehaviourChain.movementChain.movements.Count;
            return CurrentBehaviourChain.movementChain.movements[index];
        }
    }
    int CurrentMovementIndex
    {
        get;
        set;
    }
    float NextBehaviourChange
    {
        get;
        set;
    }
    Vector3 BehaviourDestination
    {
        get;
        set;
    }
    float BehaviourSpeedMultiplier
    {
        get;
        set;
    }
    void AIUpdate()
    {
        Actor actor = GetComponent<Actor>();
        Attributes attributes = GetComponent<Attributes>();

        if (!actor.IsServer)
        {
            return;
        }
        
        if (GetComponent<NavMeshAgent>() == null)
        {
            gameObject.AddComponent<NavMeshAgent>();

            if (Avatar.NavMeshType == NavMeshAreaType.Ground)
            {
                GetComponent<NavMeshAgent>().areaMask = 1 << NavMesh.GetAreaFromName("Ground");
            }
            else if (Avatar.NavMeshType == NavMeshAreaType.Flyer)
            {
                GetComponent<NavMeshAgent>().areaMask = (1 << NavMesh.GetAreaFromName("Ground")) | (1 << NavMesh.GetAreaFromName("Flyer"));
            }
        }

        NavMeshAgent agent = GetComponent<NavMeshAgent>();
        Vector3 aimVector = Vector3.right;

        NF<Actor> closest = TanxController.tanxContext.AllPlayerObjects.Where(po => po.Value && po.Value.GetComponent<Attributes>().Team.Value != GetComponent<Attributes>().Team.Value && po.Value.GetComponent<Actor>() != null && po.Value.GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.Health) > 0).OrderBy(go => (go.Value.transform.position - transform.position).sqrMagnitude).FirstOrDefault();

        if (closest == null || WaitingForStop)
        {
            agent.isStopped = true;
            return;
        }

        Actor target = closest.Value;

        if (target == null)
        {
            agent.isStopped = true;
            return;
        }

        AIBehaviour ourBehaviour = ((AvatarAI)actor.Avatar).AIBehaviour;

        if (ourBehaviour == null)
        {
            ourBehaviour = GlobalSettings.Instance.DefaultAIBehaviour;
        }

        if (CurrentBehaviourChain == null)
        {
            CurrentBehaviourChain = ourBehaviour.behaviourChains.First();
        }

        foreach (AIBehaviourChain behaviourChain in ourBehaviour.behaviourChains)
        {
            bool behaviourChainValid = true;

            if (behaviourChain.conditions == null)
            {
                behaviourChain.conditions = new List<AICondition>();
            }

            foreach (AICondition condition in behaviourChain.conditions)
            {
                if (condition is ChargeCondition)
                {
                    ChargeCondition c = (ChargeCondition)condition;
                    var chargesLeft = actor.ChargesLeft;

                    if (!Comparisons.Compare(chargesLeft, c.comparisonOperator, c.chargeRatio))
                    {
                        behaviourChainValid = false;
                        break;
                    }
                }
                if (condition is RangeCondition)
                {
                    RangeCondition c = (RangeCondition)condition;
                    var dist = ((target.transform.position - transform.position).magnitude);

                    if (!Comparisons.Compare(dist, c.comparisonOperator, c.range))
                    {
                        behaviourChainValid = false;
                        break;
                    }
                }
            }

            if (behaviourChainValid)
            {
                if (CurrentBehaviourChain != behaviourChain)
                {
                    CurrentMovementIndex = 0;
                }

                CurrentBehaviourChain = behaviourChain;
                break;
            }
        }

        Transform turret = GetComponent<CharacterMovement>().turret;

        if (turret && target)
        {
            if (!turret.GetComponent<RotationSync>())
            {
                Debug.LogError(gameObject.name + " doesn't have RotationSync on the it's turret!");
            }

            if (GetComponent<Attributes>().IsServer)
            {
                turret.rotation =
                Quaternion.Euler(new Vector3(0, Quaternion.Lerp(turret.transform.rotation, Quaternion.LookRotation(new Vector3(target.transform.position.x, 0.5f, target.transform.position.z) - turret.transform.position), Time.deltaTime * 6.0f).eulerAngles.y, 0));
            }
            
            turret.GetComponent<RotationSync>().FloatRotation =
                Quaternion.Lerp(turret.transform.rotation, Quaternion.LookRotation(new Vector3(target.transform.position.x, 0.5f, target.transform.position.z) - turret.transform.position), Time.deltaTime * 6.0f).eulerAngles.y;
        }

        Vector3 destination = target.transform.position;

        int hits = Physics.SphereCastNonAlloc(new Ray(transform.position, target.transform.position - transform.position), 0.5f, rayCollisions, aimVector.magnitude);
        bool blockedByMap = false;

        for (int i = 0; i < hits; ++i)
        {
            RaycastHit hit = rayCollisions[i];
            if (hit.collider.gameObject != null)
            {
                CollisionMaterials cm = hit.collider.gameObject.GetComponent<CollisionMaterials>();

                if (cm != null)
                {
                    if (cm.Materials.Any(m => m.name == "mapCollisionMaterial"))
                    {
                        blockedByMap = true;
                        break;
                    }
                }
            }
        }

        bool shouldHold = false;
        for (int i = 0; i < actor.Actions.Count; ++i)
        {
            ActionSlot slot = actor.ActionSlots[i].Value;
            ActionInfo action = actor.Actions[i];

            if (action.FlamerMechanics)
            {
                if (slot.Expending.Value || actor.ShotsRemaining[i] >= action.ClipSize)
                {
                    shouldHold = true;
                    break;
                }
            }
        }
        
        if (shouldHold)
        {
            agent.speed = attributes.GetAttributeValue(CharacterAttribute.Speed);

            if (attributes.GetAttributeValue(CharacterAttribute.Rooted) > 0)
            {
                agent.isStopped = true;
            }
            else
            {
                if (!InCloseCombat)
                {
                    agent.isStopped = false;

                    for (int i = 0; i < actor.Actions.Count; ++i)
                    {
                        if (actor.ShotsRemaining[i] == actor.Actions[i].ClipSize)
                        {
                            InCloseCombat = true;
                            break;
                        }
                    }
                }

                if (InCloseCombat)
                {
                    if (Vector3.Distance(transform.position, target.transform.position) < Avatar.FlamerRange && !blockedByMap)
                    {
                        agent.isStopped = true;
                        for (int i = 0; i < actor.Actions.Count; ++i)
                        {
                            if (actor.Actions[i].FlamerMechanics && actor.ShotsRemaining[i] == actor.Actions[i].ClipSize && !actor.ActionSlots[i].Value.Expending.Value)
                            {
                                actor.ActionSlots[i].Value.Expending.Value = true;
                                actor.Act(i, null, target.transform.position - actor.GetNextFirePos(), Avatar.Cores[i].Damage);
                            }
                        }
                    }
                    else
                    {
                        agent.isStopped = false;
                        agent.destination = target.transform.position;

                        for (int i = 0; i < actor.Actions.Count; ++i)
                        {
                            if (!actor.Actions[i].FlamerMechanics && actor.CanAct(i))
                            {
                                Vector3 aimVec = target.transform.position - actor.GetNextFirePos();
                                aimVec = new Vector3(aimVec.x, 0, aimVec.z);

                                aimVec = Quaternion.AngleAxis(Random.Range(-Avatar.AimErrorAllowance, Avatar.AimErrorAllowance), Vector3.up) * aimVec;

                                actor.Act(i, null, aimVec, Avatar.Cores[i].Damage);
                            }
                        }
                    }

                    for (int i = 0; i < actor.Actions.Count; ++i)
                    {
                        if (actor.Actions[i].FlamerMechanics)
                        {
                            if (actor.ShotsRemaining[i] <= 0)
                            {
                                actor.ActionSlots[i].Value.Expending.Value = false;
                                TanxController.tanxContext.RemoveFromObjectList(TanxController.tanxContext.FlamerObjects, actor, i);
                            }
                        }
                    }

                    InCloseCombat = actor.ActionSlots.Where(slot => slot.Value.Expending.Value).Any();

                    return;
                }
            }
        }

        if (attributes.GetAttributeValue(CharacterAttribute.Rooted) > 0)
        {
            agent.isStopped = true;
        }
        else
        {
            agent.speed = attributes.GetAttributeValue(CharacterAttribute.Speed);

            if (!shouldHold)
            {
                if (NextBehaviourChange < Time.time)
                {
                    if (CurrentBehaviourChain.randomizeMovementChain)
                    {
                        CurrentMovementIndex = Random.Range(0, CurrentBehaviourChain.movementChain.movements.Count);
                    }

                    NextBehaviourChange = Time.time + CurrentMovement.duration;

                    Vector3 targetVector = target.transform.position - transform.position;

                    Vector3 behaviourDestination = Rotate(targetVector, CurrentMovement.degreesFromTarget);
                    BehaviourDestination = transform.position + behaviourDestination;
                    BehaviourSpeedMultiplier = CurrentMovement.speedMutliplier;
                    CurrentMovementIndex++;
                }

                destination = BehaviourDestination;
                agent.speed = agent.speed * BehaviourSpeedMultiplier;
            }

            if (!NavMesh.CalculatePath(transform.position, destination, NavMesh.AllAreas, path))
            {
                destination = target.transform.position;
                NavMesh.CalculatePath(transform.position, destination, NavMesh.AllAreas, path);
            }

            agent.SetPath(path);

            agent.isStopped = false;
        }

        if (blockedByMap)
        {
            return;
        }

        float distance = Vector3.Distance(target.transform.position, transform.position);

        for (int i = 0; i < actor.Actions.Count; ++i)
        {
            ActionInfo action = actor.Actions[i];

            if (!action.FlamerMechanics)
            {
                if (action.UsableRange >= distance)
                {
                    if (actor.CanAct(i))
                    {
                        if (action.RequiresStopping)
                        {
                            StartCoroutine(WaitForStopThenAct(i, target.transform.position, Avatar.Cores[i].Damage));
                            return;
                        }

                        Vector3 aimVec = target.transform.position - actor.GetNextFirePos();
                        aimVec = new Vector3(aimVec.x, 0, aimVec.z);

                        aimVec = Quaternion.AngleAxis(Random.Range(-Avatar.AimErrorAllowance, Avatar.AimErrorAllowance), Vector3.up) * aimVec;

                        actor.Act(i, null, aimVec, Avatar.Cores[i].Damage);
                    }
                }
            }
        }
    }

    IEnumerator WaitForStopThenAct(int actionIndex, Vector3 targetPos, float damageOverride = 0)
    {
        var agent = GetComponent<NavMeshAgent>();
        var actor = GetComponent<Actor>();

        WaitingForStop = true;

        while (agent.velocity != Vector3.zero)
        {
            yield return new WaitForEndOfFrame();
        }

        Vector3 aimVec = targetPos - actor.GetNextFirePos();
        aimVec = new Vector3(aimVec.x, 0, aimVec.z);

        aimVec = Quaternion.AngleAxis(Random.Range(-Avatar.AimErrorAllowance, Avatar.AimErrorAllowance), Vector3.up) * aimVec;

        GetComponent<Actor>().Act(actionIndex, null, aimVec, Avatar.Cores[actionIndex].Damage);

        WaitingForStop = false;
    }

    private Vector3 Rotate(Vector3 input, float angle)
    {
        angle = angle / 360 * 2 * Mathf.PI;
        return new Vector3
        (
            input.x * Mathf.Cos(angle) - input.z * Mathf.Sin(angle),
            0,
            input.x * Mathf.Sin(angle) + input.z * Mathf.Cos(angle)
        );
    }
    
    public void ExecuteBeaconTeleport()
    {
        nextBeaconTeleport = Time.time + Avatar.TeleportInterval;

        List<Transform> beaconTargets = new List<Transform>();

        for (int i = 0; i < TanxController.map.teleportBeacons.Length; ++i)
        {
            if (i != currentTeleportBeaconIndex)
            {
                beaconTargets.Add(TanxController.map.teleportBeacons[i]);
            }
        }

        Transform beacon = beaconTargets[Random.Range(0, beaconTargets.Count)];
        currentTeleportBeaconIndex = System.Array.IndexOf(TanxController.map.teleportBeacons, beacon);

        TanxController.tanxContext.CreateVisualEffect(transform.position, "Teleport Effect", 0f);

        GetComponent<NavMeshAgent>().Warp(beacon.position);
        GetComponent<PositionSync>().Vector3Position = beacon.position;

        TanxController.tanxContext.CreateVisualEffect(transform.position, "Teleport Effect", 0f);
    }
}
