/// <summary>
/// One achievement as the game knows it: its id, the name and description shown for it, and
/// whether the local user has it (filled from SteamUserStats when the stats arrive).
/// </summary>
public class Achievement_t
{
	public Achievement m_eAchievementID;
	public string m_strName;
	public string m_strDescription;
	public bool m_bAchieved;

	public Achievement_t(Achievement achievementID, string name, string desc)
	{
		m_eAchievementID = achievementID;
		m_strName = name;
		m_strDescription = desc;
		m_bAchieved = false;
	}
}
