/*
 * Networked record of one owned core: Guid resolves the Core definition through CoreHolder on
 * every access, the rarity index picks the name and icon, and the synced enhancement levels and
 * damage modifier shape the enhanced action info.
 */
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.UI;

public class CoreInstance : NetworkObject
{
	public string Guid;
	public NList<NFInt, int> EnhancementLevels;
	public ActionInfo EnhancedActionInfo;
	public NFBool IsStoreItem;
	public NFFloat CoreDamageMod;

	public ItemRarity Rarity;

	public string CoreName
	{
		get { return Core.RarityNames[StaticFunctions.GetRarityIndex(Core, Rarity)]; }
	}

    public Core Core
    {
        get
        {
            return CoreHolder.instance.GetCore(Guid);
        }
    }
    public Sprite CoreIcon
	{
		get
		{
			return Core.CoreIcons[StaticFunctions.GetRarityIndex(Core, Rarity)];
		}
	}

	public void IncrementEnhancementLevel(int index)
	{
		EnhancementLevels[index].Value++;
	}

	public int GetEnhancementLevel(int index)
	{
		return EnhancementLevels[index].Value;
	}

	/// <summary>
	/// Builds from a clone of the base action info, applies this instance's mods to it, then to its
	/// ActionOnEnd when one is set.
	/// </summary>
	public ActionInfo GetEnhancedActionInfo()
	{
		var info = Core.BaseActionInfo.Clone();
		ActionInfo.ProcessMods(info, this);

		if (info.ActionOnEnd)
		{
			ActionInfo.ProcessMods(info.ActionOnEnd, this);
		}

		return info;
	}
}
