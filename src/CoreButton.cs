/*
 * Shows one core on a UI button. Assigning CoreInstance either clears the button to a locked,
 * Basic-rarity look or fills in the name, damage modifier, icon, owned count, detail text, rarity
 * border, enhancement pips and the upgradable or mastered markers. Every UI reference is
 * null-checked, so one component can serve layouts that have only some of these elements. Pointer
 * enter and exit toggle a hover overlay and a health-effect holder. Rarity colors, player info,
 * brawl mode, the pip prefab and credits all come from playerOverlayUI, so it must be set before
 * CoreInstance is assigned.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CoreButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Text CoreName;
	public Image CoreIcon;
	public Image CoreTypeIcon;
	public GameObject UpgradableIcon;
	public GameObject MasteredIcon;
	public Text EnhancementTypes;
	public Text Description;

	public Image RarityBorder;

	public GameObject LockedImage;

	public GameObject Closed;
	public GameObject Equipped;
	public Transform BtnEnhancementLevels;
	public Text Detail;

	public GameObject ChangeOverlay;
	public GameObject Owned;
	public Text DamageMod;
	public GameObject ModHolder;
	public Text OwnedText;
	public bool IncludeTracker;
	public bool IsStoreItem;

	public PlayerOverlayUI playerOverlayUI;

	private CoreInstance _CoreInstance;


	/// <summary>
	/// Each get or set looks up the Button on this same GameObject, so a Button component must be
	/// present.
	/// </summary>
	public bool Interactable
	{
		get { return GetComponent<Button>().interactable; }
		set { GetComponent<Button>().interactable = value; }
	}

	public CoreInstance CoreInstance
	{
		get { return _CoreInstance; }
		// The backing field is stored first, so every later use of the CoreInstance getter in this
		// setter already reads the new value; null takes the clearing branch and returns early.
		set
		{
			_CoreInstance = value;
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

				if (CoreName)
				{
					CoreName.text = "";
				}


				if (UpgradableIcon)
				{
					UpgradableIcon.SetActive(false);
				}
				if (BtnEnhancementLevels)
				{
					BtnEnhancementLevels.gameObject.SetActive(false);
				}

				if (MasteredIcon)
				{
					MasteredIcon.gameObject.SetActive(false);
				}

				if (Detail)
				{
					Detail.text = "";
				}

				if (Description)
				{
					Description.text = "";
				}

				if (CoreTypeIcon)
				{
					CoreTypeIcon.gameObject.SetActive(false);
				}

                if (DamageMod)
                {
                    DamageMod.text = "";
                }
				return;
			}

			if (LockedImage)
			{
				LockedImage.SetActive(false);
			}

			if (CoreName)
			{
				CoreName.text = CoreInstance.CoreName;
			}
			if (DamageMod)
			{
				// Worked cases: 12.5 gives green "+12.5% Dmg", 0 gives yellow "+0% Dmg", and -10
				// gives red "-10% Dmg"; a negative number prints its own minus sign, so that
				// branch adds no prefix.
				float damageTotal = CoreInstance.CoreDamageMod.Value;
                DamageMod.text = "";
                if (damageTotal > 0)
                {
                    DamageMod.color = Color.green;
                    DamageMod.text += @"+" + damageTotal + @"%";
                }
                else if (damageTotal == 0)
                {
                    DamageMod.color = Color.yellow;
                    DamageMod.text += @"+0%";
                }
                else
                {
                    DamageMod.color = Color.red;
                    DamageMod.text += @"" + damageTotal + @"%";
                }
				DamageMod.text += " Dmg"; 
                
			}

			// When the icon array is too short for the rarity index, for example 3 icons and index
			// 3, the sprite is cleared and a log line is written instead of indexing past the end.
			if (CoreInstance.Core.CoreIcons.Length <= StaticFunctions.GetRarityIndex(CoreInstance.Core, CoreInstance.Rarity))
			{
				Debug.Log("Need icon for " + CoreInstance.Guid + " rarity " + CoreInstance.Rarity);
				CoreIcon.sprite = null;
            }
			else
			{
				CoreIcon.sprite = CoreInstance.Core.CoreIcons[StaticFunctions.GetRarityIndex(CoreInstance.Core, CoreInstance.Rarity)];
			}

			if (Owned)
			{
				// Counts the player's available cores whose rarity-dependent display name matches
				// this one, then shows the Owned badge only for store items with at least one
				// match; OwnedText is written whenever Owned is assigned.
				var numOwned = playerOverlayUI.MyPlayerInfo.AvailableCores.Where(ac => { return ac.Value.CoreName == CoreInstance.CoreName; }).ToArray().Length;
				OwnedText.text = numOwned + " Owned";
				Owned.SetActive(numOwned > 0 && IsStoreItem);
			}
			if (Detail)
			{
				Detail.text = "";
				Detail.text += "Rarity: " + CoreInstance.Rarity;

				bool hasDamageEnh = false;
				bool hasReloadEnh = false;
				bool hasClipEnh = false;
				bool hasGoalEnh = false;
				// Reads exactly the first three enhancement slots, so Core.Enhancements needs at
				// least three entries.
				for (int i = 0; i < 3; i++)
				{
					if (CoreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.Damage)
					{
						hasDamageEnh = true;
					}
					if (CoreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.ReloadSpeed)
					{
						hasReloadEnh = true;
					}
					if (CoreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.ClipSize)
					{
						hasClipEnh = true;
					}
					if (CoreInstance.Core.Enhancements[i].EnhancementType == EnhancementType.GoalValue)
					{
						hasGoalEnh = true;
					}

				}
				// Damage shows only for cores with a damage enhancement while the selection panel
				// is hidden; the value is base damage times -1, times the rarity modifier, times
				// (1 + mod/100), so base -20, modifier 1.5 and mod 10 show 33.
				if (hasDamageEnh && !playerOverlayUI.CoreSelection.gameObject.activeSelf)
				{
					Detail.text += "\nDamage: " + CoreInstance.Core.BaseActionInfo.GetValue(EnhancementType.Damage) * -1* GlobalSettings.Instance.CoreDamageModifiers[(int)CoreInstance.Rarity] * (1 + CoreInstance.CoreDamageMod.Value / 100);
				}
                // Reload is left out only when the core has a reload enhancement and the selection
                // panel is open, and it is never shown for Ultimate cores.
                if (!hasReloadEnh || !playerOverlayUI.CoreSelection.gameObject.activeSelf)
                {
					if(CoreInstance.Core.CoreType != CoreType.Ultimate)
                    Detail.text += "\nReload: " + CoreInstance.Core.BaseActionInfo.ReloadSpeed + "s";
                }

				//Clip Size
				if (!hasClipEnh|| !playerOverlayUI.CoreSelection.gameObject.activeSelf)
				{
					if (CoreInstance.Core.CoreType == CoreType.Artillery)
					{
						Detail.text += "\nClip Size: " + CoreInstance.Core.BaseActionInfo.ClipSize;
					}
				}

				if (!hasGoalEnh || !playerOverlayUI.CoreSelection.gameObject.activeSelf)
				{
					if (CoreInstance.Core.CoreType == CoreType.Ultimate)
					{
						Detail.text += "\nRequired Ultimate Meter: " + CoreInstance.Core.BaseActionInfo.GoalValue;
					}
				}

				// Rarities whose enum value is above 1 also name the base core, taken from the
				// first rarity name.
				if ((int)CoreInstance.Rarity > 1)
				{
					Detail.text += "\nBase Core: " + CoreInstance.Core.RarityNames[0];
				}
				

				if (!string.IsNullOrEmpty(CoreInstance.Core.SpecialInfo))
				{
					Detail.text += "\nSpecial: " + CoreInstance.Core.SpecialInfo;
				}
			}
			if (CoreTypeIcon)
			{
				CoreTypeIcon.gameObject.SetActive(true);
				CoreTypeIcon.sprite = playerOverlayUI.GameController.GetCoreIcon(CoreInstance.Core);
			}

			if (RarityBorder)
			{
				RarityBorder.color = playerOverlayUI.GetRarityColor(CoreInstance.Rarity);
			}

			if (Description)
			{
				Description.text = value.Core.CoreDescription;
			}
			if (BtnEnhancementLevels)
			{
				BtnEnhancementLevels.gameObject.SetActive(true);
				// Pips are rebuilt outside brawl mode: each of the first three children of
				// BtnEnhancementLevels is emptied, then gets one prefab per level of that slot;
				// Destroy is deferred to the end of the frame, so the childCount loop still sees
				// the old children.
				if (!playerOverlayUI.GameController.BrawlMode)
				{
					for (int i = 0; i < 3; i++)
					{
						var levelsHolder = BtnEnhancementLevels.GetChild(i);
						for (int j = 0; j < levelsHolder.childCount; j++)
						{
							Destroy(levelsHolder.GetChild(j).gameObject);
						}
						for (int j = 0; j < (value.EnhancementLevels[i].Value); j++)
						{
							Instantiate(playerOverlayUI.BtnEnhancementPrefab, levelsHolder);
						}
					}
				}
			}
			if (UpgradableIcon)
			{
				// In brawl mode both markers are hidden and the setter ends here.
				if (playerOverlayUI.GameController.BrawlMode)
				{
					if (MasteredIcon)
					{
						MasteredIcon.SetActive(false);
					}
					UpgradableIcon.SetActive(false);
					return;
				}

				// Finds the cheapest next upgrade among slots not yet at their level cap; if every
				// slot is capped it stays infinity, which shows Mastered and can never be at or
				// below credits.
				float lowestCost = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (CoreInstance.GetEnhancementLevel(i) != CoreInstance.Core.Enhancements[i].NumOfLevels)
					{
						var cost = PlayerOverlayUI.GetEnhancementCost(CoreInstance.Core, i, CoreInstance.GetEnhancementLevel(i), CoreInstance.Rarity, StaticFunctions.GetCostModifier(CoreInstance));

						if (lowestCost > cost)
						{
							lowestCost = cost;
						}
					}
				}

				if (MasteredIcon)
				{
					if (lowestCost == float.PositiveInfinity)
					{
						MasteredIcon.SetActive(true);
					}
					else
					{
						MasteredIcon.SetActive(false);
					}
				}

				// For example, costs of 100 and 250 with 150 credits show the upgradable icon.
				UpgradableIcon.SetActive(lowestCost <= playerOverlayUI.GameController.MyPlayerInfo.Credits.Value);
			}
		}
	}

	/// <summary>
	/// The overlay reacts only while the button is interactable; ModHolder appears when any effect
	/// of the core's base action has a consumable effect on Health.
	/// </summary>
	public void MouseEnter()
	{
		if (Interactable && ChangeOverlay)
		{
			ChangeOverlay.SetActive(true);
		}
		if (ModHolder)
		{
			ModHolder.SetActive(CoreInstance != null && CoreInstance.Core.BaseActionInfo.Effects.Where(eff => eff.effects.consumableEffects.Where(ce => ce.consumableAttribute == CharacterAttribute.Health).Any()).Any());
		}

	}

	public void MouseExit()
	{
		if (Interactable && ChangeOverlay)
		{
			ChangeOverlay.SetActive(false);
		}
		if (ModHolder)
		{
			ModHolder.SetActive(false);
		}
	}

	/// <summary>
	/// EventSystem pointer callbacks forward to MouseEnter and MouseExit.
	/// </summary>
	public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
	{
		MouseEnter();
	}

	public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
	{
		MouseExit();
	}
}
