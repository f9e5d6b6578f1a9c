/*
 * Builds a per-game start panel and drives the demo each frame. Start puts three buttons and a
 * text label on a canvas rendered by this GameId's camera. Update makes that camera follow
 * ThePlayer, which CreatePlayer assigns, and removes the player on fire button 1. FixedUpdate
 * runs only in server mode: it moves the player's synced position by input and writes the fixed
 * time into timer. StartGame enters server mode and then creates the player, the map and the
 * projectile.
 */
using PELDADOR.Networking2;
using PELDADOR.Networking2.Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELDADOR.Networking2.Example {
    using static UIHelper;

    public class ExampleContext : Context {
        Canvas canvas;
        Image startPanel;
        Button startGameButton;
        Button startServerButton;
        Button connectClientButton;
        Text timerText;
        /// <summary>
        /// Looked up by GameId on every access, so Start and Update both use this context's own
        /// camera.
        /// </summary>
        Camera ContextCamera { get { return GameStart.cameras[GameId]; } }

        void Start() {
            canvas = CreateCanvas("UI " + GameId);
            var layoutGroup = canvas.gameObject.AddComponent<HorizontalLayoutGroup>();
            layoutGroup.childForceExpandWidth = false;
            layoutGroup.childControlWidth = false;

            canvas.worldCamera = GameStart.cameras[GameId];
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            startPanel = CreateImage().AddTo(canvas);

            startPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            startPanel.gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 300f);

            startGameButton = CreateButton().AddTo(startPanel);
            startGameButton.GetComponentInChildren<Text>().text = "Start Game";
            startGameButton.onClick.AddListener(StartGame);

            startServerButton = CreateButton().AddTo(startPanel);
            startServerButton.GetComponentInChildren<Text>().text = "Start Server";
            startServerButton.onClick.AddListener(() => { ConnectionId = 0; StartServer(); ConnectionType = ConnectionType.Server; });

            connectClientButton = CreateButton().AddTo(startPanel);
            connectClientButton.GetComponentInChildren<Text>().text = "Connect Client";
            connectClientButton.onClick.AddListener(() => { ConnectToServer("127.0.0.1"); ConnectionType = ConnectionType.Client; });

            timerText = CreateText().AddTo(startPanel);

            // Throws if the scene has no EventSystem, because FindObjectOfType then returns null.
            UnityEngine.Object.FindObjectOfType<EventSystem>().UpdateModules();
            Canvas.ForceUpdateCanvases();
        }

        public NFFloat timer;

        public PlayerObject ThePlayer;

        public override void Update() {
            base.Update();
            timerText.text = timer.Value.ToString();
            // Unity treats a destroyed object as false, so following stops after the Remove
            // below.
            if (ThePlayer) {
                // Example: a player at (2,0,5) puts the camera at (2,10,5), looking straight down
                // at it.
                ContextCamera.transform.position = new Vector3(ThePlayer.transform.position.x, ThePlayer.transform.position.y + 10f, ThePlayer.transform.position.z);
                ContextCamera.transform.LookAt(ThePlayer.transform);

                if (GameInput.DefaultInputSets[GameId].GetFire(1))
                    ThePlayer.Remove();
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (ConnectionType == ConnectionType.Server) {
                if (ThePlayer)
                    ThePlayer.GetComponent<PositionSync>().position.Value += GameInput.DefaultInputSets[GameId].GetDirection() * Time.fixedDeltaTime;

                timer.Value = Time.fixedTime;
            }
        }

        void StartGame() {
            // Set first, so FixedUpdate starts moving the player and the timer as soon as
            // CreatePlayer assigns ThePlayer.
            ConnectionType = ConnectionType.Server;

            New<CreatePlayer>().Create();
            New<MapCreator>().Create();
            New<CreateProjectile>().Create();
        }
    }
}
