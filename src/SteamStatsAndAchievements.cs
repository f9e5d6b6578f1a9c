/*
 * Keeps a local copy of the player's stats and achievement flags and keeps it in step with Steam
 * user stats. OnEnable registers three Steam callbacks, and Update keeps asking Steam for the
 * current stats until the request goes through. Once OnUserStatsReceived marks the data valid,
 * every frame checks the counter-based achievements against their thresholds. When m_bStoreStats
 * is set, Update writes every stat back and calls StoreStats. Other game code raises the public
 * counters and calls UnlockAch or OnGameStateChange, which set that flag so the next Update
 * uploads. OnAchievementStored queues newly unlocked names for AchievementHolder to show, and
 * Render draws an IMGUI debug panel.
 */
using UnityEngine;
using Steamworks;

/// <summary>
/// One component owns all stat fields. Instance is assigned on this component's first Update, not
/// in Awake, so code that reads Instance before any Update has run gets null.
/// </summary>
internal class SteamStatsAndAchievements : MonoBehaviour
{
	/// <summary>
	/// Holds this game's app ID. Each callback compares it with the game ID it carries, so results
	/// that belong to other games are dropped.
	/// </summary>
	private CGameID m_GameID;
	/// <summary>
	/// Becomes true once RequestCurrentStats has returned true. While it stays false, Update issues
	/// the request again every frame.
	/// </summary>
	private bool m_bRequestedStats;
	/// <summary>
	/// Set only by a successful OnUserStatsReceived. Until then Update neither evaluates nor stores
	/// anything, and OnGameStateChange ignores state changes, so local counters are never pushed
	/// over Steam's values before they have been loaded.
	/// </summary>
	private bool m_bStatsValid;
	public static SteamStatsAndAchievements Instance;
	/// <summary>
	/// Dirty flag for the next Update with valid stats. That Update writes all stats and clears the
	/// flag when StoreStats returns true; if StoreStats returns false the flag stays set and the
	/// upload is tried again the following frame.
	/// </summary>
	public bool m_bStoreStats;
	/// <summary>
	/// Distance for the current game only. AddDistanceTraveled adds to it, a change to the active
	/// state clears it, and a win or loss adds it into the running totals.
	/// </summary>
	private int m_flGameFeetTraveled;
	/// <summary>
	/// Time.time when the game became active, truncated to whole seconds by the int cast.
	/// </summary>
	private int m_ulTickCountGameStart;
	/// <summary>
	/// Seconds between the game start and the last win or loss. It is only shown in Render.
	/// </summary>
	private double m_flGameDurationSeconds;
	/// <summary>
	/// Levels completed per world and mode, one field per world for each of the four modes. Each
	/// field is loaded from and saved under a stat with the matching name; Update compares none of
	/// them to a threshold.
	/// </summary>
	public int m_levelsCompleted_W1;
	public int m_levelsCompleted_W2;
	public int m_levelsCompleted_W3;
	public int m_levelsCompleted_W4;
	public int m_levelsCompleted_W5;
	public int m_levelsCompleted_W6;
	public int m_levelsCompleted_W7;
	public int m_levelsCompleted_W1_hardcore;
	public int m_levelsCompleted_W2_hardcore;
	public int m_levelsCompleted_W3_hardcore;
	public int m_levelsCompleted_W4_hardcore;
	public int m_levelsCompleted_W5_hardcore;
	public int m_levelsCompleted_W6_hardcore;
	public int m_levelsCompleted_W7_hardcore;
	public int m_levelsCompleted_W1_hard;
	public int m_levelsCompleted_W2_hard;
	public int m_levelsCompleted_W3_hard;
	public int m_levelsCompleted_W4_hard;
	public int m_levelsCompleted_W5_hard;
	public int m_levelsCompleted_W6_hard;
	public int m_levelsCompleted_W7_hard;
	public int m_levelsCompleted_W1_hard_hardcore;
	public int m_levelsCompleted_W2_hard_hardcore;
	public int m_levelsCompleted_W3_hard_hardcore;
	public int m_levelsCompleted_W4_hard_hardcore;
	public int m_levelsCompleted_W5_hard_hardcore;
	public int m_levelsCompleted_W6_hard_hardcore;
	public int m_levelsCompleted_W7_hard_hardcore;
	/// <summary>
	/// Written as the endless_level stat whenever stats are stored.
	/// </summary>
	public int m_endlessLevel;

	/// <summary>
	/// Drives the three total-kill achievements in Update, which unlock at 100, 1000 and 10000.
	/// </summary>
	public int m_totalKills;
	/// <summary>
	/// Per-weapon kill counts. Each one is compared with numberOfReqKills to unlock the matching
	/// specialist achievement.
	/// </summary>
	public int m_totalKillsWithBounceGun;
	public int m_totalKillsWithBounceNova;
	public int m_totalKillsWithClusterNova;
	public int m_totalKillsWithEDart;
	public int m_totalKillsWithFireblaster;
	public int m_totalKillsWithFlamethrower;
	public int m_totalKillsWithJuggernaut;
	public int m_totalKillsWithLaser;
	public int m_totalKillsWithMDart;
	public int m_totalKillsWithMinigun;
	public int m_totalKillsWithPulsar;
	public int m_totalKillsWithPyroNova;
	public int m_totalKillsWithRailgun;
	public int m_totalKillsWithShadowGun;
	public int m_totalKillsWithSludge;
	public int m_totalKillsWithSniper;
	public int m_totalKillsWithSpectreBlast;
	public int m_totalKillsWithSwarmCannon;
	public int m_totalKillsWithTrishot;
	public int m_totalKillsWithUnstableEnergy;
	/// <summary>
	/// Unlocks the blast-kill achievements at 50 and 500.
	/// </summary>
	public int m_aoeKills;
	/// <summary>
	/// Unlocks the reflection achievements at 10 and 100.
	/// </summary>
	public int m_aegisKills;
	/// <summary>
	/// Unlocks the credit achievements at 50000, 200000 and 1000000.
	/// </summary>
	public int m_creditsPickedUp;

