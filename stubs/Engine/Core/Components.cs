// Stand-in for Unity's built-in components and helpers (Camera, Renderers, Canvas, CanvasGroup, RectTransformUtility, Gradient, GL, AndroidJava*), for the .NET build.
using System;
using System.Globalization;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] RenderTexture m_TargetTexture;
        /// <summary>
        /// Any Camera found serves here, whatever its tag or enabled state; Unity's main is the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        // Nothing is drawn in the stand-in.
        public void Render() { }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        // As in Unity, reading .material gives this renderer its own copy of a shared material.
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material((Shader)null) { name = "Default-Material (Instance)" };
                else if (!m_Material.name.EndsWith(" (Instance)")) { m_Material = Object.Instantiate(m_Material); m_Material.name = m_Material.name.Replace("(Clone)", "") + " (Instance)"; }
                return m_Material;
            }
            set => m_Material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Sprite m_Sprite;
        public Color color { get => m_Color; set => m_Color = value; }
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] string m_SortingLayerName = "Default";
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    // UI coordinates here are screen-space overlay: world units are pixels and a null camera means overlay.
    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored here, so every point is treated as overlay; Unity projects through
        /// the camera when one is given.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
        /// <summary>
        /// The camera is ignored and the result is always true; Unity casts a ray through a given
        /// camera and returns false when the ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
        /// <summary>
        /// The canvas is ignored and every value is rounded to whole units; Unity returns the rect
        /// unchanged when the canvas is null or not pixel perfect.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            var r = rectTransform.rect;
            return new Rect(Mathf.Round(r.x), Mathf.Round(r.y), Mathf.Round(r.width), Mathf.Round(r.height));
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            Bounds? b = null;
            foreach (var rt in child.GetComponentsInChildren<RectTransform>(false))
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = root.InverseTransformPoint(c);
                    if (b is Bounds bb) { bb.Encapsulate(p); b = bb; } else b = new Bounds(p, Vector3.zero);
                }
            }
            return b ?? new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    }

    public sealed class GL
    {
        // No native rendering plug-in runs here.
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    // Java interop reaches only the device classes the product calls, as plain stand-ins: the Unity player's current
    // activity and the project's date picker, whose showDatePicker answers, on the frame loop, through its callback
    // proxy's onDateSet(day, month, year) with the date in STANDIN_PICKED_DATE (yyyy-MM-dd; unset: the picker is
    // dismissed). Any other class throws, as it does off the device.
    public class AndroidJavaObject : IDisposable
    {
        static readonly string[] s_Classes = { "com.unity3d.player.UnityPlayer", "com.norvanor.welratra.DatePicker" };
        readonly string m_ClassName;
        public AndroidJavaObject(string className, params object[] args) => m_ClassName = Array.IndexOf(s_Classes, className) >= 0 ? className : throw Unavailable(className);
        protected AndroidJavaObject() { }
        internal static Exception Unavailable(string what) => new PlatformNotSupportedException($"AndroidJavaObject '{what}': Java is only available on an Android device");
        public void Call(string methodName, params object[] args)
        {
            if (m_ClassName != "com.norvanor.welratra.DatePicker" || methodName != "showDatePicker") throw Unavailable(methodName);
            if (DateTime.TryParseExact(StandIn.Plugins.Env("STANDIN_PICKED_DATE"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                StandIn.Engine.Post(() => ((AndroidJavaProxy)args[1]).Invoke("onDateSet", new object[] { date.Day, date.Month, date.Year }));
            }
        }
        public T Call<T>(string methodName, params object[] args) => throw Unavailable(methodName);
        /// <summary>
        /// The activity returned here carries no class name, so any Call on it throws, unlike on a
        /// device.
        /// </summary>
        public T GetStatic<T>(string fieldName) => m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? (T)(object)new AndroidJavaObject() : throw Unavailable(fieldName);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
        // Java calling the interface: the proxy's method of that name
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            // The method is looked up by name alone and its result is dropped, so this always
            // returns null; Unity's default implementation also matches the argument types.
            GetType().GetMethod(methodName).Invoke(this, args);
            return null;
        }
    }
}
