/*
 * Drives one loot card that shows a credit amount, a core or an avatar. The card can be revealed
 * and then marked for quick sell or sent to another player. Setting CreditsValue, CoreInstance or
 * AvatarInstance fills its texts, colors and icons through playerOverlayUI, which must be assigned
 * before any of these and before Start. RevealItem opens the card once and prices its sell-back;
 * when every sibling card is open, it shows the accept button. The send flow keeps the chosen
 * player in recipientIndex, with -1 meaning none.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

public class ItemVisual : MonoBehaviour
{ 
    public Text Title;
    public Text Subtitle;
    public Image ItemIcon;
    public Image RarityBorder;
    public Image TypeIcon;
    public Animation LockAnimation;
    public CanvasGroupFader Detail;
    public GameObject Highlight;
    public GameObject CreditsTypeIcon;
    public GameObject CreditsIcon;
    public Text CreditsAmt;
    public GameObject QuickSell;
    public Button QuickSellBtn;
    public Text QuickSellAmt;
    public GameObject SendBG;
    public GameObject SendToBtnHolder;
    public Button SendBtn;
    public Text SendToText;
    [HideInInspector]
    public List<int> sendablePlayerIndexes;
    public AudioClip spawnSound;
    public AudioClip revealSound;
    //CoreMod and AvatarMod Details
    public GameObject CoreModHolder;
    public GameObject AvatarModHolder;
    public Text CoreDamageMod;
    public Text AvatarHealthMod;
    public Text AvatarDamageMod;

    [HideInInspector]
    public bool Opened = false;

    [HideInInspector]
    public PlayerOverlayUI playerOverlayUI;

    [HideInInspector]
    public int recipientIndex = -1;

    private CoreInstance _CoreInstance;
    private AvatarInstance _AvatarInstance;

    /// <summary>
    /// Write-only: shows a credit reward in the overlay's credit color and hides the item, type and
    /// mod displays. For example, 250 shows "250" and the title "250 Credits".
    /// </summary>
    public int CreditsValue
    {
        set
        {
            CreditsTypeIcon.SetActive(true);
            CreditsIcon.SetActive(true);
            CreditsAmt.gameObject.SetActive(true);
            CreditsAmt.text = value.ToString();
            RarityBorder.color = playerOverlayUI.creditsColor;
            Title.color = playerOverlayUI.creditsColor;
            Title.text = value + " Credits";
            Subtitle.text = "";
            TypeIcon.gameObject.SetActive(false);
            ItemIcon.gameObject.SetActive(false);
            AvatarModHolder.SetActive(false);
            CoreModHolder.SetActive(false);
        }
    }

    public CoreInstance CoreInstance
    {
        get { return _CoreInstance; }
        set
        {
            _CoreInstance = value;
            Color rarityColor = playerOverlayUI.GetRarityColor(value.Rarity);
            RarityBorder.color = rarityColor;
            Title.color = rarityColor;
            Subtitle.color = rarityColor;
            Title.text = value.CoreName;
            Subtitle.text = value.Rarity.ToString() + " " + value.Core.CoreType.ToString() + " Core";
            ItemIcon.sprite = value.CoreIcon;
            TypeIcon.sprite = playerOverlayUI.GameController.GetCoreIcon(value.Core);
            // Shows the core mod panel only if some base action effect has a consumable effect on
            // Health. It reads the field assigned at the top of this setter, so that assignment
            // must come first.
            CoreModHolder.SetActive(CoreInstance.Core.BaseActionInfo.Effects.Where(eff => eff.effects.consumableEffects.Where(ce => ce.consumableAttribute == CharacterAttribute.Health).Any()).Any());
            AvatarModHolder.SetActive(false);

            if(CoreDamageMod)
            {
                // Shown as a signed percentage: 12 gives "+12% Dmg" in green, 0 gives "+0% Dmg" in
                // yellow, and -5 gives "-5% Dmg" in red, where the minus sign comes from the
                // number itself.
                var mod = value.CoreDamageMod.Value;
                CoreDamageMod.text = "";
                if (mod > 0)
                {
                    CoreDamageMod.color = Color.green;
                    CoreDamageMod.text += "+" + mod + "%";
                }
                else if (mod == 0)
                {
                    CoreDamageMod.color = Color.yellow;
                    CoreDamageMod.text += "+0%";
                }
                else
                {
                    CoreDamageMod.color = Color.red;
                    CoreDamageMod.text += mod + "%";
                }
                CoreDamageMod.text += " Dmg";
            }
        }
    }

    public AvatarInstance AvatarInstance
    {
        get { return _AvatarInstance; }
        set
        {
            _AvatarInstance = value;
            Color rarityColor = playerOverlayUI.GetRarityColor(value.Rarity);
            RarityBorder.color = rarityColor;
            Title.color = rarityColor;
            Subtitle.color = rarityColor;
            Title.text = value.AvatarName;
            Subtitle.text = value.Rarity.ToString() + " Avatar";
            ItemIcon.sprite = value.AvatarIcon;
            // Avatar icons are enlarged to three times their size here; the core and credit
            // setters leave this scale as it is.
            ItemIcon.transform.localScale = new Vector3(3f, 3f, 3f);
            TypeIcon.sprite = playerOverlayUI.GameController.AvatarTypeIcon;
            CoreModHolder.SetActive(false);
            AvatarModHolder.SetActive(true);

            if (AvatarHealthMod)
            {
                // The health and damage mods follow the same sign and color rules as the core
                // damage mod, ending in " Health" or " Dmg".
                var mod = value.AvatarHealthMod.Value;
                AvatarHealthMod.text = "";
                if (mod > 0)
                {
                    AvatarHealthMod.color = Color.green;
                    AvatarHealthMod.text += "+" + mod + "%";
                }
                else if (mod == 0)
                {
                    AvatarHealthMod.color = Color.yellow;
                    AvatarHealthMod.text += "+0%";
                }
                else
                {
                    AvatarHealthMod.color = Color.red;
                    AvatarHealthMod.text += mod + "%";
                }
                AvatarHealthMod.text += " Health";
            }

            if (AvatarDamageMod)
            {
                var mod = value.AvatarDamageMod.Value;
                AvatarDamageMod.text = "";
                if (mod > 0)
                {
                    AvatarDamageMod.color = Color.green;
                    AvatarDamageMod.text += "+" + mod + "%";
                }
                else if (mod == 0)
                {
                    AvatarDamageMod.color = Color.yellow;
                    AvatarDamageMod.text += "+0%";
                }
                else
                {
                    AvatarDamageMod.color = Color.red;
                    AvatarDamageMod.text += mod + "%";
                }
                AvatarDamageMod.text += " Dmg";
            }
        }
    }

    /// <summary>
    /// Compares each PlayerInfo with the local one; with players 0, 1 and 2 and the local player at
    /// 1, the list becomes [0, 2].
    /// </summary>
    public void Start()
    {
        sendablePlayerIndexes = new List<int>();
        var context = playerOverlayUI.TanxContext;
        for (int i = 0; i < context.PlayerInfos.Count.Value; i++)
        {
            if (context.PlayerInfos[i].Value != playerOverlayUI.MyPlayerInfo)
            {
                sendablePlayerIndexes.Add(i);
            }
        }
    }

    public void RevealItem()
    {
        // Makes revealing a one-time action; later calls do nothing.
        if (Opened)
        {
            return;
        }
        Opened = true;
        Highlight.SetActive(false);
        Detail.ActivateCG(1f);
        LockAnimation.Play();
        AudioClipHolder.instance.Play2DSound(revealSound);

        
        // For an item, quick sell is shown and sending is allowed only with more than one player.
        // The price comes from the overlay, using the item's store cost and mod total, and is
        // followed by a "c" at half the label's font size through a rich-text size tag.
        if(CoreInstance != null)
        {
            QuickSellBtn.gameObject.SetActive(true);
            SendBtn.gameObject.SetActive(playerOverlayUI.TanxContext.PlayerInfos.Count.Value > 1);
            QuickSellAmt.text = playerOverlayUI.GetSellPrice(playerOverlayUI.GameController.StoreScript.CalculateStoreItemCost(CoreInstance), 0f, false, StoreScript.GetModTotal(CoreInstance)) +"<size=" +playerOverlayUI.GetFontSizeFraction(QuickSellAmt, .5f)+">c</size>";
           
        }
        if (AvatarInstance != null)
        {
            QuickSellBtn.gameObject.SetActive(true);
            SendBtn.gameObject.SetActive(playerOverlayUI.TanxContext.PlayerInfos.Count.Value > 1);
            QuickSellAmt.text = playerOverlayUI.GetSellPrice(playerOverlayUI.GameController.StoreScript.CalculateStoreItemCost(AvatarInstance), 0f, false, StoreScript.GetModTotal(AvatarInstance)) + "<size=" + playerOverlayUI.GetFontSizeFraction(QuickSellAmt, .5f) + ">c</size>";
         }
        // Checked after this card is marked open, so revealing the last card hides the loot note
        // and shows the accept button.
        if (AllItemsNowOpened())
        {
            playerOverlayUI.LootMenuNote.DeactivateCG(0f);
            playerOverlayUI.AcceptLootBtn.SetActive(true);
        }
    }

    /// <summary>
    /// Marking a card for quick sell disables sending, and unmarking it enables sending again. The
    /// button's first child text names what the next click will do.
    /// </summary>
    public void ToggleQuickSell()
    {
        QuickSell.SetActive(!QuickSell.activeSelf);
        QuickSellBtn.transform.GetChild(0).GetComponent<Text>().text = QuickSell.activeSelf ? "Don't Sell" : "Quick Sell";
        SendBtn.interactable = !QuickSell.activeSelf;
    }
    public void ToggleSend()
    {
        // SendBG's active state is the toggle: if it is active, the picker is open and this call
        // closes it.
        Animation sendAnim = SendToBtnHolder.GetComponent<Animation>();
        if(SendBG.activeSelf)
        {
            SendBG.SetActive(false);
            // Plays SendHide only when it is not already the current clip, so repeated calls do
            // not restart the animation.
            foreach (AnimationState anim in sendAnim)
            {
                if (anim.clip.name == "SendHide")
                {
                    if (sendAnim.clip != anim.clip)
                    {
                        sendAnim.clip = anim.clip;
                        sendAnim.Play();
                    }
                    break;
                }
            }
            QuickSellBtn.interactable = true;
            // Closing the picker cancels any chosen recipient and allows quick sell again.
            recipientIndex = -1;
            SendBtn.transform.GetComponentInChildren<Text>().text = "Send";
        }
        else
        {
            SendBG.SetActive(true);
            var context = playerOverlayUI.TanxContext;
            // Exactly three buttons are filled, from the holder's first three children. Extra
            // players beyond three get no button, and unused buttons are disabled and read
            // "Empty".
            for (int i = 0; i < 3; i++)
            {
                var button = SendToBtnHolder.transform.GetChild(i).GetComponent<Button>();
                if(i <= sendablePlayerIndexes.Count-1)
                {
                    button.interactable = true;
                    PlayerInfo player = context.PlayerInfos[sendablePlayerIndexes[i]].Value;
                    // Copying i into rIndex gives each listener its own slot number, which is
                    // mapped through sendablePlayerIndexes on click. Old listeners are removed
                    // first so reopening the picker does not stack them.
                    var rIndex = i;
                    button.GetComponentInChildren<Text>().text = player.Name.Value;
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(
                        delegate {
                            ChooseRecipient(sendablePlayerIndexes[rIndex]);    
                        }
                        );
                }
                else
                {
                    button.interactable = false;
                    button.GetComponentInChildren<Text>().text = "Empty";
                }
            }
            foreach (AnimationState anim in sendAnim)
            {
                if(anim.clip.name == "SendReveal")
                {
                    if (sendAnim.clip != anim.clip)
                    {
                        sendAnim.clip = anim.clip;
                        sendAnim.Play();
                    }
                    break;
                }
            }
            // Quick sell stays blocked while the picker is open.
            QuickSellBtn.interactable = false;
            SendToText.text = "Choose Recipient";
            SendBtn.transform.GetComponentInChildren<Text>().text = "Don't Send";
        }
    }
    /// <summary>
    /// index is a PlayerInfos index, not a button slot. This hides the buttons with SendHide but
    /// leaves SendBG active, so the next ToggleSend call takes the closing branch and clears the
    /// choice.
    /// </summary>
    public void ChooseRecipient(int index)
    {
        Animation sendAnim = SendToBtnHolder.GetComponent<Animation>();
        foreach (AnimationState anim in sendAnim)
        {
            if (anim.clip.name == "SendHide")
            {
                if (sendAnim.clip != anim.clip)
                {
                    sendAnim.clip = anim.clip;
                    sendAnim.Play();
                }
                break;
            }
        }
        recipientIndex = index;
        SendToText.text = "Send to \n" + playerOverlayUI.TanxContext.PlayerInfos[index].Value.Name.Value;
    }

    /// <summary>
    /// Expects every child of the parent, this card included, to carry an ItemVisual; returns true
    /// only when all of them are opened.
    /// </summary>
    public bool AllItemsNowOpened()
    {
        foreach (Transform child in transform.parent)
        {
            if (!child.GetComponent<ItemVisual>().Opened)
            {
                return false;
            }
        }
        return true;
    }

    public void TurnOnHighlight()
    {
        // The highlight appears only on unopened cards, and not while the card's own Animation is
        // playing.
        if (!Opened && !GetComponent<Animation>().isPlaying)
        {
            Highlight.SetActive(true);
        }
    }

    public void TurnOffHighlight()
    {
        Highlight.SetActive(false);
    }

    public void PlaySpawnSound()
    {
        AudioClipHolder.instance.Play2DSound(spawnSound);
    }
}
