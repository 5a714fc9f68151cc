// Stand-in for Unity's UnityEngine.SceneManagement, UnityEngine.Android permissions and the empty Serialization/iOS namespaces, for the .NET build.
using StandIn;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // At the end of the frame (once allowSceneActivation is true): destroys the scene objects not kept by
        // DontDestroyOnLoad, calls Engine.SceneBuilder(sceneName), then completes the operation.
        public static AsyncOperation LoadSceneAsync(string sceneName) => Runtime.LoadSceneAsync(sceneName);
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        public const string Camera = "android.permission.CAMERA";

        // Off-device, as in the editor: every permission counts as granted.
        public static bool HasUserAuthorizedPermission(string permission) => true;
        public static void RequestUserPermission(string permission) { }
    }
}

// Imported by the product but none of their types is used; a namespace needs a type to exist in the assembly.
namespace UnityEngine.Serialization { internal static class NamespaceMarker { } }
namespace UnityEngine.iOS { internal static class NamespaceMarker { } }
