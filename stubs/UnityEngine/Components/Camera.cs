// Stand-in for UnityEngine.Camera, CameraClearFlags and RenderingPath. It keeps state only and
// renders nothing. Camera.main is the first enabled camera tagged "MainCamera" in the scene.
// ScreenPointToRay is plain perspective math on the camera's transform, its field of view and its
// share of the screen (or of its target texture).
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;

        public static Camera main
        {
            get
            {
                foreach (var o in EngineLoop.FindObjects(typeof(Camera), false))
                {
                    var camera = (Camera)o;
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        /// <summary>The pixel rectangle the camera draws into: its rect of the screen or of its target.</summary>
        Rect PixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect pixels = PixelRect;
            float x = (position.x - pixels.x) / pixels.width * 2f - 1f;
            float y = (position.y - pixels.y) / pixels.height * 2f - 1f;
            float tan = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(x * tan * pixels.width / pixels.height, y * tan, 1f) * nearClipPlane;
            Vector3 origin = transform.position + transform.rotation * local;
            return new Ray(origin, transform.rotation * local);
        }

        /// <summary>Draws the view into targetTexture in Unity; nothing is drawn here.</summary>
        public void Render() { }
    }
}