	/// <summary>
	/// These five counters are loaded and stored but have no threshold check in Update, so in this
	/// class their achievements unlock only through UnlockAch or UnlockAchievement.
	/// </summary>
	public int m_stunKills;
	public int m_pickupsAcquired;
	public int m_damageTaken;
	public int m_doubleKills;
	public int m_tripleKills;

	/// <summary>
	/// Totals for this session only. They are never sent to or read from Steam here; they are
	/// updated by OnGameStateChange and shown by Render.
	/// </summary>
	private int m_nTotalGamesPlayed;
	private int m_nTotalNumWins;
	private int m_nTotalNumLosses;
	private int m_flTotalFeetTraveled;
	private int m_flMaxFeetTraveled;
	private int m_flAverageSpeed;

	/// <summary>
	/// The callback handles are kept in fields so that each registration lasts as long as this
	/// component holds it.
	/// </summary>
	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;
	/// <summary>
	/// One shared threshold for every weapon specialist achievement. Because the field is public,
	/// Unity serializes it, so an inspector value takes the place of the 200 default.
	/// </summary>
	public int numberOfReqKills = 200;

	/// <summary>
	/// Every achievement this class knows about. Array order sets the order of evaluation in Update
	/// and of the list in Render. The names and descriptions given here are replaced by Steam's
	/// display attributes when loading succeeds. Entries are looked up by the text of their enum
	/// ID, which must match the API name Steam uses for that achievement.
	/// </summary>
	private Achievement_t[] m_Achievements = new Achievement_t[] {
		new Achievement_t(Achievement.COMPLETE_WORLD_1, "Annihilator of Azurus", "Defeat all levels on planet Azurus."),
		new Achievement_t(Achievement.COMPLETE_WORLD_2, "Champion of Chandra", "Defeat all levels on planet Chandra."),
		new Achievement_t(Achievement.COMPLETE_WORLD_3, "Nuisance of Naraka", "Defeat all levels on planet Naraka."),
		new Achievement_t(Achievement.COMPLETE_WORLD_4, "Antagonist of Astion", "Defeat all levels on planet Astion."),
		new Achievement_t(Achievement.COMPLETE_WORLD_5, "Prosecutor of Pythus", "Defeat all levels on planet Pythus."),
		new Achievement_t(Achievement.COMPLETE_WORLD_6, "Malison of Magrus", "Defeat all levels on planet Magrus."),
		new Achievement_t(Achievement.COMPLETE_WORLD_7, "Zealot of Zespain", "Defeat all levels on planet Zespain."),

		new Achievement_t(Achievement.KILLS_BOUNCEGUN, "Specialist: Bounce Gun", "Get 200 kills with Bounce Gun, Rico-Struct, or Ezra's Demise."),
		new Achievement_t(Achievement.KILLS_BOUNCENOVA, "Specialist: Bounce Nova", "Get 200 kills with Bounce Nova, Rico Storm, or Calamity."),
		new Achievement_t(Achievement.KILLS_CLUSTERNOVA, "Specialist: Cluster Nova", "Get 200 kills with Cluster Nova, Fiery Salvo, or Impact Barrage."),
		new Achievement_t(Achievement.KILLS_EDART, "Specialist: E Dart", "Get 200 kills with E Dart, Mortar, or Doom Launcher."),
		new Achievement_t(Achievement.KILLS_FIREBLASTER, "Specialist: Fireblaster", "Get 200 kills with Fireblaster, Pyro Lancer, or Star Cannon."),
		new Achievement_t(Achievement.KILLS_FLAMETHROWER, "Specialist: Flamethrower", "Get 200 kills with Flamethrower, Dragon's Breath, or Gorgon's Blight."),
		new Achievement_t(Achievement.KILLS_JUGGERNAUT, "Specialist: Juggernaut", "Get 200 kills with Juggernaut."),
		new Achievement_t(Achievement.KILLS_LASER, "Specialist: Laser", "Get 200 kills with Laser, Magma Beam, or Lapis Beam."),
		new Achievement_t(Achievement.KILLS_MDART, "Specialist: M Dart", "Get 200 kills with M Dart, H.E. Rounds, or Eraser."),
		new Achievement_t(Achievement.KILLS_MINIGUN, "Specialist: Minigun", "Get 200 kills with Minigun, Wild Arm, or Wrath."),
		new Achievement_t(Achievement.KILLS_PULSAR, "Specialist: Pulsar", "Get 200 kills with Pulsar, Shock Pulse, or Thor's Fury."),
		new Achievement_t(Achievement.KILLS_PYRONOVA, "Specialist: Pyro Nova", "Get 200 kills with Pyro Nova, Magma Storm, or Tempest."),
		new Achievement_t(Achievement.KILLS_RAILGUN, "Specialist: Railgun", "Get 200 kills with Railgun, Electro Lancer, or Pulse Cannon."),
		new Achievement_t(Achievement.KILLS_SHADOWGUN, "Specialist: Shadow Gun", "Get 200 kills with Shadow Gun, Spectre Shot, or Orb of Despair."),
		new Achievement_t(Achievement.KILLS_SLUDGE, "Specialist: Sludge", "Get 200 kills with Sludge, Corrosive Rounds, or Corruption."),
		new Achievement_t(Achievement.KILLS_SNIPER, "Specialist: Sniper", "Get 200 kills with Sniper, Eradicator, or Assassinate."),
		new Achievement_t(Achievement.KILLS_SPECTREBLAST, "Specialist: Spectre Blast", "Get 200 kills with Spectre Blast."),
		new Achievement_t(Achievement.KILLS_SWARMCANNON, "Specialist: Swarm Cannon", "Get 200 kills with Swarm Cannon, Energy Burst, or Vendetta."),
		new Achievement_t(Achievement.KILLS_TRISHOT, "Specialist: Trishot", "Get 200 kills with Trishot, Trifecta, or Triple Kill."),
		new Achievement_t(Achievement.KILLS_UNSTABLEENERGY, "Specialist: Unstable Energy", "Get 200 kills with Unstable Energy, Phase Sphere, or Banishing Orb."),

		new Achievement_t(Achievement.AOE_KILLS_50, "Did I do that?", "Get 50 kills from blast effects."), 
		new Achievement_t(Achievement.AOE_KILLS_500, "That's quite the boomstick", "Get 500 kills from blast effects."), 
		new Achievement_t(Achievement.AEGIS_KILLS_10, "No thanks, you should have it", "Get 10 kills by reflecting bullets with Aegis."), 
		new Achievement_t(Achievement.AEGIS_KILLS_100, "I'm rubber, your glue", "Get 100 kills by reflecting bullets with Aegis."), 
		new Achievement_t(Achievement.CREDITS_PICKED_UP_50K, "Finders keepers", "Pickup 50,000 credits from enemy drops."), 
		new Achievement_t(Achievement.CREDITS_PICKED_UP_200K, "What's yours is mine", "Pickup 200,000 credits from enemy drops."), 
		new Achievement_t(Achievement.CREDITS_PICKED_UP_1M, "Yacht buyin' money", "Pickup a 1,000,000 credits from enemy drops."), 
		new Achievement_t(Achievement.TOTAL_KILLS_100, "Just getting warmed up", "Get 100 kills."), 
		new Achievement_t(Achievement.TOTAL_KILLS_1000, "Resistance is futile!", "Get 1,000 kills."), 
		new Achievement_t(Achievement.TOTAL_KILLS_10000, "They just don't learn...", "Get 10,000 kills!"), 
		new Achievement_t(Achievement.DOUBLE_KILLS_200, "C-c-c-c-c-combo!", "Get 200 double kills."), 
		new Achievement_t(Achievement.TRIPLE_KILLS_200, "Triple the flavor", "Get 200 triple kills."), 
		new Achievement_t(Achievement.PICKUPS_200, "I'll take those...", "Acquire 200 pickups."), 
		new Achievement_t(Achievement.DAMAGE_TAKEN_100000, "Can touch this", "Take 100,000 points of damage."), 
		new Achievement_t(Achievement.STUN_KILLS_200, "Now that's just not fair...", "Kill 200 stunned enemies."), 
		new Achievement_t(Achievement.NEAR_DEATH_VICTORY, "Had it the whole time...", "Complete a level with less than 5% health remaining."), 

		new Achievement_t(Achievement.COMPLETE_WORLD_1_HARD, "Annihilator of Azurus - Hard", "Defeat all levels on planet Azurus on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_2_HARD, "Champion of Chandra - Hard", "Defeat all levels on planet Chandra on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_3_HARD, "Nuisance of Naraka - Hard", "Defeat all levels on planet Naraka on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_4_HARD, "Antagonist of Astion - Hard", "Defeat all levels on planet Astion on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_5_HARD, "Prosecutor of Pythus - Hard", "Defeat all levels on planet Pythus on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_6_HARD, "Malison of Magrus - Hard", "Defeat all levels on planet Magrus on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_7_HARD, "Zealot of Zespain - Hard", "Defeat all levels on planet Zespain on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_1_HARDCORE, "Annihilator of Azurus - Hardcore", "Defeat all levels on planet Azurus in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_2_HARDCORE, "Champion of Chandra - Hardcore", "Defeat all levels on planet Chandra in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_3_HARDCORE, "Nuisance of Naraka - Hardcore", "Defeat all levels on planet Naraka in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_4_HARDCORE, "Antagonist of Astion - Hardcore", "Defeat all levels on planet Astion in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_5_HARDCORE, "Prosecutor of Pythus - Hardcore", "Defeat all levels on planet Pythus in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_6_HARDCORE, "Malison of Magrus - Hardcore", "Defeat all levels on planet Magrus in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_7_HARDCORE, "Zealot of Zespain - Hardcore", "Defeat all levels on planet Zespain in hardcore mode."),
		new Achievement_t(Achievement.COMPLETE_WORLD_1_HARD_HARDCORE, "Annihilator of Azurus - Insane!", "Defeat all levels on planet Azurus in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_2_HARD_HARDCORE, "Champion of Chandra - Insane!", "Defeat all levels on planet Chandra in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_3_HARD_HARDCORE, "Nuisance of Naraka - Insane!", "Defeat all levels on planet Naraka in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_4_HARD_HARDCORE, "Antagonist of Astion - Insane!", "Defeat all levels on planet Astion in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_5_HARD_HARDCORE, "Prosecutor of Pythus - Insane!", "Defeat all levels on planet Pythus in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_6_HARD_HARDCORE, "Malison of Magrus - Insane!", "Defeat all levels on planet Magrus in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_WORLD_7_HARD_HARDCORE, "Zealot of Zespain - Insane!", "Defeat all levels on planet Zespain in hardcore mode on hard difficulty."),
		new Achievement_t(Achievement.COMPLETE_GAME, "None dare stand in my way!", "Complete the game on normal difficulty."), 
		new Achievement_t(Achievement.COMPLETE_GAME_HARD, "The harder they are, the harder they fall!", "Complete the game on hard difficulty."), 
		new Achievement_t(Achievement.COMPLETE_GAME_HARDCORE, "Flawless victory!", "Complete the game on normal difficulty in hardcore mode."), 
		new Achievement_t(Achievement.COMPLETE_GAME_HARD_HARDCORE, "The greatest accomplishment in my life to date...", "Complete the game on hard difficulty in hardcore mode."), 
		new Achievement_t(Achievement.HARDCORE_DEATH, "Well that was a waste of my time...", "Have a profile deleted due to dying in hardcore mode."), 

		new Achievement_t(Achievement.ENDLESS_5, "Badge of Honor", "Defeat 5 waves in endless mode."), 
		new Achievement_t(Achievement.ENDLESS_25, "Pwnage is in my genes", "Defeat 25 waves in endless mode."), 
		new Achievement_t(Achievement.ENDLESS_100, "Exalted Carnage!", "Defeat 100 waves in endless mode."), 
	};

	/// <summary>
	/// The states OnGameStateChange acts on: entering the active state starts a new game's
	/// counters, while winner or loser closes the game and folds its numbers into the totals.
	/// </summary>
	public enum EClientGameState
	{
		k_EClientGameActive = 0,
		k_EClientGameWinner = 1,
		k_EClientGameLoser = 2
	}

	/// <summary>
	/// Unity calls this before the first Update. If Steam is not initialized, it returns without
	/// caching the game ID or registering callbacks. Otherwise it clears both flags, so a component
	/// that is enabled again requests and reloads stats from scratch.
	/// </summary>
	private void OnEnable()
	{
		if (!SteamManager.Initialized)
			return;
		// Cache the GameID for use in the Callbacks
		m_GameID = new CGameID(SteamUtils.GetAppID());

		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

		m_bRequestedStats = false;
		m_bStatsValid = false;
	}

	/// <summary>
	/// Linear search that compares the text of each entry's enum ID with ach. For example,
	/// "KILLS_LASER" returns the laser specialist entry, and text that matches no entry returns
	/// null.
	/// </summary>
	public Achievement_t GetAchievement_T(string ach)
	{
		foreach (Achievement_t a in m_Achievements)
		{
			if (a.m_eAchievementID.ToString() == ach)
				return a;
		}

		return null;
	}

	/// <summary>
	/// Runs every frame. It first handles the debug reset, then requests stats until the request
	/// succeeds, then, once stats are valid, checks thresholds and uploads any pending changes in
	/// that order, so an achievement unlocked this frame is committed in the same frame.
	/// </summary>
	private void Update()
	{
		if (Instance == null)
			Instance = this;

		// Debug reset: press R while holding Right Shift, with cheats allowed. ResetAllStats(true)
		// clears achievements as well as stats, and the fresh request makes OnUserStatsReceived
		// reload the local fields from the cleared values.
		if (Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.RightShift) && GlobalSettings.Instance.AllowCheats)
		{
			Debug.Log("Steam Stats Reset");
			SteamUserStats.ResetAllStats(true);
			SteamUserStats.RequestCurrentStats();
		}


		// Without Steam nothing below can run, so no request is made and no evaluation or store
		// happens.
		if (!SteamManager.Initialized)
			return;

		// Get info from Steam
		if (!m_bRequestedStats)
		{
			// Is Steam Loaded? if no, can't get stats, done
			if (!SteamManager.Initialized)
			{
				m_bRequestedStats = true;
				return;
			}

			// If yes, request our stats
			bool bSuccess = SteamUserStats.RequestCurrentStats();

			// This function should only return false if we weren't logged in, and we already checked that.
			// But handle it being false again anyway, just ask again later.
			m_bRequestedStats = bSuccess;
		}

		// Achievements are never evaluated on default zero counters before Steam's values have
		// loaded, so local state cannot push over stored progress.
		if (!m_bStatsValid)
			return;

		// Evaluate achievements
		foreach (Achievement_t achievement in m_Achievements)
		{
			// Entries that are already achieved are skipped, so SetAchievement is not called again
			// and the store flag is not raised every frame.
			if (achievement.m_bAchieved)
				continue;

			// Only counter-based achievements have a case. World, game, endless and other entries
			// match no case and are left for explicit unlock calls. Inside a case, continue moves
			// on to the next achievement, while break leaves only the switch.
			switch (achievement.m_eAchievementID)
			{
				case Achievement.TOTAL_KILLS_100:
					{
						// Example: with m_totalKills at 1500, this case and the 1000 case both
						// unlock in the same frame, while the 10000 case continues without
						// unlocking.
						if (m_totalKills < 100)
						continue;
						UnlockAchievement(achievement);
						break;
					}
				case Achievement.TOTAL_KILLS_1000:
					{
						if (m_totalKills < 1000)
							continue;
						UnlockAchievement(achievement);
						break;
					}
				case Achievement.TOTAL_KILLS_10000:
					{
						if (m_totalKills < 10000)
							continue;
						UnlockAchievement(achievement);
						break;
					}
				case Achievement.AEGIS_KILLS_10:
					{
						if (m_aegisKills < 10)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.AEGIS_KILLS_100:
					{
						if (m_aegisKills < 100)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.AOE_KILLS_50:
					{
						if (m_aoeKills < 50)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.AOE_KILLS_500:
					{
						if (m_aoeKills < 500)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.CREDITS_PICKED_UP_50K:
					{
						// Example: 199999 credits has passed 50000 but stops at the 200000 check,
						// so only the first credit achievement unlocks.
						if (m_creditsPickedUp < 50000)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.CREDITS_PICKED_UP_200K:
					{
						if (m_creditsPickedUp < 200000)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.CREDITS_PICKED_UP_1M:
					{
						if (m_creditsPickedUp < 1000000)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_BOUNCEGUN:
					{
						// With numberOfReqKills at 200, a count of 199 skips the unlock and a
						// count of exactly 200 unlocks, because the comparison is strictly
						// less-than.
						if (m_totalKillsWithBounceGun < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_BOUNCENOVA:
					{
						if (m_totalKillsWithBounceNova < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_CLUSTERNOVA:
					{
						if (m_totalKillsWithClusterNova < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}
				case Achievement.KILLS_EDART:
					{
						if (m_totalKillsWithEDart < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}
				case Achievement.KILLS_FIREBLASTER:
					{
						if (m_totalKillsWithFireblaster < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_FLAMETHROWER:
					{
						if (m_totalKillsWithFlamethrower < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_JUGGERNAUT:
					{
						if (m_totalKillsWithJuggernaut < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_LASER:
					{
						if (m_totalKillsWithLaser < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_MDART:
					{
						if (m_totalKillsWithMDart < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_MINIGUN:
					{
						if (m_totalKillsWithMinigun < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_PULSAR:
					{
						if (m_totalKillsWithPulsar < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_PYRONOVA:
					{
						if (m_totalKillsWithPyroNova < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_RAILGUN:
					{
						if (m_totalKillsWithRailgun < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_SHADOWGUN:
					{
						if (m_totalKillsWithShadowGun < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_SLUDGE:
					{
						if (m_totalKillsWithSludge < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_SNIPER:
					{
						if (m_totalKillsWithSniper < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_SPECTREBLAST:
					{
						if (m_totalKillsWithSpectreBlast < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_SWARMCANNON:
					{
						if (m_totalKillsWithSwarmCannon < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_TRISHOT:
					{
						if (m_totalKillsWithTrishot < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}

				case Achievement.KILLS_UNSTABLEENERGY:
					{
						if (m_totalKillsWithUnstableEnergy < numberOfReqKills)
							continue;
						UnlockAchievement(achievement);
						break;
					}
			}
		}

		// Store stats in the Steam database if necessary
		if (m_bStoreStats && !GlobalSettings.Instance.DisableAchievements)
		{
			// SetStat only updates Steam's local copy, and StoreStats below uploads it. Each name
			// here must match the one read in OnUserStatsReceived, or a reload after a failed
			// validation brings back other values. DisableAchievements blocks only this upload;
			// UnlockAchievement still calls SetAchievement.
			SteamUserStats.SetStat("kills_bounceGun", m_totalKillsWithBounceGun);
			SteamUserStats.SetStat("kills_bounceNova", m_totalKillsWithBounceNova);
			SteamUserStats.SetStat("kills_clusterNova", m_totalKillsWithClusterNova);
			SteamUserStats.SetStat("kills_eDart", m_totalKillsWithEDart);
			SteamUserStats.SetStat("kills_fireblaster", m_totalKillsWithFireblaster);
			SteamUserStats.SetStat("kills_flamethrower", m_totalKillsWithFlamethrower);
			SteamUserStats.SetStat("kills_juggernaut", m_totalKillsWithJuggernaut);
			SteamUserStats.SetStat("kills_laser", m_totalKillsWithLaser);
			SteamUserStats.SetStat("kills_mDart", m_totalKillsWithMDart);
			SteamUserStats.SetStat("kills_miniGun", m_totalKillsWithMinigun);
			SteamUserStats.SetStat("kills_pulsar", m_totalKillsWithPulsar);
			SteamUserStats.SetStat("kills_pyroNova", m_totalKillsWithPyroNova);
			SteamUserStats.SetStat("kills_railGun", m_totalKillsWithRailgun);
			SteamUserStats.SetStat("kills_shadowGun", m_totalKillsWithShadowGun);
			SteamUserStats.SetStat("kills_sludge", m_totalKillsWithSludge);
			SteamUserStats.SetStat("kills_sniper", m_totalKillsWithSniper);
			SteamUserStats.SetStat("kills_spectreBlast", m_totalKillsWithSpectreBlast);
			SteamUserStats.SetStat("kills_swarmCannon", m_totalKillsWithSwarmCannon);
			SteamUserStats.SetStat("kills_trishot", m_totalKillsWithTrishot);
			SteamUserStats.SetStat("kills_unstableEnergy", m_totalKillsWithUnstableEnergy);
			SteamUserStats.SetStat("aoe_kills", m_aoeKills);
			SteamUserStats.SetStat("aegis_kills", m_aegisKills);
			SteamUserStats.SetStat("credits_picked_up", m_creditsPickedUp);
			SteamUserStats.SetStat("total_kills", m_totalKills);
			SteamUserStats.SetStat("stun_kills", m_stunKills);
			SteamUserStats.SetStat("pickups_acquired", m_pickupsAcquired);
			SteamUserStats.SetStat("damage_taken", m_damageTaken);
			SteamUserStats.SetStat("double_kills", m_doubleKills);
			SteamUserStats.SetStat("triple_kills", m_tripleKills);
			SteamUserStats.SetStat("endless_level", m_endlessLevel);
			SteamUserStats.SetStat("levels_completed_w1", m_levelsCompleted_W1);
			SteamUserStats.SetStat("levels_completed_w2", m_levelsCompleted_W2);
			SteamUserStats.SetStat("levels_completed_w3", m_levelsCompleted_W3);
			SteamUserStats.SetStat("levels_completed_w4", m_levelsCompleted_W4);
			SteamUserStats.SetStat("levels_completed_w5", m_levelsCompleted_W5);
			SteamUserStats.SetStat("levels_completed_w6", m_levelsCompleted_W6);
			SteamUserStats.SetStat("levels_completed_w7", m_levelsCompleted_W7);
			SteamUserStats.SetStat("levels_completed_w1_hard", m_levelsCompleted_W1_hard);
			SteamUserStats.SetStat("levels_completed_w2_hard", m_levelsCompleted_W2_hard);
			SteamUserStats.SetStat("levels_completed_w3_hard", m_levelsCompleted_W3_hard);
			SteamUserStats.SetStat("levels_completed_w4_hard", m_levelsCompleted_W4_hard);
			SteamUserStats.SetStat("levels_completed_w5_hard", m_levelsCompleted_W5_hard);
			SteamUserStats.SetStat("levels_completed_w6_hard", m_levelsCompleted_W6_hard);
			SteamUserStats.SetStat("levels_completed_w7_hard", m_levelsCompleted_W7_hard);
			SteamUserStats.SetStat("levels_completed_w1_hardcore", m_levelsCompleted_W1_hardcore);
			SteamUserStats.SetStat("levels_completed_w2_hardcore", m_levelsCompleted_W2_hardcore);
			SteamUserStats.SetStat("levels_completed_w3_hardcore", m_levelsCompleted_W3_hardcore);
			SteamUserStats.SetStat("levels_completed_w4_hardcore", m_levelsCompleted_W4_hardcore);
			SteamUserStats.SetStat("levels_completed_w5_hardcore", m_levelsCompleted_W5_hardcore);
			SteamUserStats.SetStat("levels_completed_w6_hardcore", m_levelsCompleted_W6_hardcore);
			SteamUserStats.SetStat("levels_completed_w7_hardcore", m_levelsCompleted_W7_hardcore);
			SteamUserStats.SetStat("levels_completed_w1_hard_hardcore", m_levelsCompleted_W1_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w2_hard_hardcore", m_levelsCompleted_W2_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w3_hard_hardcore", m_levelsCompleted_W3_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w4_hard_hardcore", m_levelsCompleted_W4_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w5_hard_hardcore", m_levelsCompleted_W5_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w6_hard_hardcore", m_levelsCompleted_W6_hard_hardcore);
			SteamUserStats.SetStat("levels_completed_w7_hard_hardcore", m_levelsCompleted_W7_hard_hardcore);

			// The return value only says whether the upload was sent. The server's verdict arrives
			// later in OnUserStatsStored.
			bool bSuccess = SteamUserStats.StoreStats();
			m_bStoreStats = !bSuccess; // If this failed, we never sent anything to the server, try
									   // again later.
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Accumulate distance traveled
	//-----------------------------------------------------------------------------
	public void AddDistanceTraveled(int flDistance)
	{
		// Adds to the current game's distance. The sum reaches the totals only when
		// OnGameStateChange sees a win or a loss.
		m_flGameFeetTraveled += flDistance;
	}

	//-----------------------------------------------------------------------------
	// Purpose: Game state has changed
	//-----------------------------------------------------------------------------
	public void OnGameStateChange(EClientGameState eNewState)
	{
		// State changes that arrive before stats are valid are dropped completely, including the
		// per-game reset for the active state.
		if (!m_bStatsValid)
			return;

		if (eNewState == EClientGameState.k_EClientGameActive)
		{
			// Starting a game clears its distance and records its start time, which later sets the
			// duration at the win or loss.
			m_flGameFeetTraveled = 0;
			m_ulTickCountGameStart = (int)Time.time;
		}
		else if ((eNewState == EClientGameState.k_EClientGameWinner) || (eNewState == EClientGameState.k_EClientGameLoser))
		{
			// win or lose, we've been playing a game
			if (eNewState == EClientGameState.k_EClientGameWinner)
			{
				m_nTotalNumWins++;
			}
			else
			{
				m_nTotalNumLosses++;
			}

			// Every win or loss counts as one game, so NumGames always equals NumWins plus
			// NumLosses within a session.
			m_nTotalGamesPlayed++;

			m_flTotalFeetTraveled += m_flGameFeetTraveled;

			// The maximum is checked after the game's distance has been added to the total.
			// Example: games of 300 and then 200 leave a total of 500 and a maximum of 300.
			if (m_flGameFeetTraveled > m_flMaxFeetTraveled)
			{
				m_flMaxFeetTraveled = m_flGameFeetTraveled;
			}

			// Example: a start at Time.time 12.7 is stored as 12, and an end at 70.3 gives a
			// duration of 58.3 seconds.
			m_flGameDurationSeconds = (Time.time - m_ulTickCountGameStart);
			// Asks the next Update to upload stats. The session totals above are not among the
			// stats it writes.
			m_bStoreStats = true;
		}
	}

	/// <summary>
	/// Lets callers unlock by enum. The enum name is turned into an array entry through
	/// GetAchievement_T and then passed to UnlockAchievement. An entry that is already achieved is
	/// set and flagged again.
	/// </summary>
	public void UnlockAch(Achievement achievement)
	{
		UnlockAchievement(GetAchievement_T(achievement.ToString()));
	}

	//-----------------------------------------------------------------------------
	// Purpose: Unlock an achievement
	//-----------------------------------------------------------------------------
	public void UnlockAchievement(Achievement_t achievement)
	{
		// Setting the local flag first makes Update's loop skip this entry from now on.
		// SetAchievement only changes Steam's local copy; the StoreStats call in the next Update
		// commits it, which later raises OnAchievementStored.
		achievement.m_bAchieved = true;

		// mark it down
		SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

		// Store stats end of frame
		m_bStoreStats = true;
	}

	//-----------------------------------------------------------------------------
	// Purpose: We have stats data from Steam. It is authoritative, so update
	//			our data with those results now.
	//-----------------------------------------------------------------------------
	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		// Called by Steam after RequestCurrentStats, and directly by OnUserStatsStored when values
		// were reverted. On success it replaces every local flag, name, description and counter
		// with Steam's values.
		if (!SteamManager.Initialized)
			return;
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			if (EResult.k_EResultOK == pCallback.m_eResult)
			{
				Debug.Log("Received stats and achievements from Steam\n");

				// Validity is set before the fields are filled. This is safe here because
				// callbacks and Update run on the same thread, so no frame can see half-loaded
				// data.
				m_bStatsValid = true;

				// load achievements
				foreach (Achievement_t ach in m_Achievements)
				{
					// GetAchievement writes straight into the entry's m_bAchieved through the out
					// argument. The display name and description are read only when that call
					// succeeds; on failure the entry keeps its array text.
					bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
					if (ret)
					{
						ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
						ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
					}
					else
					{
						Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID +
												"\nIs it registered in the Steam Partner site?");
					}
				}

				// Each read must use the same name as the matching SetStat in Update. The return
				// values are ignored, so a read that fails leaves whatever GetStat puts in the out
				// argument.
				SteamUserStats.GetStat("kills_bounceGun", out m_totalKillsWithBounceGun);
				SteamUserStats.GetStat("kills_bounceNova", out m_totalKillsWithBounceNova);
				SteamUserStats.GetStat("kills_clusterNova", out m_totalKillsWithClusterNova);
				SteamUserStats.GetStat("kills_eDart", out m_totalKillsWithEDart);
				SteamUserStats.GetStat("kills_fireblaster", out m_totalKillsWithFireblaster);
				SteamUserStats.GetStat("kills_flamethrower", out m_totalKillsWithFlamethrower);
				SteamUserStats.GetStat("kills_juggernaut", out m_totalKillsWithJuggernaut);
				SteamUserStats.GetStat("kills_laser", out m_totalKillsWithLaser);
				SteamUserStats.GetStat("kills_mDart", out m_totalKillsWithMDart);
				SteamUserStats.GetStat("kills_miniGun", out m_totalKillsWithMinigun);
				SteamUserStats.GetStat("kills_pulsar", out m_totalKillsWithPulsar);
				SteamUserStats.GetStat("kills_pyroNova", out m_totalKillsWithPyroNova);
				SteamUserStats.GetStat("kills_railGun", out m_totalKillsWithRailgun);
				SteamUserStats.GetStat("kills_shadowGun", out m_totalKillsWithShadowGun);
				SteamUserStats.GetStat("kills_sludge", out m_totalKillsWithSludge);
				SteamUserStats.GetStat("kills_sniper", out m_totalKillsWithSniper);
				SteamUserStats.GetStat("kills_spectreBlast", out m_totalKillsWithSpectreBlast);
				SteamUserStats.GetStat("kills_swarmCannon", out m_totalKillsWithSwarmCannon);
				SteamUserStats.GetStat("kills_trishot", out m_totalKillsWithTrishot);
				SteamUserStats.GetStat("kills_unstableEnergy", out m_totalKillsWithUnstableEnergy);
				SteamUserStats.GetStat("aoe_kills", out m_aoeKills);
				SteamUserStats.GetStat("aegis_kills", out m_aegisKills);
				SteamUserStats.GetStat("credits_picked_up", out m_creditsPickedUp);
				SteamUserStats.GetStat("total_kills", out m_totalKills);
				SteamUserStats.GetStat("stun_kills", out m_stunKills);
				SteamUserStats.GetStat("pickups_acquired", out m_pickupsAcquired);
				SteamUserStats.GetStat("damage_taken", out m_damageTaken);
				SteamUserStats.GetStat("double_kills", out m_doubleKills);
				SteamUserStats.GetStat("triple_kills", out m_tripleKills);
				SteamUserStats.GetStat("levels_completed_w1", out m_levelsCompleted_W1);
				SteamUserStats.GetStat("levels_completed_w2", out m_levelsCompleted_W2);
				SteamUserStats.GetStat("levels_completed_w3", out m_levelsCompleted_W3);
				SteamUserStats.GetStat("levels_completed_w4", out m_levelsCompleted_W4);
				SteamUserStats.GetStat("levels_completed_w5", out m_levelsCompleted_W5);
				SteamUserStats.GetStat("levels_completed_w6", out m_levelsCompleted_W6);
				SteamUserStats.GetStat("levels_completed_w7", out m_levelsCompleted_W7);
				SteamUserStats.GetStat("levels_completed_w1_hard", out m_levelsCompleted_W1_hard);
				SteamUserStats.GetStat("levels_completed_w2_hard", out m_levelsCompleted_W2_hard);
				SteamUserStats.GetStat("levels_completed_w3_hard", out m_levelsCompleted_W3_hard);
				SteamUserStats.GetStat("levels_completed_w4_hard", out m_levelsCompleted_W4_hard);
				SteamUserStats.GetStat("levels_completed_w5_hard", out m_levelsCompleted_W5_hard);
				SteamUserStats.GetStat("levels_completed_w6_hard", out m_levelsCompleted_W6_hard);
				SteamUserStats.GetStat("levels_completed_w7_hard", out m_levelsCompleted_W7_hard);
				SteamUserStats.GetStat("levels_completed_w1_hardcore", out m_levelsCompleted_W1_hardcore);
				SteamUserStats.GetStat("levels_completed_w2_hardcore", out m_levelsCompleted_W2_hardcore);
				SteamUserStats.GetStat("levels_completed_w3_hardcore", out m_levelsCompleted_W3_hardcore);
				SteamUserStats.GetStat("levels_completed_w4_hardcore", out m_levelsCompleted_W4_hardcore);
				SteamUserStats.GetStat("levels_completed_w5_hardcore", out m_levelsCompleted_W5_hardcore);
				SteamUserStats.GetStat("levels_completed_w6_hardcore", out m_levelsCompleted_W6_hardcore);
				SteamUserStats.GetStat("levels_completed_w7_hardcore", out m_levelsCompleted_W7_hardcore);
				SteamUserStats.GetStat("levels_completed_w1_hard_hardcore", out m_levelsCompleted_W1_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w2_hard_hardcore", out m_levelsCompleted_W2_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w3_hard_hardcore", out m_levelsCompleted_W3_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w4_hard_hardcore", out m_levelsCompleted_W4_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w5_hard_hardcore", out m_levelsCompleted_W5_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w6_hard_hardcore", out m_levelsCompleted_W6_hard_hardcore);
				SteamUserStats.GetStat("levels_completed_w7_hard_hardcore", out m_levelsCompleted_W7_hard_hardcore);
			}
			else
			{
				// No stats were loaded, so m_bStatsValid stays false and Update neither evaluates
				// nor stores. The request itself is not repeated, because m_bRequestedStats is
				// already true.
				Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: Our stats data was stored!
	//-----------------------------------------------------------------------------
	private void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			// Steam has accepted the upload, so the local values already match and nothing needs
			// to be done.
			if (EResult.k_EResultOK == pCallback.m_eResult)
			{
			}
			else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
			{
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t();
				// A synthetic success callback for this game makes OnUserStatsReceived reload all
				// counters and achievement flags from Steam's reverted values.
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(callback);
			}
			else
			{
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	//-----------------------------------------------------------------------------
	// Purpose: An achievement was stored
	//-----------------------------------------------------------------------------
	private void OnAchievementStored(UserAchievementStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			// A maximum progress of zero marks a full unlock rather than a progress notice. Only
			// full unlocks are queued in AchievementHolder for on-screen display.
			if (0 == pCallback.m_nMaxProgress)
			{
				AchievementHolder.instance.achievementsToUnlockVisually.Add(pCallback.m_rgchAchievementName);
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	/// <summary>
	/// Debug panel. GUILayout calls only work during an OnGUI pass, so this must be called from
	/// one. It lists the session numbers on the left and every achievement in a 300-pixel-wide area
	/// at the right edge.
	/// </summary>
	public void Render()
	{
		if (!SteamManager.Initialized)
		{
			GUILayout.Label("Steamworks not Initialized");
			return;
		}

		GUILayout.Label("m_ulTickCountGameStart: " + m_ulTickCountGameStart);
		GUILayout.Label("m_flGameDurationSeconds: " + m_flGameDurationSeconds);
		GUILayout.Label("m_flGameFeetTraveled: " + m_flGameFeetTraveled);

		// blank space between the stat numbers and the achievements
		GUILayout.Space(10);

		GUILayout.Label("NumGames: " + m_nTotalGamesPlayed);
		GUILayout.Label("NumWins: " + m_nTotalNumWins);
		GUILayout.Label("NumLosses: " + m_nTotalNumLosses);
		GUILayout.Label("FeetTraveled: " + m_flTotalFeetTraveled);
		GUILayout.Label("MaxFeetTraveled: " + m_flMaxFeetTraveled);
		GUILayout.Label("AverageSpeed: " + m_flAverageSpeed);

		// The area is anchored to the top-right corner and is 800 pixels tall; each achievement
		// takes three labels and a 20-pixel gap.
		GUILayout.BeginArea(new Rect(Screen.width - 300, 0, 300, 800));
		foreach (Achievement_t ach in m_Achievements)
		{
			GUILayout.Label(ach.m_eAchievementID.ToString());
			GUILayout.Label(ach.m_strName + " - " + ach.m_strDescription);
			GUILayout.Label("Achieved: " + ach.m_bAchieved);
			GUILayout.Space(20);
		}

		// Does the same as the debug key combination and also restarts the per-game counters. That
		// restart happens only while m_bStatsValid is still true, because OnGameStateChange
		// ignores calls before then.
		if (GUILayout.Button("RESET STATS AND ACHIEVEMENTS"))
		{
			SteamUserStats.ResetAllStats(true);
			SteamUserStats.RequestCurrentStats();
			OnGameStateChange(EClientGameState.k_EClientGameActive);
		}
		GUILayout.EndArea();
	}

	/// <summary>
	/// Scans AchievementHolder's sets for the one with the same enum and picks its icon from the
	/// local achieved flag. If no set matches, the result is null.
	/// </summary>
	public Sprite FindAchievementImage(Achievement ach)
	{
		foreach (AchievementSet set in AchievementHolder.instance.achievements)
		{
			if (set.achievement == ach)
			{
				if (GetAchievement_T(ach.ToString()).m_bAchieved)
					return set.achievedIcon;
				else
					return set.unachievedIcon;
			}
		}
		return null;
	}
}
