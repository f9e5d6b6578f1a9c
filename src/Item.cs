/*
 * Defines the item data asset and two serializable tables of percentages. An Item carries an id,
 * rarity names and rarities, extra info text, and flags that keep it out of the store or out of
 * loot. The chance sets hold values from 0 to 100 for counts one to five and for four rarity
 * tiers; nothing here requires them to add up to 100.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Item : ScriptableObject
{
    [Header("Item Settings")]
    public string Guid;
    public string[] RarityNames;
    public List<ItemRarity> Rarities;
    public string SpecialInfo;

    [Header("Loot Settings")]
    public bool RemoveFromStore;
    public bool RemoveFromLoot;
}


//Random Chance Classes

[Serializable]
public class ItemQuantityChanceSet
{
    [NotReorderable]
    [Range(0, 100)]
    public int One;
    [NotReorderable]
    [Range(0, 100)]
    public int Two;
    [NotReorderable]
    [Range(0, 100)]
    public int Three;
    [NotReorderable]
    [Range(0, 100)]
    public int Four;
    [Range(0, 100)]
    public int Five;
}

[Serializable]
public class ItemRarityChanceSet
{
    [NotReorderable]
    [Range(0, 100)]
    public int Rare;
    [NotReorderable]
    [Range(0, 100)]
    public int Unique;
    [NotReorderable]
    [Range(0, 100)]
    public int Epic;
    [NotReorderable]
    [Range(0, 100)]
    public int Legendary;
}
