/*
 * AI avatar asset that adds to AvatarBase: cores, behaviour, per-action reload and cooldown
 * modifiers, navigation area, aim tolerance, flamer range and teleport timing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "defaultAvatarAI")]
public class AvatarAI : AvatarBase {

    [Header("AI Specific Settings")]
    public CoreAiSet[] Cores;

    public AIBehaviour AIBehaviour;

    public float[] ActionReloadModifiers;
    public float[] ActionCooldownModifiers;

    public NavMeshAreaType NavMeshType;

    public float AimErrorAllowance = 10;

    public float FlamerRange = 4.5f;

    public bool UseTeleportBeacons;
    public float TeleportInterval = 15;
}
