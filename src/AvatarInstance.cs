using PELDADOR.Networking2;
using UnityEngine;

public class AvatarInstance : NetworkObject
{
	public string Guid;
	public NList<NFInt, int> EnhancementLevels;
	public NFBool IsStoreItem;
	public NFFloat AvatarDamageMod;
	public NFFloat AvatarHealthMod;

	public ItemRarity Rarity;

	public string AvatarName
	{
		get { return Avatar.GetAvatarName(Rarity); }
	}

	public Avatar Avatar
	{
		get
		{
			return AvatarHolder.instance.GetAvatar(Guid);
		}
	}
	public Sprite AvatarIcon
	{
		get
		{
			return Avatar.AvatarIcons[StaticFunctions.GetRarityIndex(Avatar, Rarity)];
		}
	}

	public int GetEnhancementLevel(int index)
	{
		return EnhancementLevels[index].Value;
	}

	/// <summary>
	/// The avatar's Health (MaxHealth), DamageBoost (100 + DamageModifier, in percent) or Speed before any
	/// enhancement level. Health and DamageBoost are scaled by the rarity and by this instance's permanent
	/// mod unless withoutMods; other attributes start at 0.
	/// </summary>
	public float GetBaseAttributeValue(CharacterAttribute attribute, bool withoutMods)
	{
		float value = 0;
		if (attribute == CharacterAttribute.Health)
		{
			value = Avatar.MaxHealth;
		}
		else if (attribute == CharacterAttribute.DamageBoost)
		{
			value = 100 + Avatar.DamageModifier;
		}
		else if (attribute == CharacterAttribute.Speed)
		{
			value = Avatar.Speed;
		}
		return withoutMods ? value : value * GetAttributeMod(attribute);
	}

	/// <summary>
	/// The base value plus, for each enhancement of that attribute, PerLevelValue per level reached,
	/// scaled like the base (the formula the loadout screen shows).
	/// </summary>
	public float GetModifiedAttributeValue(CharacterAttribute attribute, bool withoutMods)
	{
		float value = GetBaseAttributeValue(attribute, withoutMods);
		float mod = withoutMods ? 1f : GetAttributeMod(attribute);
		for (int i = 0; i < Avatar.Enhancements.Length && i < EnhancementLevels.Count.Value; i++)
		{
			if (Avatar.Enhancements[i].Attribute == attribute)
			{
				value += Avatar.Enhancements[i].PerLevelValue * GetEnhancementLevel(i) * mod;
			}
		}
		return value;
	}

	// Rarity modifier times the permanent mod (a percentage) for Health and DamageBoost, 1 otherwise
	float GetAttributeMod(CharacterAttribute attribute)
	{
		if (attribute == CharacterAttribute.Health)
		{
			return GlobalSettings.Instance.AvatarHealthModifiers[(int)Rarity] * (1f + AvatarHealthMod.Value / 100f);
		}
		if (attribute == CharacterAttribute.DamageBoost)
		{
			return GlobalSettings.Instance.AvatarDamageModifiers[(int)Rarity] * (1f + AvatarDamageMod.Value / 100f);
		}
		return 1f;
	}
}
