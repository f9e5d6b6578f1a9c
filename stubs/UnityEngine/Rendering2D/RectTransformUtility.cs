// Stand-in for UnityEngine.RectTransformUtility: maps a screen point onto the plane of a
// RectTransform, through the canvas's camera when it has one (else the screen is the plane).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = screenPoint;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                Plane plane = new Plane(rect.position, rect.TransformPoint(Vector3.right), rect.TransformPoint(Vector3.up));
                float enter;
                if (!plane.Raycast(ray, out enter)) return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
