// The game's data as the inspector would hold it, in its plainest working form: one avatar, one
// core with its action, one enemy, and planets with the two maps the lobby shows, each with four
// wave sets of two waves, and a hazard on one map; one achievement entry for each achievement. Art
// (icons, thumbnails) is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static class GameData
    {
        static readonly List<ItemRarity> AllRarities = Enum.GetValues(typeof(ItemRarity)).Cast<ItemRarity>().ToList();

        public static Avatar Avatar()
        {
            var avatar = Placeholders.Asset<Avatar>("Tank");
            avatar.Guid = "avatar-tank";
            avatar.Rarities = AllRarities;
            avatar.RarityNames = AllRarities.Select(r => r + " Tank").ToArray();
            avatar.AvatarIcons = AllRarities.Select(r => new Sprite()).ToArray();
            avatar.AvatarDescription = "A plain tank.";
            avatar.ActionSlots = new[] { CoreType.Artillery, CoreType.Hull, CoreType.Tech, CoreType.Ultimate };
            avatar.Enhancements = new[]
            {
                new AvatarEnhancement { EnhancementName = "Health", Attribute = CharacterAttribute.Health, PerLevelValue = 10, StartingCost = 100, NumOfLevels = 5 },
                new AvatarEnhancement { EnhancementName = "Damage", Attribute = CharacterAttribute.DamageBoost, PerLevelValue = 5, StartingCost = 100, NumOfLevels = 5 },
                new AvatarEnhancement { EnhancementName = "Speed", Attribute = CharacterAttribute.Speed, PerLevelValue = 0.2f, StartingCost = 100, NumOfLevels = 5 },
            };
            avatar.BrawlEnhancements = new[] { 0, 0, 0 };
            return avatar;
        }

        /// <summary>The cannon; its shell ends on, and damages, the other team's actors made of actors.</summary>
        public static Core Core(CollisionMaterial actors = null)
        {
            var action = Placeholders.Asset<ActionInfo>("Cannon");
            action.ActionName = "Cannon";
            action.ProjectileInfo = Placeholders.Asset<ProjectileInfo>("Cannon Shell");
            action.ProjectileInfo.projectileEffects = new[] { new AttributeEffect { characterAttribute = CharacterAttribute.Speed, amount = 10, canStack = true } };
            action.Effects = new List<Effect>();
            if (actors != null)
            {
                action.Effects.Add(Damage(actors, 100));
                action.ProjectileInfo.destructingCollisionMaterials.Add(actors);
            }

            var core = Placeholders.Asset<Core>("Cannon");
            core.Guid = "core-cannon";
            core.Rarities = AllRarities;
            core.RarityNames = AllRarities.Select(r => r + " Cannon").ToArray();
            core.CoreIcons = AllRarities.Select(r => new Sprite()).ToArray();
            core.AudioVisualSets = AllRarities.Select(r => new AudioVisualSet()).ToArray();
            foreach (var set in core.AudioVisualSets) Placeholders.Fill(null, set);
            core.CoreDescription = "Fires one shell.";
            core.CoreType = CoreType.Artillery;
            core.BaseActionInfo = action;
            core.Enhancements = new[]
            {
                new Enhancement { EnhancementName = "Damage", EnhancementType = EnhancementType.Damage, PerLevelValue = -5, StartingCost = 100, CostMultiplier = 1.5f, NumOfLevels = 5 },
                new Enhancement { EnhancementName = "Clip Size", EnhancementType = EnhancementType.ClipSize, PerLevelValue = 1, StartingCost = 100, CostMultiplier = 1.5f, NumOfLevels = 3 },
                new Enhancement { EnhancementName = "Cooldown", EnhancementType = EnhancementType.Cooldown, PerLevelValue = -0.02f, StartingCost = 100, CostMultiplier = 1.5f, NumOfLevels = 3 },
            };
            core.BrawlEnhancements = new[] { 0, 0, 0 };
            return core;
        }

        /// <summary>An effect that takes this much health from the other team's actors made of actors.</summary>
        static Effect Damage(CollisionMaterial actors, float amount)
        {
            var damage = new Effect { targets = new[] { EffectedTarget.OtherTeamOnGettingHit }, effectedMaterials = new[] { actors } };
            Placeholders.Fill(null, damage);
            damage.effects.consumableEffects = new[] { new ConsumableEffect { consumableAttribute = CharacterAttribute.Health, amount = -amount } };
            return damage;
        }

        /// <summary>A lava area on the map: it warns for a second, then burns the players in it for a second, then rests for two.</summary>
        static void Hazard(Map map, CollisionMaterial actors)
        {
            var lava = Placeholders.Child(map.transform, "Lava", typeof(ActableTerrain)).GetComponent<ActableTerrain>();
            lava.transform.position = new Vector3(6, 0, -8);
            Placeholders.Child(lava.transform, "Area", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(4, 1, 4);
            lava.WarningTime = 1; lava.Duration = 1; lava.Delay = 2; lava.TickInterval = 0.5f;
            lava.Action = Placeholders.Asset<ActionInfo>("Lava");
            lava.Action.Effects = new List<Effect> { Damage(actors, 10) };
        }

        public static AvatarAI Enemy(Core core)
        {
            var enemy = Placeholders.Asset<AvatarAI>("Drone");
            enemy.Guid = "enemy-drone";
            enemy.Rarities = new List<ItemRarity> { ItemRarity.Basic };
            enemy.RarityNames = new[] { "Drone" };
            enemy.Cores = new[] { new CoreAiSet { Core = core, RarityIndex = 1, CoreEnhancementLevels = new[] { 0, 0, 0 }, Damage = 10 } };
            enemy.ActionReloadModifiers = new[] { 1f, 1f, 1f, 1f };
            enemy.ActionCooldownModifiers = new[] { 1f, 1f, 1f, 1f };
            return enemy;
        }

        /// <summary>A planet with its two maps; with a hazard, its first map has lava that burns actors made of it.</summary>
        public static Planet Planet(AvatarAI enemy, string name = "Planet 1", CollisionMaterial hazard = null)
        {
            var planet = Placeholders.Asset<Planet>(name);
            planet.PlanetName = name;
            planet.Maps = new[] { Map("Map 1", enemy), Map("Map 2", enemy) };
            if (hazard != null) Hazard(planet.Maps[0], hazard);
            return planet;
        }

        static Map Map(string name, AvatarAI enemy)
        {
            var map = Placeholders.Prefab<Map>(name);
            map.Name = name;
            Placeholders.Children(map.SpawnPointHolder, 6);
            Placeholders.Children(map.PlayerSpawnPointHolder, 4);
            Placeholders.Children(map.ConsumableSpawnPoints, 1);
            for (int i = 0; i < 4; i++)
            {
                map.SpawnPointHolder.GetChild(i).position = new Vector3(4 * i - 6, 0, 12);
                map.PlayerSpawnPointHolder.GetChild(i).position = new Vector3(2 * i - 3, 0, -8);
            }
            // four wave sets of two waves: the lobby's map buttons 1-4 (or 5-8) and the waves of a map
            map.WaveSets = Enumerable.Range(0, 4).Select(i => new WaveSet
            {
                Waves = Enumerable.Range(0, 2).Select(w => new Wave { Enemies = new[] { new EnemySpawn { Avatar = enemy, SpawnIndex = w } } }).ToArray(),
            }).ToArray();
            return map;
        }

        public static AchievementSet[] Achievements()
        {
            return Enum.GetValues(typeof(Achievement)).Cast<Achievement>()
                .Select(a => new AchievementSet { achievement = a, achievedIcon = new Sprite(), unachievedIcon = new Sprite() }).ToArray();
        }
    }
}
