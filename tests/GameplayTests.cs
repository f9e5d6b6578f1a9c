using System;
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The gameplay: firing, health, upgrades, AI, pickups, hazards and formulas, each through the game's own classes on a game started as the program starts it.</summary>
    public class GameplayTests : GameplayTest
    {
        [Fact]
        public void AnActorWithACoreFiresAndItsProjectilesApplyTheActionsEffects()
        {
            var action = Action;
            action.ProjectileAmount = 3; action.AngleOffset = 20; action.ClipSize = 2; action.Cooldown = 0.5f; action.ReloadSpeed = 2f;
            action.EffectDuration = 2; action.BlastRadius = 3;
            var blast = Effect(EffectedTarget.OtherTeamOnGettingHit, -5);
            blast.applyOnBlast = true;
            var slow = new AttributeEffect { characterAttribute = CharacterAttribute.Speed, amount = -50, effectMethod = EffectMethod.Percentage };
            action.Effects = new List<Effect> { Effect(EffectedTarget.OtherTeamOnGettingHit, -20, slow), blast };
            var player = Started();
            var enemy = Enemies.Single();
            Place(player, new Vector3(5, 0, 0));
            Place(enemy, new Vector3(5, 0, 10));
            EngineLoop.Frames(1);
            float health = Health(enemy), speed = Attribute(enemy, CharacterAttribute.Speed);

            Assert.True(player.CanAct(0));
            player.Act(0, null, Vector3.forward);
            Assert.Equal(1, player.ShotsRemaining[0]);
            Assert.False(player.CanAct(0));
            var shots = Object.FindObjectsOfType<Projectile>();
            var directions = shots.Select(s => s.GetComponent<DirectionalMovementTiming>().Direction.Value).ToArray();
            Assert.Equal(new[] { -20.0, 0, 20 }, directions.Select(d => Math.Round(Math.Atan2(d.x, d.z) * 180 / Math.PI)).OrderBy(a => a));

            EngineLoop.Frames(45);
            var middle = shots.Single(s => Math.Abs(s.transform.position.x - 5) < 0.01f);
            Assert.InRange(middle.transform.position.z, 8.5f, 9f);
            EngineLoop.Frames(5);
            Assert.False(middle);
            Assert.Equal(health - 20 - 5, Health(enemy), 3);
            Assert.Equal(speed / 2, Attribute(enemy, CharacterAttribute.Speed), 3);

            EngineLoop.Frames(100);
            Assert.Equal(speed, Attribute(enemy, CharacterAttribute.Speed), 3);
            Assert.True(player.CanAct(0));
            player.Act(0, null, Vector3.forward);
            EngineLoop.Frames(30);
            Assert.True(player.CanAct(0));
            player.Act(0, null, Vector3.forward);
            Assert.Equal(0, player.ShotsRemaining[0]);
            EngineLoop.Frames(30);
            Assert.False(player.CanAct(0));
            EngineLoop.Frames(75);
            Assert.Equal(2, player.ShotsRemaining[0]);
        }
    
        [Fact]
        public void HealthIsClampedArmouredAndSetEffectsExpireAndAKillIsCounted()
        {
            var player = Started();
            var attributes = player.GetComponent<Attributes>();
            float max = Attribute(player, CharacterAttribute.Health);
            Assert.Equal(max, Health(player));
            attributes.AdjustConsumable(CharacterAttribute.Health, -30, ConsumableEffectMethod.Base);
            attributes.AdjustConsumable(CharacterAttribute.Health, 100, ConsumableEffectMethod.Base);
            Assert.Equal(max, Health(player));
            attributes.Effects.Add(Context.CreateAttributeEffectInstance(new AttributeEffect { characterAttribute = CharacterAttribute.Armor, amount = 50, duration = 1 }));
            attributes.AdjustConsumable(CharacterAttribute.Health, -30, ConsumableEffectMethod.Base);
            attributes.AdjustConsumable(CharacterAttribute.Health, -10, ConsumableEffectMethod.PercentageOfMax);
            Assert.Equal(max - 15 - max * 0.05f, Health(player), 3);
            EngineLoop.Frames(55);
            Assert.Equal(0, Attribute(player, CharacterAttribute.Armor));
            float current = Health(player);
            attributes.AdjustConsumable(CharacterAttribute.Health, -50, ConsumableEffectMethod.PercentageOfCurrent);
            Assert.Equal(current / 2, Health(player), 3);
            attributes.AdjustConsumable(CharacterAttribute.Health, 40, ConsumableEffectMethod.Set);
            Assert.Equal(40, Health(player));

            var enemy = Enemies.Single();
            Place(enemy, new Vector3(0, 0, 3));
            enemy.GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.Health, 15, ConsumableEffectMethod.Set);
            Shoot(player, Vector3.forward);
            EngineLoop.Frames(20);
            Assert.True(enemy.GetComponent<Attributes>().Died.Value);
            Assert.False(enemy.GetComponent<CharacterMovement>().MovementEnabled.Value);
            Assert.Equal(1, TanxController.GetPlayerStat(Info, Stats.Kills));
            Assert.Equal(1, player.GetComponent<BonusManager>().KillStreak);
            Assert.Equal(1, Context.WaveCompletedValue.Value);
        }

        [Fact]
        public void EnhancementLevelsAndRarityGiveTheValuesTheUpgradeScreenShows()
        {
            Core.Enhancements[0].PerLevelValue = -5;
            var core = Info.AvailableCores[0].Value;
            core.Rarity = ItemRarity.Rare;
            core.CoreDamageMod.Value = 10;
            int[] levels = { 2, 1, 3 };
            for (int i = 0; i < 3; i++) core.EnhancementLevels[i].Value = levels[i];
            var avatar = Info.AvatarInstance;
            avatar.Rarity = ItemRarity.Rare;
            avatar.AvatarHealthMod.Value = 10;
            avatar.AvatarDamageMod.Value = 20;
            for (int i = 0; i < 3; i++) avatar.EnhancementLevels[i].Value = levels[i];
            float baseClip = Action.ClipSize, baseCooldown = Action.Cooldown;
            var settings = GlobalSettings.Instance;

            var player = Started();
            var action = player.Actions[0];
            Assert.Equal(baseClip + 1, action.ClipSize);
            Assert.Equal(baseCooldown - 0.06f, action.Cooldown, 4);
            Assert.Equal(-30, action.GetValue(EnhancementType.Damage));
            float coreDamage = 30 * settings.CoreDamageModifiers[1] * 1.1f;
            float health = (avatar.Avatar.MaxHealth + 10 * 2) * settings.AvatarHealthModifiers[1] * 1.1f;
            float damageBoost = (100 + avatar.Avatar.DamageModifier + 5 * 1) * settings.AvatarDamageModifiers[1] * 1.2f;
            float speed = avatar.Avatar.Speed + 0.2f * 3;
            Assert.Equal(health, Attribute(player, CharacterAttribute.Health), 3);
            Assert.Equal(damageBoost, Attribute(player, CharacterAttribute.DamageBoost), 3);
            Assert.Equal(speed, Attribute(player, CharacterAttribute.Speed), 3);

            var enemy = Enemies.Single();
            Place(enemy, new Vector3(0, 0, 3));
            float before = Health(enemy);
            Shoot(player, Vector3.forward);
            EngineLoop.Frames(20);
            Assert.Equal(before - coreDamage * damageBoost / 100, Health(enemy), 3);
        }

        [Fact]
        public void AnAIPicksTheNearestEnemyByItsBehaviourChainAndFiresItsCore()
        {
            var summoner = Object.Instantiate(Action);
            summoner.ProjectileInfo = null;
            summoner.Effects = new List<Effect>();
            summoner.AvatarsToSummon = new[] { Enemy };
            summoner.SummonAmtMin = summoner.SummonAmtMax = 1;
            summoner.SummonRadius = 3;
            summoner.SummonDuration = 100;
            var summonCore = Object.Instantiate(Core);
            summonCore.Guid = "core-summoner";
            summonCore.BaseActionInfo = summoner;
            CoreHolder.instance.cores = new[] { Core, summonCore };
            Info.AvailableCores.Add(Context.CreateCoreInstance(summonCore.Guid, ItemRarity.Basic));
            Info.EquippedCoreIndexes[1].Value = 1;
            var chase = new AIBehaviourChain { conditions = { Condition<RangeCondition>(ComparisonOperator.LessThan, 10) }, movementChain = { movements = { new AIMovement { speedMutliplier = 2 } } } };
            var roam = new AIBehaviourChain { movementChain = { movements = { new AIMovement { speedMutliplier = 0.5f } } } };
            Enemy.AIBehaviour = ScriptableObject.CreateInstance<AIBehaviour>();
            Enemy.AIBehaviour.behaviourChains = new List<AIBehaviourChain> { chase, roam };
            Enemy.AimErrorAllowance = 0;
            Enemy.Speed = 3;

            var player = Started();
            var enemy = Enemies.Single();
            Place(enemy, new Vector3(12, 0, 20));
            player.Act(1, null, Vector3.forward);
            var ally = Enemies.Single(a => a.IsSummon.Value);
            Assert.Equal(0, ally.GetComponent<Attributes>().Team.Value);
            ally.GetComponent<AI>().enabled = false;
            Place(ally, new Vector3(10, 0, 0));
            GlobalSettings.Instance.DisableAI = false;

            EngineLoop.Frames(3);
            Assert.Equal(new Vector3(-2, 0, -20).normalized, LastShot(enemy).Direction.Value.normalized, new VectorComparer());
            Assert.Equal(Enemy.Speed * 0.5f, enemy.GetComponent<UnityEngine.AI.NavMeshAgent>().speed, 3);
            Place(enemy, new Vector3(-3, 0, 4));
            EngineLoop.Frames(60);
            var last = LastShot(enemy);
            Assert.Equal(-Vector3.Scale(last.StartPosition.Value, new Vector3(1, 0, 1)).normalized, last.Direction.Value.normalized, new VectorComparer());
            Assert.Equal(Enemy.Speed * 2, enemy.GetComponent<UnityEngine.AI.NavMeshAgent>().speed, 3);
        }

        [Fact]
        public void APickupSpawnsAtItsPointAndGivesItsEffectAndCreditsToThePlayerWhoTouchesIt()
        {
            var buff = Host.Placeholders.Prefab("Health Buff 1", typeof(ConsumableItem), typeof(BoxCollider)).GetComponent<ConsumableItem>();
            buff.GetComponent<BoxCollider>().isTrigger = true;
            buff.Effects.consumableEffects = new[] { new ConsumableEffect { consumableAttribute = CharacterAttribute.Health, amount = 30 } };
            buff.Credits = 50;
            ConsumableItemHolder.Instance.ConsumableItems = new[] { buff };
            Map.ConsumableSpawnPoints.GetChild(0).position = new Vector3(3, 0, 3);
            var player = Started();
            int credits = Info.Credits.Value;
            Controller.NextConsumableSpawn = 0;
            EngineLoop.Frames(1);
            var pickup = Object.FindObjectOfType<ConsumableItem>();
            Assert.Equal(Map.ConsumableSpawnPoints.GetChild(0).position, pickup.transform.position);
            player.GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.Health, -40, ConsumableEffectMethod.Base);
            float health = Health(player);
            Place(player, pickup.transform.position);
            EngineLoop.Frames(2);
            Assert.False(pickup);
            Assert.Equal(health + 30, Health(player));
            Assert.Equal(credits + 50, Info.Credits.Value);
            Assert.Contains(Context.SpawnedObjects, o => o.name.StartsWith("Pickup Effect"));
        }

        [Fact]
        public void HazardTerrainAndMovingBarriersActOnActorsInsideAndObjectsFadeAndGoAfterTheirDuration()
        {
            var lava = Map.GetComponentsInChildren<ActableTerrain>(true).Single();
            lava.WarningTime = 0.5f; lava.Duration = 1; lava.Delay = 1; lava.TickInterval = 0.25f;
            var barrier = Host.Placeholders.Child(Map.transform, "Barrier", typeof(MovingBarrierManager)).GetComponent<MovingBarrierManager>();
            barrier.MovingBarrier.transform.position = new Vector3(20, 0, 0);
            barrier.Nodes = new[] { Host.Placeholders.Child(barrier.transform, "Node").transform };
            barrier.Nodes[0].position = new Vector3(20, 0, 10);
            barrier.Speed = 5;

            var player = Started();
            var enemy = Enemies.Single();
            var lavaArea = Object.FindObjectsOfType<ActableTerrainCollider>().Single();
            var terrain = lavaArea.GetComponentInParent<ActableTerrain>();
            Place(player, lavaArea.transform.position);
            Place(enemy, lavaArea.transform.position);
            float health = Health(player), enemyHealth = Health(enemy);
            bool warned = false;
            for (int i = 0; i < 150; i++)
            {
                float before = Health(player);
                EngineLoop.Frame();
                warned |= terrain.WarningEffectActive.Value && !terrain.MainEffectActive.Value;
                if (Health(player) != before) Assert.True(terrain.MainEffectActive.Value && warned);
            }
            Assert.InRange(health - Health(player), 40, 50);
            Assert.Equal(enemyHealth, Health(enemy));

            var moving = Object.FindObjectsOfType<MovingBarrier>().Single();
            float z = moving.transform.position.z;
            EngineLoop.Frames(5);
            float way = Math.Sign(moving.transform.position.z - z);
            z = moving.transform.position.z;
            Place(player, new Vector3(20, 0, z + 2 * way));
            EngineLoop.Frames(20);
            Assert.Equal(z, moving.transform.position.z, 2);

            enemy.GetComponent<Attributes>().AdjustConsumable(CharacterAttribute.Health, -1000, ConsumableEffectMethod.Base);
            var deathEffect = Object.FindObjectsOfType<VisualEffect>().Single(v => v.name.StartsWith("Death Effect"));
            var body = enemy.GetComponentInChildren<MeshRenderer>();
            EngineLoop.Frames(145);
            Assert.Equal(1, body.material.color.a);
            EngineLoop.Frames(55);
            Assert.InRange(body.material.color.a, 0.01f, 0.99f);
            EngineLoop.Frames(45);
            Assert.True(deathEffect);
            EngineLoop.Frames(10);
            Assert.False(deathEffect);
            EngineLoop.Frames(50);
            Assert.False(enemy);
            Assert.DoesNotContain(Context.AllPlayerObjects, a => a.Value == enemy);
        }

        [Fact]
        public void AFormulaIsEvaluatedWithXBound()
        {
            Assert.Equal(7, new VariableExpression { expressionText = "2*x+1" }.GetValue(3));
            Assert.Equal(0, new VariableExpression { expressionText = "" }.GetValue(3));
        }

        static DirectionalMovementTiming LastShot(Actor actor)
        {
            return Object.FindObjectsOfType<DirectionalMovementTiming>().Where(m => m.GetComponent<Projectile>().ActorAttributes == actor.GetComponent<Attributes>())
                .OrderBy(m => m.StartTime.Value).Last();
        }

    }
}
