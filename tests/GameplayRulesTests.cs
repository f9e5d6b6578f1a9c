using System;
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The rules the gameplay rests on: attribute maths, damage and death, enhancements, the AI's
    /// choices, loot chances, the projectile's and cast's rules, areas over time and the mouse's target.</summary>
    public class GameplayRulesTests : GameplayTest
    {
        static CollisionMaterial Material(string name)
        {
            var material = ScriptableObject.CreateInstance<CollisionMaterial>();
            material.name = name;
            return material;
        }

        static GameObject Wall(CollisionMaterial material, Vector3 position, Vector3 size)
        {
            var wall = new GameObject("Wall");
            wall.AddComponent<BoxCollider>().size = size;
            wall.AddComponent<CollisionMaterials>().StartingMaterials = new[] { material };
            wall.AddComponent<Rigidbody>();
            wall.transform.position = position;
            return wall;
        }

        [Fact]
        public void AttributesAddTheStrongestNonStackingBasesAndEveryStackingOneThenPercentagesThenSetAndHealthStaysAtZero()
        {
            var player = Started();
            var attributes = player.GetComponent<Attributes>();
            Func<float> armor = () => attributes.GetAttributeValue(CharacterAttribute.Armor);
            Action<CharacterAttribute, float, EffectMethod, bool> add = (attribute, amount, method, stack) => attributes.Effects.Add(
                Context.CreateAttributeEffectInstance(new AttributeEffect { characterAttribute = attribute, amount = amount, effectMethod = method, canStack = stack }));

            foreach (var amount in new[] { 10f, 30f, -5f, -20f }) add(CharacterAttribute.Armor, amount, EffectMethod.Base, false);
            Assert.Equal(10, armor());
            add(CharacterAttribute.Armor, 5, EffectMethod.Base, true);
            add(CharacterAttribute.Armor, 5, EffectMethod.Base, true);
            Assert.Equal(20, armor());
            add(CharacterAttribute.Armor, 50, EffectMethod.Percentage, false);
            add(CharacterAttribute.Armor, 20, EffectMethod.Percentage, false);
            add(CharacterAttribute.Armor, 10, EffectMethod.Percentage, true);
            Assert.Equal(32, armor(), 3);
            add(CharacterAttribute.Armor, 7, EffectMethod.Set, false);
            add(CharacterAttribute.Armor, 3, EffectMethod.Set, true);
            Assert.Equal(7, armor());
            add(CharacterAttribute.Health, -10000, EffectMethod.Base, true);
            Assert.Equal(0, attributes.GetAttributeValue(CharacterAttribute.Health));
        }

        [Fact]
        public void AnImmuneActorTakesNoDamageNorImpairmentUntilItsSpawnImmunityEnds()
        {
            Action.Effects[0].effects.attributeEffects = new[] { new AttributeEffect { characterAttribute = CharacterAttribute.Rooted, amount = 1 } };
            Action.Cooldown = 0;
            GlobalSettings.Instance.DisableAI = true;
            var player = StartGame();
            EngineLoop.Frames(205);
            var enemy = Enemies.Single();
            Place(player, Vector3.zero);
            Place(enemy, new Vector3(0, 0, 3));
            float health = Health(enemy);
            Shoot(player, Vector3.forward);
            EngineLoop.Frames(20);
            Assert.Equal(health, Health(enemy));
            Assert.Equal(0, enemy.GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Rooted));

            EngineLoop.Frames(80);
            Shoot(player, Vector3.forward);
            EngineLoop.Frames(20);
            Assert.Equal(health - 20, Health(enemy));
            Assert.Equal(1, enemy.GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Rooted));
        }

        [Fact]
        public void ALevelZeroEnhancementChangesNothingAndFlagsAndProjectileSpeedTakeEffectOnTheClonedAction()
        {
            Core.Enhancements = new[]
            {
                new Enhancement { EnhancementType = EnhancementType.ProjectileSpeed, PerLevelValue = 5, NumOfLevels = 3 },
                new Enhancement { EnhancementType = EnhancementType.NovaOverride, PerLevelValue = 1, NumOfLevels = 1 },
                new Enhancement { EnhancementType = EnhancementType.ProjectileAmount, PerLevelValue = 2, NumOfLevels = 3 },
            };
            var core = Info.AvailableCores[0].Value;
            core.EnhancementLevels[0].Value = 2;
            core.EnhancementLevels[1].Value = 1;
            var player = Started();
            var action = player.Actions[0];
            Assert.True(action.NovaOverride);
            Assert.Equal(1, action.ProjectileAmount);
            Assert.Equal(20, action.GetProjectileEffectValue(CharacterAttribute.Speed));
            Assert.False(Action.NovaOverride);
            Assert.Equal(10, Action.GetProjectileEffectValue(CharacterAttribute.Speed));

            var shot = Shoot(player, Vector3.forward);
            EngineLoop.Frames(25);
            Assert.Equal(20 * 0.5f, shot.transform.position.z, 0);
        }

        [Fact]
        public void CritAndProximityMultipliersAndAFractionalEffectDurationEnhanceTheAction()
        {
            Action.Effects[0].chanceMods = new[] { new EnhancementMod { EnhancementType = EnhancementType.CritMultiplier, EnhancementValue = 2 } };
            Action.Effects[0].proximityMods = new[] { new EnhancementMod { EnhancementType = EnhancementType.ProximityMultiplier, EnhancementValue = 1 } };
            float duration = Action.EffectDuration;
            Core.Enhancements = new[] { EnhancementType.CritMultiplier, EnhancementType.ProximityMultiplier, EnhancementType.EffectDuration }
                .Select(type => new Enhancement { EnhancementType = type, PerLevelValue = 0.5f, NumOfLevels = 1 }).ToArray();
            var core = Info.AvailableCores[0].Value;
            for (int i = 0; i < 3; i++) core.EnhancementLevels[i].Value = 1;
            var action = Started().Actions[0];
            Assert.Equal(2.5f, action.Effects[0].chanceMods[0].EnhancementValue);
            Assert.Equal(1.5f, action.Effects[0].proximityMods[0].EnhancementValue);
            Assert.Equal(duration + 0.5f, action.EffectDuration);
        }

        [Fact]
        public void APlayersDamageOverrideIsBoostedOnceByTheDamageBoost()
        {
            var player = Started();
            var enemy = Enemies.Single();
            player.GetComponent<Attributes>().Effects.Add(Context.CreateAttributeEffectInstance(
                new AttributeEffect { characterAttribute = CharacterAttribute.DamageBoost, amount = 50, effectMethod = EffectMethod.Base, canStack = true }));
            float health = Health(enemy), boost = Attribute(player, CharacterAttribute.DamageBoost) / 100;
            Actor.ApplyAction(Action, Action.Effects[0], enemy.GetComponent<Attributes>(), player.GetComponent<Attributes>(), 1, false, 10);
            Assert.Equal(health - 10 * boost, Health(enemy), 3);
        }

        [Fact]
        public void AnAreaOverTimeLetsGoOfTheActorsInItThatDieOrAreDestroyed()
        {
            var player = Started();
            var enemy = Enemies.Single();
            var area = new GameObject("Area").AddComponent<EffectOverTimeController>();
            area.actionInfo = Action;
            area.actorsInRange.AddRange(new[] { enemy, player });
            EngineLoop.Frames(15);
            Object.Destroy(enemy.gameObject);
            EngineLoop.Frame();
            player.GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.Health, -1000, ConsumableEffectMethod.Base);
            EngineLoop.Frame();
            Assert.Empty(area.actorsInRange);
        }

        [Fact]
        public void TheMouseTargetsTheNearestObjectUnderIt()
        {
            Do("mouse 960 540");
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Wall(Material("far"), ray.GetPoint(20), Vector3.one);
            var near = Wall(Material("near"), ray.GetPoint(10), Vector3.one);
            Assert.Same(near, GameInputManager.GetMousedOverObject(Camera.main, ~0));
        }

        [Fact]
        public void AnAIChoosesAChainByItsChargesAndNeverTargetsTheDead()
        {
            Action.ClipSize = 2; Action.Cooldown = 0.2f; Action.ReloadSpeed = 100;
            var low = new AIBehaviourChain { conditions = { Condition<ChargeCondition>(ComparisonOperator.LessThan, 0.5f) }, movementChain = { movements = { new AIMovement { duration = 0.1f, speedMutliplier = 3 } } } };
            var full = new AIBehaviourChain { movementChain = { movements = { new AIMovement { duration = 0.1f, speedMutliplier = 1 } } } };
            Enemy.AIBehaviour = ScriptableObject.CreateInstance<AIBehaviour>();
            Enemy.AIBehaviour.behaviourChains = new List<AIBehaviourChain> { low, full };
            Enemy.Speed = 2;
            var player = Started();
            var enemy = Enemies.Single();
            Place(enemy, new Vector3(0, 0, 10));
            GlobalSettings.Instance.DisableAI = false;

            EngineLoop.Frames(1);
            var agent = enemy.GetComponent<UnityEngine.AI.NavMeshAgent>();
            Assert.Equal(2f, agent.speed);
            EngineLoop.Frames(30);
            Assert.Equal(0, enemy.ShotsRemaining[0]);
            Assert.Equal(6f, agent.speed);

            enemy.ShotsRemaining[0] = 2;
            player.GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.Health, 0, ConsumableEffectMethod.Set);
            EngineLoop.Frames(30);
            Assert.Equal(2, enemy.ShotsRemaining[0]);
            Assert.True(agent.isStopped);
        }

        [Fact]
        public void LootTakesItsRarityAndCountFromTheWaveSetCappedAtFourAndAReplayedBossMapGivesItsMinimum()
        {
            Controller.Items = new List<Item> { Core, AvatarHolder.instance.avatars[0] };
            Func<ItemRarity[]> loot = () =>
            {
                int cores = Info.AvailableCores.Count.Value, avatars = Info.AvailableAvatars.Count.Value;
                Controller.GenerateLoot(Map.WaveSets[0]);
                return Info.AvailableCores.Skip(cores).Select(c => c.Value.Rarity).Concat(Info.AvailableAvatars.Skip(avatars).Select(a => a.Value.Rarity)).ToArray();
            };
            var set = Map.WaveSets[0];
            set.MinQuality = set.MaxQuality = 20;
            set.MinAmount = set.MaxAmount = 100;
            Assert.Equal(Enumerable.Repeat(ItemRarity.Basic, 4), loot());
            set.MinQuality = set.MaxQuality = 81;
            set.MinAmount = set.MaxAmount = 21;
            Assert.Equal(Enumerable.Repeat(ItemRarity.Legendary, 2), loot());

            Context.MapIndex.Value = 3;
            Context.LastCompletedWasNew.Value = false;
            set.MinQuality = set.MinAmount = 1;
            int credits = Info.Credits.Value;
            Assert.Equal(new[] { ItemRarity.Basic }, loot());
            Assert.Equal(credits + StaticFunctions.GetCreditLootValue(0, 3) / 4, Info.Credits.Value);
        }

        [Fact]
        public void AProjectileBouncesOffWallsUntilItsBouncesAreSpentPiercesWhenActorsDoNotStopItAndAShieldTurnsItBack()
        {
            var map = Material("mapCollisionMaterial");
            Action.NumberOfBounces = 1;
            Action.Cooldown = 0;
            Action.ProjectileInfo.destructingCollisionMaterials = new List<CollisionMaterial> { map };
            Enemy.Cores[0].Damage = 0;
            var player = Started();
            var enemy = Enemies.Single();
            Place(enemy, new Vector3(2, 0, 2));
            Wall(map, new Vector3(0, 0, 6), new Vector3(20, 2, 1));
            Wall(map, new Vector3(10, 0, 0), new Vector3(1, 2, 20));

            float health = Health(enemy);
            var shot = Shoot(player, new Vector3(1, 0, 1));
            EngineLoop.Frames(20);
            Assert.Equal(health - 20, Health(enemy));
            EngineLoop.Frames(22);
            Assert.True(shot);
            Assert.Equal(new Vector3(1, 0, -1).normalized, shot.GetComponent<DirectionalMovementTiming>().Direction.Value.normalized, new VectorComparer());
            EngineLoop.Frames(35);
            Assert.False(shot);

            var shield = Wall(Material("reflectableCollisionMaterial"), new Vector3(2, 0, 0), Vector3.one);
            shield.transform.SetParent(player.transform);
            float damageBoost = enemy.GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.DamageBoost) / 100;
            health = Health(enemy);
            var back = Shoot(enemy, -Vector3.forward);
            EngineLoop.Frames(20);
            Assert.Equal(0, back.GetComponent<Attributes>().Team.Value);
            Assert.Equal(Vector3.forward, back.GetComponent<DirectionalMovementTiming>().Direction.Value.normalized, new VectorComparer());
            Assert.Equal(health - 20 * damageBoost * damageBoost, Health(enemy), 3);
        }

        [Fact]
        public void ACastWithoutAProjectileBlastsEachTargetOnceForEachBlastEffectAndAnAIShowsItsOneBasedRaritysStartEffect()
        {
            var first = Effect(EffectedTarget.OtherTeamOnGettingHit, -5);
            var second = Effect(EffectedTarget.OtherTeamOnGettingHit, -7);
            first.applyOnBlast = second.applyOnBlast = true;
            Action.Effects = new List<Effect> { first, second };
            Action.ProjectileInfo = null;
            Action.SelfStartEffects = new[] { "Start Effect" };
            Enemy.Cores[0].Damage = 0;
            PrefabHolder.instance.Prefabs = PrefabHolder.instance.Prefabs.Concat(new[] { EngineLoop.CreatePrefab("Start Effect") }).ToArray();
            var player = Started();
            var enemy = Enemies.Single();
            Place(enemy, new Vector3(0, 0, 3));
            Wall(Material("mapCollisionMaterial"), new Vector3(0, 0, 4.5f), new Vector3(6, 2, 1));
            new GameObject("Hull").AddComponent<BoxCollider>().transform.SetParent(player.transform, false);
            EngineLoop.Frames(1);
            float health = Health(player), enemyHealth = Health(enemy);

            enemy.Act(0, null, -Vector3.forward);
            Assert.Equal(health - 12, Health(player), 3);
            Assert.Equal(enemyHealth, Health(enemy));
            Assert.Contains(Object.FindObjectsOfType<VisualEffect>(), v => v.name.StartsWith("Start Effect"));
        }

    }
}
