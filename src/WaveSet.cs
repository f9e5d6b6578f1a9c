/*
 * Serializable settings for a sequence of waves and their loot. Inspector headers group the waves,
 * a block of item and credit settings, and the loot ranges. The sliders keep quality and amount
 * between 1 and 100 and credit chance between 0 and 100.
 */
using UnityEngine;

[System.Serializable]
public class WaveSet {
    [Header("Waves")]
    public Wave[] Waves;


    [Header("Unused Settings")]
    public ItemRarityChanceSet ItemRarityChances;
    public ItemQuantityChanceSet ItemQuantityChances;
    [NotReorderable]
    public Item[] GuaranteedItems;
    public float GuaranteedCredits;


    [Header("Loot")]
    [Range(1, 100)]
    public float MinQuality = 1;
    [Range(1, 100)]
    public float MaxQuality = 20;
    [Range(1, 100)]
    public int MinAmount = 1;
    [Range(1, 100)]
    public int MaxAmount = 20;
    [Range(0, 100)]
    public int CreditChance = 50;
    public int CreditsFloor = 200;
}
