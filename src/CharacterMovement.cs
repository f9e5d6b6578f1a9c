/*
 * Moves an actor. Whoever owns a player's actor drives it along ChosenDirection (FakeDirection when
 * a FakePlayer plays it) at the Speed attribute while MovementEnabled and not Rooted, turns the body
 * toward its way and the turret toward the mouse, and publishes both through PositionSync and
 * RotationSync. An active BlackHoleIntensity pulls an owned actor toward its BlackHoleOrigin.
 * A beckon (TanxContext.ExecuteBeckon) is carried out by the server: the actor goes from
 * OverrideStartPos to OverrideEndPos at OverrideSpeed, then its movement is given back.
 * ActivateSMR shows the skinned meshes and hides their static copies (DeactivateSMR the reverse).
 * An unparented turret turns on its own and follows the body until it is reparented.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using PELDADOR.Networking2;

public class CharacterMovement : NetworkBehaviour
{
    public NFBool MovementEnabled;
    public NFVector3 ChosenDirection;
    public NFBool AIMoving;

    public GameInputManager InputManager { get; set; }

    public Transform turret;
    public Transform thruster;
    public Animator Animator;
    public ParticleSystem[] Treads;

    public List<GameObject> SkinnedMeshOrig;
    public List<GameObject> SkinnedMeshFake;

    [HideInInspector] public bool OverrideDestination;
    [HideInInspector] public Vector3 OverrideStartPos;
    [HideInInspector] public Vector3 OverrideEndPos;
    [HideInInspector] public float OverrideStep;
    [HideInInspector] public GameObject OverrideEffect;
    public float OverrideSpeed = 15f;

    public float TurnSpeed = 10f;

    [HideInInspector] public Vector3 FakeDirection;

    // The way the actor moved over the last frame (zero when it stood still)
    public Vector3 Direction { get; private set; }

    Vector3 lastPosition;
    Quaternion bodyRotation;
    Transform turretParent;
    Vector3 turretOffset;
    bool turretUnparented;

    void Start()
    {
        lastPosition = transform.position;
        bodyRotation = transform.rotation;
    }

    void Update()
    {
        Vector3 moved = transform.position - lastPosition;
        moved.y = 0;
        lastPosition = transform.position;
        Direction = moved.magnitude > 0.0001f ? moved.normalized : Vector3.zero;

        Actor actor = GetComponent<Actor>();
        Attributes attributes = GetComponent<Attributes>();
        if (!actor || !attributes || Context == null)
        {
            return;
        }

        UpdateTreads(actor.AI.Value ? AIMoving.Value : Direction != Vector3.zero);

        if (IsServer && OverrideDestination)
        {
            ProcessOverride(attributes);
        }

        if (!actor.Owned || attributes.Died.Value)
        {
            return;
        }

        Vector3 step = Vector3.zero;
        if (!actor.AI.Value && MovementEnabled.Value && attributes.GetAttributeValue(CharacterAttribute.Rooted) <= 0)
        {
            Vector3 direction = GetComponent<FakePlayer>() ? FakeDirection : ChosenDirection.Value;
            direction.y = 0;
            if (direction != Vector3.zero)
            {
                direction = direction.normalized;
                step = direction * attributes.GetAttributeValue(CharacterAttribute.Speed) * Time.deltaTime;
                bodyRotation = Quaternion.Lerp(bodyRotation, Quaternion.LookRotation(direction), Time.deltaTime * TurnSpeed);
            }
        }

        float blackHoleIntensity = attributes.GetAttributeValue(CharacterAttribute.BlackHoleIntensity);
        if (blackHoleIntensity > 0)
        {
            Vector3 toOrigin = actor.BlackHoleOrigin.Value - transform.position;
            toOrigin.y = 0;
            float pull = blackHoleIntensity * Time.deltaTime;
            step += toOrigin.magnitude > pull ? toOrigin.normalized * pull : toOrigin;
        }

        if (step != Vector3.zero && !OverrideDestination)
        {
            MoveTo(transform.position + step);
        }

        if (!actor.AI.Value)
        {
            transform.rotation = bodyRotation;
            if (GetComponent<RotationSync>())
            {
                GetComponent<RotationSync>().FloatRotation = bodyRotation.eulerAngles.y;
            }
            AimTurret();
        }
    }

    void LateUpdate()
    {
        if (turretUnparented && turret)
        {
            turret.position = transform.position + transform.rotation * turretOffset;
        }
    }

    void MoveTo(Vector3 position)
    {
        transform.position = new Vector3(position.x, transform.position.y, position.z);
        if (GetComponent<PositionSync>())
        {
            GetComponent<PositionSync>().Vector3Position = transform.position;
        }
        NavMeshAgent agent = GetComponent<NavMeshAgent>();
        if (agent && agent.enabled)
        {
            agent.Warp(transform.position);
        }
    }

    void ProcessOverride(Attributes attributes)
    {
        float distance = Vector3.Distance(OverrideStartPos, OverrideEndPos);
        OverrideStep = distance > 0 ? OverrideStep + Time.deltaTime * OverrideSpeed / distance : 1f;
        MoveTo(Vector3.Lerp(OverrideStartPos, OverrideEndPos, OverrideStep));

        if (OverrideStep >= 1f)
        {
            OverrideDestination = false;
            if (OverrideEffect)
            {
                OverrideEffect.GetComponent<DestroyAfterDuration>().SetTimer(0, false);
                OverrideEffect = null;
            }
            if (!attributes.Died.Value)
            {
                MovementEnabled.Value = true;
            }
        }
    }

    void AimTurret()
    {
        if (!turret || !InputManager || GetComponent<FakePlayer>())
        {
            return;
        }
        Vector3 aim = GameInputManager.GetGroundedMousePoint(InputManager.GameCamera) - turret.position;
        aim.y = 0;
        if (aim == Vector3.zero)
        {
            return;
        }
        turret.rotation = Quaternion.LookRotation(aim);
        if (turret.GetComponent<RotationSync>())
        {
            turret.GetComponent<RotationSync>().FloatRotation = turret.rotation.eulerAngles.y;
        }
    }

    void UpdateTreads(bool moving)
    {
        if (Treads == null)
        {
            return;
        }
        foreach (ParticleSystem tread in Treads)
        {
            if (tread && moving && !tread.isPlaying)
            {
                tread.Play();
            }
            else if (tread && !moving && tread.isPlaying)
            {
                tread.Stop();
            }
        }
    }

    public void ActivateSMR()
    {
        SetActive(SkinnedMeshOrig, true);
        SetActive(SkinnedMeshFake, false);
    }

    public void DeactivateSMR()
    {
        SetActive(SkinnedMeshOrig, false);
        SetActive(SkinnedMeshFake, true);
    }

    static void SetActive(List<GameObject> objects, bool active)
    {
        if (objects == null)
        {
            return;
        }
        foreach (GameObject go in objects)
        {
            if (go)
            {
                go.SetActive(active);
            }
        }
    }

    public void UnparentTurret()
    {
        if (!turret || turretUnparented)
        {
            return;
        }
        turretParent = turret.parent;
        turretOffset = Quaternion.Inverse(transform.rotation) * (turret.position - transform.position);
        turret.parent = null;
        turretUnparented = true;
    }

    public void ReparentTurret()
    {
        if (!turret || !turretUnparented)
        {
            return;
        }
        turret.SetParent(turretParent ? turretParent : transform);
        turretUnparented = false;
    }
}
