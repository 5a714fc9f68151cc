// Stand-in for the NativeCamera, NativeGallery, NativeShare and BetterStreamingAssets plug-ins (global namespace), for the .NET build.
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;

// TakePicture answers, on the frame loop, with the file in STANDIN_CAMERA_IMAGE (null = cancelled).
public static class NativeCamera
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public enum PreferredCamera { Default = -1, Rear = 0, Front = 1 }
    public enum ImageOrientation { Unknown = -1, Normal = 0, Rotate90 = 1, Rotate180 = 2, Rotate270 = 3, FlipHorizontal = 4, Transpose = 5, FlipVertical = 6, Transverse = 7 }
    public delegate void CameraCallback(string path);

    public struct ImageProperties
    {
        public readonly int width, height;
        public readonly string mimeType;
        public readonly ImageOrientation orientation;
        public ImageProperties(int width, int height, string mimeType, ImageOrientation orientation)
        { this.width = width; this.height = height; this.mimeType = mimeType; this.orientation = orientation; }
    }

    public static Permission TakePicture(CameraCallback callback, int maxSize = -1, bool saveAsJPEG = true, PreferredCamera preferredCamera = PreferredCamera.Default)
    {
        var path = Plugins.Env("STANDIN_CAMERA_IMAGE");
        Engine.Post(() => callback?.Invoke(path));
        return Permission.Granted;
    }

    // Width and height are read from the PNG/JPEG file itself; orientation is Normal (no EXIF).
    public static ImageProperties GetImageProperties(string imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return new ImageProperties(0, 0, null, ImageOrientation.Unknown);
        var bytes = File.ReadAllBytes(imagePath);
        var texture = new Texture2D(2, 2);
        bool ok = texture.LoadImage(bytes);
        var props = new ImageProperties(ok ? texture.width : 0, ok ? texture.height : 0,
            bytes.Length > 1 && bytes[0] == 0x89 ? "image/png" : bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg" : null,
            ImageOrientation.Normal);
        Object.DestroyImmediate(texture);
        return props;
    }
}

// GetImageFromGallery answers, on the frame loop, with the file in STANDIN_GALLERY_IMAGE (null = cancelled).
public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        var path = Plugins.Env("STANDIN_GALLERY_IMAGE");
        Engine.Post(() => callback?.Invoke(path));
        return Permission.Granted;
    }
}

// The share sheet: prints what it was asked to share on standard output.
public static class NativeShare
{
    public static string LastShare { get; private set; }

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html",
        bool chooser = false, string chooserText = "Select sharing app")
    {
        LastShare = $"[NativeShare] {subject} | {body} | {url} | {filePath}";
        System.Console.WriteLine(LastShare);
    }
}

// Reads the real StreamingAssets folder (Application.streamingAssetsPath); paths are relative to it.
public static class BetterStreamingAssets
{
    public static string Root => Application.streamingAssetsPath;

    static string Full(string path) => Path.Combine(Root, (path ?? "").Replace('\\', '/').TrimStart('/'));

    public static void Initialize()
    {
        if (!Directory.Exists(Root)) Debug.LogWarning("BetterStreamingAssets: no StreamingAssets folder at " + Root);
    }

    public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        var dir = Full(path);
        if (!Directory.Exists(dir)) return new string[0];
        return Directory.GetFiles(dir, searchPattern ?? "*", searchOption)
            .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/')).OrderBy(f => f).ToArray();
    }

    public static byte[] ReadAllBytes(string path)
    {
        var full = Full(path);
        if (!File.Exists(full)) throw new FileNotFoundException("File not found in StreamingAssets: " + path, path);
        return File.ReadAllBytes(full);
    }
}
