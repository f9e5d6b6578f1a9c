// What the controller's in-game path (map start, waves, end of map, endless) reads of the scene by
// position or by component, as GameScene does for the lobby: blank placeholders only. The actor
// prefabs (one per avatar rarity and enemy, named as the code looks them up) carry the components
// that the actor's code reads of them.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Host
{
    public static class InGameScene
    {
        public static void Controller(TanxController controller, CollisionMaterial actors)
        {
            var overlay = controller.playerOverlayUI;
            Placeholders.Children(overlay.centerBonusDetail, 2, typeof(Text));
            controller.MapStart.gameObject.AddComponent<Animation>();
            var settings = GlobalSettings.Instance;
            var behaviour = settings.DefaultAIBehaviour = ScriptableObject.CreateInstance<AIBehaviour>();
            behaviour.behaviourChains.Add(new AIBehaviourChain { movementChain = new AIMovementChain { movements = { new AIMovement() } } });
            overlay.WorldCanvas.name = "World Canvas";
            overlay.WorldCanvas.transform.SetParent(controller.transform, false);
            settings.DefaultNavMesh = Placeholders.Child(settings.transform, "DefaultNavMesh", typeof(NavMeshSurface)).GetComponent<NavMeshSurface>();
            controller.NextWaveDetail.AddComponent<Animation>();
            Placeholders.Children(Placeholders.Child(controller.NextWaveDetail.transform, "Details").transform, 2, typeof(Text));
            controller.NextWaveDetailItem.AddComponent<Text>();
            controller.NextWaveDetail.SetActive(false);
            overlay.CurDamageBar.gameObject.AddComponent<Image>();
            overlay.waveMeterFill.gameObject.AddComponent<Test_Fill>();
            Placeholders.Child(controller.inGameBGCanvas.transform, "Background", typeof(Image));
            Placeholders.Children(overlay.ActionCooldownPanel.transform, 4, typeof(CooldownDisplay), typeof(CoreButton));
            foreach (var slot in overlay.ActionCooldownPanel.GetComponentsInChildren<CooldownDisplay>(true))
            {
                slot.ultiReady.AddComponent<AlphaPulse>();
                Placeholders.Children(slot.GetComponent<CoreButton>().BtnEnhancementLevels, 3);
            }
            ConsumableItemHolder.Instance.ConsumableItems = new[] { "Credits Buff", "Health Buff", "Ulti Boost Buff" }
                .SelectMany(buff => new[] { 1, 2, 3 }.Select(level => Pickup(buff, level))).ToArray();
            Lobby(controller);
            var names = AvatarHolder.instance.avatars.SelectMany(a => a.RarityNames).Concat(AvatarAIHolder.instance.Avatars.SelectMany(a => a.RarityNames));
            AvatarPrefabHolder.instance.AvatarPrefabs = names.Select(name => ActorPrefab(name, actors)).ToArray();
        }

        /// <summary>The lobby's buttons that the inspector wires: planet arrows, lowering the difficulty.</summary>
        static void Lobby(TanxController controller)
        {
            var overlay = controller.playerOverlayUI;
            controller.planetForward.onClick.AddPersistentListener(controller, "SwitchPlanet", 1);
            controller.planetBackward.onClick.AddPersistentListener(controller, "SwitchPlanet", -1);
            overlay.reduceDifficultyBtn.onClick.AddPersistentListener(overlay, "ShowReduceDifficultyWindow");
            Wire(overlay, overlay.reduceDifficultyWindow, "ReduceDifficulty");
            Wire(controller, overlay.DebugPanel, "KillAllEnemies");
        }

        /// <summary>Buttons, under parent, that the inspector wires to these methods of target.</summary>
        static void Wire(Component target, GameObject parent, params string[] methods)
        {
            foreach (var method in methods)
                Placeholders.Child(parent.transform, method, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(target, method);
        }

        /// <summary>A pickup: credits for every player, or health or ultimate charge for the one who takes it.</summary>
        static ConsumableItem Pickup(string buff, int level)
        {
            var item = Placeholders.Prefab(buff + " " + level, typeof(ConsumableItem), typeof(SphereCollider)).GetComponent<ConsumableItem>();
            item.Rarity = (ItemRarity)(level - 1);
            if (buff == "Credits Buff")
                item.Credits = 25 * level;
            else
                item.Effects.consumableEffects = new[] { new ConsumableEffect
                {
                    consumableAttribute = buff == "Health Buff" ? CharacterAttribute.Health : CharacterAttribute.UltimateValue, amount = 25 * level,
                } };
            return item;
        }

        static GameObject ActorPrefab(string name, CollisionMaterial material)
        {
            var prefab = Placeholders.Prefab(name, typeof(Actor), typeof(Attributes), typeof(CharacterMovement), typeof(HealthbarGenerator),
                typeof(PositionSync), typeof(RotationSync), typeof(ColliderController), typeof(CollisionMaterials), typeof(BoxCollider));
            prefab.GetComponent<CollisionMaterials>().StartingMaterials = new[] { material };
            var movement = prefab.GetComponent<CharacterMovement>();
            movement.turret.gameObject.AddComponent<RotationSync>();
            var actor = prefab.GetComponent<Actor>();
            Placeholders.Child(prefab.transform, "Body", typeof(MeshFilter), typeof(MeshRenderer));
            actor.centerFiringPosition.SetParent(movement.turret, false);
            actor.firingPositions = new[] { actor.centerFiringPosition };
            actor.PlayerIndicator = null;
            var bar = prefab.GetComponent<HealthbarGenerator>().HealthbarPrefab = Placeholders.Prefab("Healthbar", typeof(Healthbar));
            foreach (var part in new[] { "Fill", "Timer Background", "Timer Fill" })
                Placeholders.Child(bar.transform, part, typeof(Image));
            return prefab;
        }
    }
}
