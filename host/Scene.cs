// The start: what the Unity player does when the game's scene loads, in code, and no more. It
// sets the project's layer table, puts the scene's GlobalSettings (with Steam, the SteamManager
// that starts the client and pumps its callbacks) and EventSystem in place and
// creates GameStart with its camera-rig prefab and its DefaultContext prefab (or, for a test or
// demo scene, the camera rig, the named scripts' objects and what their scripts need beside).
// Prefab references that no file of the project describes are blank placeholders made from the
// field's type.
using System.Linq;
using PELDADOR.Networking2;
using PELDADOR.Networking2.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;

namespace Host
{
    public static class Scene
    {
        static readonly string[] Layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "0", "1", "2", "3", "UI0", "UI1", "UI2", "UI3",
            "Map Objects 0", "Map Objects 1", "Map Objects 2", "Map Objects 3", "Ragdoll Part", "Flyer Collider",
            "Player Collider0", "Player Collider1", "Player Collider2", "Player Collider3", "NotTraversable",
        };

        /// <summary>Loads the scene: the networking example (example), the game, or a test or demo
        /// scene (one object per named script, its fields filled as the screens' are, and the camera rig).</summary>
        public static GameStart Load(bool example, bool steam, params string[] scripts)
        {
            Layers.CopyTo(EngineLoop.LayerNames, 0);

            var settings = new GameObject("GlobalSettings").AddComponent<GlobalSettings>();
            settings.DisableSteam = !steam;
            settings.PlayerLimit = 4;
            settings.NetworkWindowMode = true;
            if (steam)
                new GameObject("SteamManager").AddComponent<SteamManager>();

            new GameObject("DPSDisplay").AddComponent<DPSDisplay>();

            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            if (scripts.Length > 0)
            {
                Object.Instantiate(CameraRig()).name = "CameraRig";
                foreach (var name in scripts)
                    Demo(GameScene.Scene(typeof(GlobalSettings).Assembly.GetTypes().Single(t => t.Name == name)));
                return null;
            }

            var gameStart = new GameObject("GameStart").AddComponent<GameStart>();
            gameStart.DefaultCamera = CameraRig();
            gameStart.DefaultContext = example ? EngineLoop.CreatePrefab("ExampleContext").AddComponent<ExampleContext>() : (Context)GameScene.Load(settings);
            return gameStart;
        }

        /// <summary>What a demo scene holds beside its script's placeholders: for VFXTesting an audio
        /// source and its camera above the player looking down; for AgentController ground and the
        /// main camera above it looking down.</summary>
        static void Demo(Component script)
        {
            var vfx = script as VFXTesting;
            if (vfx != null)
            {
                new GameObject("AudioSource", typeof(AudioSource)).transform.SetParent(vfx.AudioSourceHolder, false);
                LookDown(vfx.Cam.transform, vfx.Player.position);
            }
            if (script is AgentController)
            {
                var ground = new GameObject("Ground").AddComponent<BoxCollider>();
                ground.size = new Vector3(100, 1, 100);
                ground.transform.position = new Vector3(0, -0.5f, 0);
                LookDown(Camera.main.transform, script.transform.position);
            }
        }

        static void LookDown(Transform camera, Vector3 below)
        {
            camera.position = below + Vector3.up * 10;
            camera.rotation = Quaternion.Euler(90, 0, 0);
        }

        /// <summary>The camera rig prefab: a root with the world camera and the UI camera.</summary>
        static GameObject CameraRig()
        {
            var rig = EngineLoop.CreatePrefab("CameraRig");
            var world = new GameObject("Camera");
            world.transform.SetParent(rig.transform, false);
            world.AddComponent<Camera>();
            world.tag = "MainCamera";
            world.AddComponent<PostProcessingBehaviour>();
            world.AddComponent<ScreenShaker>();
            var ui = new GameObject("UICamera");
            ui.transform.SetParent(rig.transform, false);
            ui.AddComponent<Camera>();
            return rig;
        }
    }
}
