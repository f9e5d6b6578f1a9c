/*
 * A pickup lying on the map. A dropped one first slides DropDistance along DropDirection. It stays
 * GlobalSettings.ConsumableDuration seconds (blinking for the last BlinkTime), then goes. When a
 * living player's actor touches it the server applies its effects to that actor (attribute effects
 * for EffectDuration seconds, consumable effects at once), gives its Credits to every player, counts
 * the pickup in the Steam stats, shows the pickup effect in EffectColor and removes it.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class ConsumableItem : NetworkBehaviour
{
    public TanxContext TanxContext;

    public ItemRarity Rarity;
    public bool CanDescend = true;
    public Color EffectColor = Color.white;

    public ObjectEffects Effects = new ObjectEffects();
    public float EffectDuration = 10f;
    public int Credits;

    [HideInInspector] public Vector3 DropDirection;
    public float DropDistance = 2f;
    public float DropTime = 0.5f;

    float spawnTime;
    Vector3 spawnPosition;
    bool pickedUp;

    void Start()
    {
        spawnTime = Time.time;
        spawnPosition = transform.position;
    }

    void Update()
    {
        float age = Time.time - spawnTime;

        if (DropDirection != Vector3.zero)
        {
            transform.position = spawnPosition + DropDirection.normalized * DropDistance * Mathf.Clamp01(age / DropTime);
        }

        float duration = GlobalSettings.Instance.ConsumableDuration;
        if (duration <= 0)
        {
            return;
        }
        float timeLeft = duration - age;
        bool visible = timeLeft > GlobalSettings.Instance.BlinkTime || Mathf.FloorToInt(timeLeft * 8f) % 2 == 0;
        foreach (Renderer rend in GetComponentsInChildren<Renderer>())
        {
            rend.enabled = visible;
        }
        if (timeLeft <= 0 && IsServer && !pickedUp)
        {
            pickedUp = true;
            RemovePickup();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!IsServer || pickedUp)
        {
            return;
        }
        Actor actor = other.GetComponentInParent<Actor>();
        if (actor == null || actor.AI.Value || actor.GetComponent<Attributes>().Died.Value)
        {
            return;
        }
        PickUp(actor);
    }

    public void PickUp(Actor actor)
    {
        pickedUp = true;
        Attributes attributes = actor.GetComponent<Attributes>();

        foreach (AttributeEffect effect in Effects.attributeEffects ?? new AttributeEffect[0])
        {
            effect.duration = EffectDuration;
            attributes.Effects.Add(TanxContext.CreateAttributeEffectInstance(effect));
        }
        foreach (ConsumableEffect effect in Effects.consumableEffects ?? new ConsumableEffect[0])
        {
            attributes.AdjustConsumable(effect.consumableAttribute, effect.amount, effect.effectMethod);
        }

        if (Credits > 0)
        {
            TanxContext.tanxController.GiveCreditsToAll(Credits);
            TanxContext.CreditDisplayViewer(transform.position, Credits);
            TanxContext.SendPickupCreditIncrement(Credits);
        }
        TanxContext.SendSteamStatChange(actor, "Pickups", 1);

        if (PrefabHolder.instance.CheckVisualIntegrity(GlobalSettings.Instance.PickupEffectName))
        {
            TanxContext.CreatePickupEffect(transform.position, GlobalSettings.Instance.PickupEffectName, this);
        }
        RemovePickup();
    }

    void RemovePickup()
    {
        TanxContext.SpawnedObjects.Remove(gameObject);
        Remove();
    }
}
