/*
 * Sets up one or more local game screens, each with its own camera rig and its own Context
 * instance. Start counts running processes named Unity or tanx, and that count is multiplied into
 * every SaveId. Each added screen gets the next GameId and a camera that draws only its numbered
 * layers, and all cameras are re-tiled into equal horizontal strips. ResetContext replaces a
 * Context with a fresh one that keeps the same GameId and therefore the same SaveId.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;

namespace PELDADOR.Networking2
{
    public class GameStart : NetworkBehaviour
    {
        public GameObject DefaultCamera;
        public Context DefaultContext;
        public GameObject MainMenuScene;
        public List<Camera> cameras = new List<Camera>();
        public List<Context> contexts = new List<Context>();
        int processCount;
        int nextGameId;

        void Start()
        {
            // An error while reading a process is logged, and that process is not counted.
            foreach (Process proc in Process.GetProcesses())
            {
                try
                {
                    if (proc.ProcessName == "Unity" || proc.ProcessName == "tanx")
                    {
                        processCount++;
                    }
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.Log(e.Message);
                    UnityEngine.Debug.Log(e.StackTrace);
                }
            }
            AddScreen();
        }

        public void AddScreen()
        {
            SetUpCamera();
            Context context = Instantiate(DefaultContext);
            context.GameStart = this;
            context.GameId = nextGameId++;
            context.GlobalNetworkInitiation(context.gameObject);
            // For example, a processCount of 2 and GameId 1 give SaveId 201; ids stay distinct
            // across process counts only while GameId is below 100.
            context.SaveId = (processCount * 100) + context.GameId;
        }

        public IEnumerator ResetContext(Context context)
        {
            // Waiting for the end of the frame defers the teardown until the current frame has
            // finished.
            yield return new WaitForEndOfFrame();
            int gameId = context.GameId;
            if (context.Connector != null)
            {
                // Removes the old connector's transport host before the context's GameObject is
                // destroyed.
                NetworkTransport.RemoveHost(context.Connector.HostId);
            }
            Destroy(context.gameObject);

           
            Context newContext = Instantiate(DefaultContext);
            newContext.GameStart = this;
            newContext.GameId = gameId;
            newContext.GlobalNetworkInitiation(newContext.gameObject);
            newContext.SaveId = (processCount * 100) + gameId;

           
        }

        void Update()
        {
            // Holding Right Shift and pressing N adds another screen, but only when
            // NetworkWindowMode is on.
            if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.N) && GlobalSettings.Instance.NetworkWindowMode)
            {
                AddScreen();
            }
        }

        Camera SetUpCamera()
        {
            GameObject cameraRig = Instantiate(DefaultCamera);
            // The rig prefab must have the game camera as child 0 and the UI camera as child 1.
            Camera actualCamera = cameraRig.transform.GetChild(0).GetComponent<Camera>();
            Camera uiCamera = cameraRig.transform.GetChild(1).GetComponent<Camera>();

 
            // Quality levels below 3 switch the game camera to forward rendering and turn off
            // post-processing.
            if (QualitySettings.GetQualityLevel() < 3)
            {
                actualCamera.renderingPath = RenderingPath.Forward;
                actualCamera.GetComponent<PostProcessingBehaviour>().enabled = false;
            }

            cameraRig.transform.position = new Vector3(0, 10, 0);
            cameraRig.transform.rotation = Quaternion.Euler(new Vector3(65, 0, 0));

            // The new camera's index, which is cameras.Count before adding, picks its layers:
            // index 1 uses layers "1", "UI1" and "Map Objects 1", plus the shared "Ragdoll Part"
            // layer.
            int gameLayer = LayerMask.NameToLayer(cameras.Count.ToString());
            int uiLayer = LayerMask.NameToLayer("UI" + cameras.Count.ToString());
            int ragdollLayer = LayerMask.NameToLayer("Ragdoll Part");
            int mapLayer = LayerMask.NameToLayer("Map Objects " + cameras.Count.ToString());

            cameraRig.name = "Camera" + cameras.Count.ToString();
            actualCamera.cullingMask = (1 << gameLayer) | (1 << ragdollLayer) | (1 << mapLayer);
            uiCamera.cullingMask = 1 << uiLayer;

            if (GlobalSettings.Instance.TrailerMode)
            {
                actualCamera.clearFlags = CameraClearFlags.SolidColor;
            }

            cameras.Add(actualCamera);
            // Viewport y runs upward, so camera 0 gets the top strip: with three cameras the
            // height is 1/3, camera 0 starts at y 2/3 and camera 2 at y 0.
            float height = 1.0f / cameras.Count;
            for (int i = 0; i < cameras.Count; i++)
            {
                Camera screenCamera = cameras[i];
                // Each UI camera copies the rect of its sibling game camera.
                Camera screenUICamera = cameras[i].transform.parent.GetChild(1).GetComponent<Camera>();

                screenCamera.rect = new Rect(0, height * (cameras.Count - i - 1), 1, height);
                screenUICamera.rect = screenCamera.rect;
            }

            return actualCamera;
        }
    }
}
