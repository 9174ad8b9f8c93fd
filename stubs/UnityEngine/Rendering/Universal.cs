// Stand-in for UnityEngine.Rendering.Universal: the camera's additional URP data component, holding the anti-aliasing settings the code sets; nothing is drawn.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Only None and SMAA are defined here, unlike URP, which has more modes.
    /// </summary>
    public enum AntialiasingMode
    {
        None = 0,
        SubpixelMorphologicalAntiAliasing = 2
    }

    public enum AntialiasingQuality
    {
        Low,
        Medium,
        High
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing = AntialiasingMode.None;
        public AntialiasingQuality antialiasingQuality = AntialiasingQuality.High;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
