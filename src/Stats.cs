/// <summary>
/// Stats defines the statistics that are tracked.
/// </summary>
public enum Stats {
    DamageDealt,
    DamageRecieved,
    Kills,
    BulletsFired,
    BulletsHit,
    BulletsFiredAgainst,
    BulletsHitAgainst
}
