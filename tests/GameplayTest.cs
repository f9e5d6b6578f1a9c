// The game the gameplay tests run in: a new single player campaign's lobby as the program reaches it
// (InGameTest.Lobby), then the lobby's StartGame (the map, the player's actor and the first wave).
// Test data goes into the holders the code reads, as the inspector would hold it; actors come from
// the controller and the context's creators.
using System.Collections.Generic;
using System.Linq;
using PELDADOR.Networking2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>A test of the gameplay in a single player lobby whose cannon's shell does 20 damage to the other team.</summary>
    public abstract class GameplayTest : InGameTest
    {
        protected readonly TanxContext Context;
        protected readonly CollisionMaterial PlayerMaterial;

        protected TanxController Controller => Context.tanxController;
        protected static Core Core => CoreHolder.instance.cores[0];
        protected static ActionInfo Action => Core.BaseActionInfo;
        protected static AvatarAI Enemy => AvatarAIHolder.instance.Avatars[0];
        protected static Map Map => MapHolder.instance.planets[0].Maps[0];
        protected PlayerInfo Info => Context.PlayerInfos[0].Value;
        protected Actor[] Enemies => Actors(Context, true);

        protected GameplayTest()
        {
            Context = Lobby("Tester");
            PlayerMaterial = AvatarPrefabHolder.instance.AvatarPrefabs[0].GetComponent<CollisionMaterials>().StartingMaterials[0];
            Action.Effects = new List<Effect> { Effect(EffectedTarget.OtherTeamOnGettingHit, -20) };
        }

        /// <summary>The lobby's start: the map and the player's actor, the first wave following after its 4 s.</summary>
        protected Actor StartGame()
        {
            Do("click startGameButton", "wait 1");
            return Actors(Context, false).Single();
        }

        /// <summary>The game started and its first wave in: the player and the enemies activated, the enemies standing still.</summary>
        protected Actor Started()
        {
            GlobalSettings.Instance.DisableAI = true;
            var player = StartGame();
            EngineLoop.Frames(320);
            Place(player, Vector3.zero);
            EngineLoop.Frames(1);
            return player;
        }

        /// <summary>An effect of an action on the targets it names, as the inspector holds it: health changed by health, and these attribute effects.</summary>
        protected Effect Effect(EffectedTarget target, float health, params AttributeEffect[] attributes)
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

        protected static void Place(Component actor, Vector3 position)
        {
            actor.GetComponent<PositionSync>().Vector3Position = position;
            actor.transform.position = position;
        }

        protected static float Health(Component actor) { return actor.GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.Health); }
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
