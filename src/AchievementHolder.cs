/*
 * Keeps a queue of achievement names waiting to be shown, and the icon pair for each achievement.
 * Each frame, once the panel's animation has stopped, the oldest name is looked up and passed to
 * AchievementPanel. The panel then asks this holder for the achieved icon, so unlocks are shown
 * one at a time in the order they were queued.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AchievementSet
{
    public Achievement achievement;
    public Sprite achievedIcon;
    public Sprite unachievedIcon;
}

/// <summary>
/// A slighty weird system.
/// Each Achievement is based off Steamworks Achievements.
/// Each achievement can't have two icons. So, whenever we save a achievement, we also save icons we can lookup using GetAchievedIcon and GetUnachievedIcon.
/// </summary>
public class AchievementHolder : MonoBehaviour
{
    public static AchievementHolder instance;
    public AchievementSet[] achievements;
    public List<string> achievementsToUnlockVisually;

    void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        // Only one entry is taken each time the panel is idle, and it is removed only after being
        // shown, so a burst of unlocks plays back in queue order.
        if (achievementsToUnlockVisually.Count > 0)
        {
            if (!(AchievementPanel.Instance.anim.isPlaying))
            {
                AchievementPanel.Instance.ShowAchievement(SteamStatsAndAchievements.Instance.GetAchievement_T(achievementsToUnlockVisually[0]));
                achievementsToUnlockVisually.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Get the achieved icon associated with the achievement
    /// </summary>
    public Sprite GetAchievedIcon(Achievement achievement)
    {
        foreach (AchievementSet set in achievements)
            if (set.achievement == achievement)
                return set.achievedIcon;

        return null;
    }

    /// <summary>
    /// Get the unachieved icon associated with the achievement
    /// </summary>
    public Sprite GetUnachievedIcon(Achievement achievement)
    {
        foreach (AchievementSet set in achievements)
            if (set.achievement == achievement)
                return set.unachievedIcon;

        return null;
    }
}
