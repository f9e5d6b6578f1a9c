using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AvatarButton : MonoBehaviour
{
	public Text AvatarName;
	public Image AvatarIcon;
	public GameObject UpgradableIcon;
	public GameObject MasteredIcon;
	public Text Description;

	public Image RarityBorder;

	public GameObject LockedImage;

	public GameObject Equipped;
	public Transform BtnEnhancementLevels;
	public Transform SlotDisplayHolder;
	public Text Detail;

	public GameObject Owned;
	public Text HealthMod;
	public Text DamageMod;
	public Text OwnedText;
	public bool IsStoreItem;

	public PlayerOverlayUI playerOverlayUI;

	private AvatarInstance _AvatarInstance;


	public void Refresh()
	{
		AvatarInstance = _AvatarInstance;
	}

	public AvatarInstance AvatarInstance
	{
		get { return _AvatarInstance; }
		set
		{
			_AvatarInstance = value;
			if (value == null)
			{
				if (LockedImage)
				{
					LockedImage.SetActive(true);
				}

				if (RarityBorder)
				{
					RarityBorder.color = playerOverlayUI.GetRarityColor(ItemRarity.Basic);
				}

				if (AvatarName)
				{
					AvatarName.text = "";
				}

				if (UpgradableIcon)
				{
					UpgradableIcon.SetActive(false);
				}
				if (BtnEnhancementLevels)
				{
					BtnEnhancementLevels.gameObject.SetActive(false);
				}
				if (SlotDisplayHolder)
				{
					SlotDisplayHolder.gameObject.SetActive(false);
				}

				if (MasteredIcon)
				{
					MasteredIcon.SetActive(false);
				}

				if (Detail)
				{
					Detail.text = "";
				}

				if (Description)
				{
					Description.text = "";
				}

				if (HealthMod)
				{
					HealthMod.text = "";
				}
				if (DamageMod)
				{
					DamageMod.text = "";
				}
				return;
			}

			Avatar avatar = value.Avatar;

			if (LockedImage)
			{
				LockedImage.SetActive(false);
			}

			if (AvatarName)
			{
				AvatarName.text = value.AvatarName;
			}
			if (HealthMod)
			{
				ShowMod(HealthMod, value.AvatarHealthMod.Value, " Health");
			}
			if (DamageMod)
			{
				ShowMod(DamageMod, value.AvatarDamageMod.Value, " Dmg");
			}

			if (AvatarIcon)
			{
				AvatarIcon.sprite = value.AvatarIcon;
			}

			if (Owned)
			{
				var numOwned = playerOverlayUI.MyPlayerInfo.AvailableAvatars.Where(aa => { return aa.Value.AvatarName == value.AvatarName; }).ToArray().Length;
				OwnedText.text = numOwned + " Owned";
				Owned.SetActive(numOwned > 0 && IsStoreItem);
			}
			if (Detail)
			{
				Detail.text = "";
				Detail.text += "Rarity: " + value.Rarity;
				Detail.text += "\nHealth: " + value.GetModifiedAttributeValue(CharacterAttribute.Health, false).ToString("F0");
				Detail.text += "\nSpeed: " + value.GetModifiedAttributeValue(CharacterAttribute.Speed, false).ToString("0.##");
				Detail.text += "\nCore Slots: " + avatar.ActionSlots.Length;

				if (value.Rarity > ItemRarity.Rare)
				{
					Detail.text += "\nBase Avatar: " + avatar.RarityNames[0];
				}

				if (!string.IsNullOrEmpty(avatar.SpecialInfo))
				{
					Detail.text += "\nSpecial: " + avatar.SpecialInfo;
				}
			}

			if (RarityBorder)
			{
				RarityBorder.color = playerOverlayUI.GetRarityColor(value.Rarity);
			}

			if (Description)
			{
				Description.text = avatar.AvatarDescription;
			}
			if (SlotDisplayHolder)
			{
				SlotDisplayHolder.gameObject.SetActive(true);
				for (int i = 0; i < SlotDisplayHolder.childCount; i++)
				{
					var slot = SlotDisplayHolder.GetChild(i);
					slot.gameObject.SetActive(i < avatar.ActionSlots.Length);
					if (i < avatar.ActionSlots.Length && slot.GetComponent<Image>())
					{
						slot.GetComponent<Image>().sprite = playerOverlayUI.GameController.GetSlotTypeIcon(avatar, i);
					}
				}
			}
			if (BtnEnhancementLevels)
			{
				BtnEnhancementLevels.gameObject.SetActive(true);
				if (!playerOverlayUI.GameController.BrawlMode)
				{
					for (int i = 0; i < 3; i++)
					{
						var levelsHolder = BtnEnhancementLevels.GetChild(i);
						for (int j = 0; j < levelsHolder.childCount; j++)
						{
							Destroy(levelsHolder.GetChild(j).gameObject);
						}
						for (int j = 0; j < value.EnhancementLevels[i].Value; j++)
						{
							Instantiate(playerOverlayUI.BtnEnhancementPrefab, levelsHolder);
						}
					}
				}
			}
			if (UpgradableIcon)
			{
				if (playerOverlayUI.GameController.BrawlMode)
				{
					if (MasteredIcon)
					{
						MasteredIcon.SetActive(false);
					}
					UpgradableIcon.SetActive(false);
					return;
				}

				float lowestCost = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (value.GetEnhancementLevel(i) != avatar.Enhancements[i].NumOfLevels)
					{
						var cost = PlayerOverlayUI.GetEnhancementCost(avatar, i, value.GetEnhancementLevel(i), value.Rarity, StaticFunctions.GetCostModifier(value));

						if (lowestCost > cost)
						{
							lowestCost = cost;
						}
					}
				}

				if (MasteredIcon)
				{
					MasteredIcon.SetActive(lowestCost == float.PositiveInfinity);
				}

				UpgradableIcon.SetActive(lowestCost <= playerOverlayUI.GameController.MyPlayerInfo.Credits.Value);
			}
		}
	}

	private static void ShowMod(Text modText, float mod, string suffix)
	{
		if (mod > 0)
		{
			modText.color = Color.green;
			modText.text = "+" + mod + "%";
		}
		else if (mod == 0)
		{
			modText.color = Color.yellow;
			modText.text = "+0%";
		}
		else
		{
			modText.color = Color.red;
			modText.text = mod + "%";
		}
		modText.text += suffix;
	}
}
