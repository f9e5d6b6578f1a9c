/*
 * Player avatar asset that adds icons, core slot types and enhancements to AvatarBase.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "defaultAvatar")]
public class Avatar : AvatarBase {

    [Header("Player Specific Settings")]
    public Sprite[] AvatarIcons;

    //Cores and Enhancements vars
    public CoreType[] ActionSlots;

    public AvatarEnhancement[] Enhancements;

    public int AvatarIndex
    {
        get
        {
            // Array.IndexOf gives -1 if this asset is not in the holder's list.
            return System.Array.IndexOf(AvatarHolder.instance.avatars, this);
        }
    }

    public int[] BrawlEnhancements;

    /// <summary>
    /// Picks the rarity's name from RarityNames through StaticFunctions.GetRarityIndex.
    /// </summary>
    public string GetAvatarName(ItemRarity rarity)
    {
        return RarityNames[StaticFunctions.GetRarityIndex(this, rarity)];
    }
}
