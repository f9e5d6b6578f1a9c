using UnityEngine;

[System.Serializable]
public class CoreAiSet
{
    public Core Core;
    /// <summary>
    /// Which of the core's Rarities the AI uses, counted from 1 (0 also gives the first)
    /// </summary>
    public int RarityIndex;
    public int[] CoreEnhancementLevels = new int[0];
    /// <summary>
    /// Damage of one hit, used in place of the core's own damage when above 0
    /// </summary>
    public float Damage;
}
