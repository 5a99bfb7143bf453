using UnityEngine;

public static class CameraExtension
{
    /// <summary>
    /// The world point under a screen position that lies at world depth z: where the camera's
    /// ray through that pixel crosses the plane z. For a perspective camera the result depends on
    /// z, which ScreenToWorldPoint does not let one choose directly.
    /// </summary>
    public static Vector3 ScreenToWorldPointForPerspectiveCamera(this Camera camera, Vector3 screenPosition, float z = 0f)
    {
        Ray ray = camera.ScreenPointToRay(screenPosition);
        if (Mathf.Approximately(ray.direction.z, 0f))
        {
            return new Vector3(ray.origin.x, ray.origin.y, z);
        }
        float distance = (z - ray.origin.z) / ray.direction.z;
        return ray.origin + ray.direction * distance;
    }

    /// <summary>
    /// The same for a viewport position (0..1 across the camera's view).
    /// </summary>
    public static Vector3 ViewportToWorldPointForPerspectiveCamera(this Camera camera, Vector3 viewportPosition, float z = 0f)
    {
        return ScreenToWorldPointForPerspectiveCamera(camera, camera.ViewportToScreenPoint(viewportPosition), z);
    }
}
