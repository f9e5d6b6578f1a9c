/*
 * Holds UI references for one player's stats row: name, avatar, slot holder, background, kills,
 * damage dealt and received, shots and hit percentage.
 */
using UnityEngine;
using UnityEngine.UI;


public class StatItem : MonoBehaviour
{
    public Text     PlayerName;
    public Image    AvatarIcon;
    public Text     AvatarName;
    public Transform SlotHolder;

    public Image    BG;

    public Text     Kills;
    public Text     DamageDealt;
    public Text     DamageReceived;
    public Text     ShotsFired;
    public Text     ShotsHit;
    public Text     HitPercentage;
}
