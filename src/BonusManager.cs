/*
 * Counts the kills a player makes in quick succession. Actor.ApplyAction raises KillStreak and sets
 * lastKillPos on each kill; once StreakWindow seconds pass without another kill, a streak of two or
 * more is announced where the last kill was (and counted in the Steam stats), then counting starts
 * over.
 */
using UnityEngine;

public class BonusManager : MonoBehaviour
{
    public static BonusManager instance;

    public int KillStreak;
    public Vector3 lastKillPos;
    public float StreakWindow = 2f;

    int countedStreak;
    float streakEnd;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (KillStreak != countedStreak)
        {
            countedStreak = KillStreak;
            streakEnd = Time.time + StreakWindow;
        }
        if (KillStreak > 0 && Time.time >= streakEnd)
        {
            if (KillStreak >= 2)
            {
                Announce(KillStreak);
            }
            KillStreak = 0;
            countedStreak = 0;
        }
    }

    static string GetStreakName(int streak)
    {
        if (streak == 2)
        {
            return "Double Kill";
        }
        if (streak == 3)
        {
            return "Triple Kill";
        }
        return "Kill Streak";
    }

    void Announce(int streak)
    {
        Actor actor = GetComponent<Actor>();
        if (!actor)
        {
            return;
        }
        string bonusName = GetStreakName(streak);
        actor.TanxController.SendBonusNotification(bonusName, false, lastKillPos, streak);
        if (streak <= 3)
        {
            actor.TanxContext.SendSteamStatChange(actor, bonusName, 1);
        }
    }
}
