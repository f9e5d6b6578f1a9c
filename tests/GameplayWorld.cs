// The game the gameplay tests run in, started as the program starts it: host's scene (Scene.Load),
// a profile made on the start screen, Play Single (the server's context, its controller and the
// player's info with the starting avatar and core), then the lobby's StartGame (the map, the
// player's actor and the first wave). Test data goes into the holders the code reads, as the
// inspector would hold it; actors come from the controller and the context's creators.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using PELDADOR.Networking2;
using UnityEngine;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

namespace Tests
{
    sealed class GameplayWorld : IDisposable
    {
        public readonly TanxContext Context;
        public readonly List<string> Errors = new List<string>();
        public readonly CollisionMaterial PlayerMaterial;
        public readonly CollisionMaterial MapMaterial = Material("mapCollisionMaterial");
        public readonly CollisionMaterial ReflectMaterial = Material("reflectableCollisionMaterial");

        public TanxController Controller => Context.tanxController;
        public Core Core => CoreHolder.instance.cores[0];
        public ActionInfo Action => Core.BaseActionInfo;
        public AvatarAI Enemy => AvatarAIHolder.instance.Avatars[0];
        public Map Map => MapHolder.instance.planets[0].Maps[0];
        public PlayerInfo Info => Context.PlayerInfos[0].Value;

        static CollisionMaterial Material(string name)
        {
            var m = ScriptableObject.CreateInstance<CollisionMaterial>();
            m.name = name;
            return m;
        }

        void OnLogged(LogType type, string text) { if (type != LogType.Log) Errors.Add(text); }

        readonly string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gameplay-" + Guid.NewGuid());
        readonly string oldDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

        public GameplayWorld()
        {
            EngineLoop.Logged += OnLogged;
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            Scene.Load(false, false);
            EngineLoop.Frames(2);
            Context = Object.FindObjectOfType<TanxContext>();
            Do("type profileNameInput Tester", "wait 1", "click createNewCreateBtn", "click PlaySingle", "wait 2");

            // the test's data: the cannon's shell does 20 damage to the other team
            PlayerMaterial = AvatarPrefabHolder.instance.AvatarPrefabs[0].GetComponent<CollisionMaterials>().StartingMaterials[0];
            Action.Effects = new List<Effect> { Effect(EffectedTarget.OtherTeamOnGettingHit, -20) };
        }

        /// <summary>Typed lines, as the host reads them: keys, clicks, fields and frames.</summary>
        public static void Do(params string[] lines)
        {
            foreach (var line in lines) Commands.Execute(line, Console.Out);
        }

        /// <summary>The lobby's start: the map, the player's actor, then the first wave after its 4 s.</summary>
        public Actor StartGame()
        {
            Do("click startGameButton", "wait 1");
            return Player;
        }

        public void Dispose()
        {
            EngineLoop.Logged -= OnLogged;
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldDataPath);
            System.IO.Directory.Delete(dataPath, true);
        }

        public Actor Player => Context.AllPlayerObjects.Select(a => a.Value).FirstOrDefault(a => a && !a.AI.Value);
        public Actor[] Enemies => Context.AllPlayerObjects.Select(a => a.Value).Where(a => a && a.AI.Value).ToArray();

        /// <summary>An effect of an action on the targets it names, as the inspector holds it: health changed by health, and these attribute effects.</summary>
        public Effect Effect(EffectedTarget target, float health, params AttributeEffect[] attributes)
        {
            return new Effect
            {
                targets = new[] { target }, effectedMaterials = new[] { PlayerMaterial }, chanceMods = new EnhancementMod[0], chargeMods = new EnhancementMod[0],
                proximityMods = new EnhancementMod[0], attributeEffectsToRemove = new CharacterAttribute[0], visualPrefabName = "", soundEffectName = "",
                effects = new ObjectEffects
                {
                    attributeEffects = attributes,
                    consumableEffects = health == 0 ? new ConsumableEffect[0] : new[] { new ConsumableEffect { consumableAttribute = CharacterAttribute.Health, amount = health } },
                },
            };
        }

        public static void Place(Component actor, Vector3 position)
        {
            actor.GetComponent<PositionSync>().Vector3Position = position;
            actor.transform.position = position;
        }

        public static float Health(Component actor) { return actor.GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.Health); }
    }

    /// <summary>A test of the gameplay on a GameplayWorld; what went wrong in the engine's messages is printed.</summary>
    public abstract class GameplayTest : EngineTest
    {
        readonly ITestOutputHelper output;
        GameplayWorld world;
        protected GameplayTest(ITestOutputHelper output) { this.output = output; }

        public override void Dispose()
        {
            if (world != null)
            {
                world.Dispose();
                foreach (var e in world.Errors.Distinct()) output.WriteLine(e);
            }
            base.Dispose();
        }

        internal GameplayWorld World() { return world = new GameplayWorld(); }

        /// <summary>The game started and its first wave in: the player and the enemies activated, the enemies standing still.</summary>
        internal static Actor Started(GameplayWorld w)
        {
            GlobalSettings.Instance.DisableAI = true;
            var player = w.StartGame();
            EngineLoop.Frames(320);
            GameplayWorld.Place(player, Vector3.zero);
            EngineLoop.Frames(1);
            return player;
        }

        protected static float Health(Component actor) { return GameplayWorld.Health(actor); }
        protected static float Attribute(Component actor, CharacterAttribute attribute) { return actor.GetComponent<Attributes>().GetAttributeValue(attribute); }

        /// <summary>Fires the actor's first core and lets the shot start flying.</summary>
        protected static Projectile Shoot(Actor actor, Vector3 direction)
        {
            actor.Act(0, null, direction);
            EngineLoop.Frames(1);
            return Object.FindObjectsOfType<Projectile>().Last(p => p.ActorAttributes == actor.GetComponent<Attributes>());
        }

        protected static T Condition<T>(ComparisonOperator comparison, float value) where T : AICondition
        {
            var condition = ScriptableObject.CreateInstance<T>();
            condition.comparisonOperator = comparison;
            if (condition is RangeCondition range) range.range = value;
            if (condition is ChargeCondition charge) charge.chargeRatio = value;
            return condition;
        }

        protected class VectorComparer : IEqualityComparer<Vector3>
        {
            public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 0.01f; }
            public int GetHashCode(Vector3 v) { return 0; }
        }
    }
}
