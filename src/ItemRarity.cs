/// <summary>
/// ItemRarity defines the rarity of the item.
/// </summary>
public enum ItemRarity {
    Basic,
    Rare,
    Unique,
    Epic,
    Legendary
}
