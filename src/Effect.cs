/*
 * Serializable settings for one action effect: which targets and collision materials it hits, its
 * visual prefab, spawn spot and sound, chance, charge and proximity multipliers, the attribute
 * effects it removes, and teleport and knockback distances.
 */
using System;
using UnityEngine;

[Serializable]
public class Effect {
	[Header("General")]
    public EffectedTarget[] targets;
	public CollisionMaterial[] effectedMaterials;
	public ObjectEffects effects;

	[Header ("Area Effect")]
	public bool isProximityEffect;
	public bool applyOnBlast;

	[Header ("Effects")]
	public string visualPrefabName;
	public SpawnLocation visualEffectPos;
	public string soundEffectName;

	[Header ("Multipliers")]
	public float chanceValue;
	public EnhancementMod[] chanceMods;
	public EnhancementMod[] chargeMods;

	public ProximityEffectType proximityType;
	public float proximityLimit;
	public EnhancementMod[] proximityMods;

	[Header ("Effect Removal")]
	public CharacterAttribute[] attributeEffectsToRemove;

	[Header ("Special")]
	public bool teleportToCaster;
	public float teleportDistance;
	public float knockbackDistance;
}
