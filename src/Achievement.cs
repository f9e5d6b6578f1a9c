public enum Achievement
{
    COMPLETE_WORLD_1, // All world 1 (not completing endless, not including island 6)
    COMPLETE_WORLD_2, // All world 2 (not completing endless, not including island 6)
    COMPLETE_WORLD_3, // All world 3 (not completing endless, not including island 6)
    COMPLETE_WORLD_4, // All world 4 (not completing endless, not including island 6)
    COMPLETE_WORLD_5, // All world 5 (not completing endless, not including island 6)
    COMPLETE_WORLD_6, // All world 6 (not completing endless, not including island 6)
    COMPLETE_WORLD_7, // All world 7 (not completing endless, not including island 6)
    KILLS_BOUNCEGUN,
    KILLS_BOUNCENOVA,
    KILLS_CLUSTERNOVA,
    KILLS_EDART,
    KILLS_FIREBLASTER,
    KILLS_FLAMETHROWER,
    KILLS_JUGGERNAUT,
    KILLS_LASER,
    KILLS_MDART,
    KILLS_MINIGUN,
    KILLS_PULSAR,
    KILLS_PYRONOVA,
    KILLS_RAILGUN,
    KILLS_SHADOWGUN,
    KILLS_SLUDGE,
    KILLS_SNIPER,
    KILLS_SPECTREBLAST,
    KILLS_SWARMCANNON,
    KILLS_TRISHOT,
    KILLS_UNSTABLEENERGY,
    AOE_KILLS_50, // 50 kills with any rocket ability
    AOE_KILLS_500, // 500 kills with any rocket ability
    AEGIS_KILLS_10, // 10 kills with aegis overload
    AEGIS_KILLS_100, // 100 kills with aegis overload
    CREDITS_PICKED_UP_50K, // 50k credits picked up in total (all worlds & endless)
    CREDITS_PICKED_UP_200K, // 200k credits picked up in total (all worlds & endless)
    CREDITS_PICKED_UP_1M, // 1m credits picked up in total (all worlds & endless)
    TOTAL_KILLS_100, // 100 total kills
    TOTAL_KILLS_1000, // 1000 total kills
    TOTAL_KILLS_10000, // 10000 total kills
    DOUBLE_KILLS_200, // 200 double kills
    TRIPLE_KILLS_200, // 200 triple kills
    PICKUPS_200, // 200 pickups
    DAMAGE_TAKEN_100000, // Must receive 100000 damage
    STUN_KILLS_200, // Must kill 200 enemies with pulse stun
    NEAR_DEATH_VICTORY, // Must win a round with a streak blocking at 1 hp
    COMPLETE_WORLD_1_HARDCORE, // All world 1 (not completing endless, not including island 6)
    COMPLETE_WORLD_2_HARDCORE, // All world 2 (not completing endless, not including island 6)
    COMPLETE_WORLD_3_HARDCORE, // All world 3 (not completing endless, not including island 6)
    COMPLETE_WORLD_4_HARDCORE, // All world 4 (not completing endless, not including island 6)
    COMPLETE_WORLD_5_HARDCORE, // All world 5 (not completing endless, not including island 6)
    COMPLETE_WORLD_6_HARDCORE, // All world 6 (not completing endless, not including island 6)
    COMPLETE_WORLD_7_HARDCORE, // All world 7 (not completing endless, not including island 6)
    COMPLETE_WORLD_1_HARD, // All world 1 (not completing endless, not including island 6)
    COMPLETE_WORLD_2_HARD, // All world 2 (not completing endless, not including island 6)
    COMPLETE_WORLD_3_HARD, // All world 3 (not completing endless, not including island 6)
    COMPLETE_WORLD_4_HARD, // All world 4 (not completing endless, not including island 6)
    COMPLETE_WORLD_5_HARD, // All world 5 (not completing endless, not including island 6)
    COMPLETE_WORLD_6_HARD, // All world 6 (not completing endless, not including island 6)
    COMPLETE_WORLD_7_HARD, // All world 7 (not completing endless, not including island 6)
    COMPLETE_WORLD_1_HARD_HARDCORE, // All world 1 (not completing endless, not including island 6)
    COMPLETE_WORLD_2_HARD_HARDCORE, // All world 2 (not completing endless, not including island 6)
    COMPLETE_WORLD_3_HARD_HARDCORE, // All world 3 (not completing endless, not including island 6)
    COMPLETE_WORLD_4_HARD_HARDCORE, // All world 4 (not completing endless, not including island 6)
    COMPLETE_WORLD_5_HARD_HARDCORE, // All world 5 (not completing endless, not including island 6)
    COMPLETE_WORLD_6_HARD_HARDCORE, // All world 6 (not completing endless, not including island 6)
    COMPLETE_WORLD_7_HARD_HARDCORE, // All world 7 (not completing endless, not including island 6)
    COMPLETE_GAME, // All worlds (not including island 6 or endless)
    COMPLETE_GAME_HARDCORE, // All worlds hardcore (not including island 6 or endless)
    COMPLETE_GAME_HARD, // All worlds hard (not including island 6 or endless)
    COMPLETE_GAME_HARD_HARDCORE, // All worlds and hard and hardcore
    HARDCORE_DEATH, // Die on hardcore mode
    ENDLESS_5, // Reach 5 loops on endless
    ENDLESS_25, // Reach 25 loops on endless
    ENDLESS_100, // Reach 100 loops on endless
}
