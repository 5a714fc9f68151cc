/*
 * Drives a native video player from the wdexo plugin and shows its decoded frames on a RawImage or
 * MeshRenderer. Start makes this GameObject the screen and creates the native player, caching its
 * event base. Prepare loads a URL and queues an InitializePlayer render event, after which Play,
 * Pause and Seek pass straight through. Each Update, once the player reports ready, queues
 * UpdateVideo and, when the frame timestamp differs from lastVideoTimeStamp, reads the size,
 * rewraps the decoder's texture if its id changed and refreshes the status text. Every wrapper
 * returns a neutral value while the native handle is zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class WDExoPlayer : MonoBehaviour
{
	/// <summary>
	/// Every import below binds by name to this native library, and each call after CreatePlayer
	/// takes the handle it returned.
	/// </summary>
	const string dllName = "wdexo";
	
	[DllImport(dllName, EntryPoint = "GetRenderEventFunc")]
	static extern IntPtr GetRenderEventFunc();
	
	[DllImport(dllName, EntryPoint = "GetVideoTextureID")]
	static extern int GetVideoTextureID(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "GetVideoTimeStamp")]
    static extern Int64 GetVideoTimeStamp(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "CreatePlayer")]
    public static extern IntPtr CreatePlayer();

    [DllImport(dllName, EntryPoint = "GetEventBase")]
    public static extern int GetEventBase(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "Prepare")]
    public static extern void Prepare(IntPtr videoPlayerPtr, string videoUrl);
    
    [DllImport(dllName, EntryPoint = "Play")]
    public static extern void Play(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "Pause")]
    public static extern void Pause(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "PlaybackState")]
    public static extern int PlaybackState(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "IsVideoPaused")]
    public static extern bool IsVideoPaused(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "IsVideoReady")]
    public static extern bool IsVideoReady(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "GetDuration")]
    public static extern Int64 GetDuration(IntPtr videoPlayerPtr);
        
    [DllImport(dllName, EntryPoint = "GetBufferedPosition")]
    public static extern Int64 GetBufferedPosition(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "GetCurrentPosition")]
    public static extern Int64 GetCurrentPosition(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "SetCurrentPosition")]
    public static extern void SetCurrentPosition(IntPtr videoPlayerPtr, Int64 pos);

    [DllImport(dllName, EntryPoint = "GetWidth")]
    public static extern Int32 GetWidth(IntPtr videoPlayerPtr);

    [DllImport(dllName, EntryPoint = "GetHeight")]
    public static extern Int32 GetHeight(IntPtr videoPlayerPtr);

    /// <summary>
    /// Values start at 1 so the cast in UpdateStatusText names the native state integers; the -1
    /// that PlayBackState gives without a player has no member and prints as "-1".
    /// </summary>
    public enum VideoPlayerState
    {
	    Idle = 1,
	    Preparing = 2,
	    Buffering = 3,
	    Ready = 4,
	    Ended = 5
    }	

    /// <summary>
    /// Zero until Start calls CreatePlayer; every public entry checks it before calling native
    /// code.
    /// </summary>
    IntPtr videoPlayerPtr;
    /// <summary>
    /// Fetched on the first IssuePlayerEvent and reused after that.
    /// </summary>
    IntPtr renderEventFunction;
    /// <summary>
    /// Render event ids are this base plus a RenderCommand, so a base of 100 sends 100 for
    /// InitializePlayer and 101 for UpdateVideo.
    /// </summary>
    int eventBase = -1;
    Int64 lastVideoTimeStamp = -1;
    bool isPrepared;

    // texture that video frames are decoded to
    Texture surfaceTexture;

    /// <summary>
    /// Refreshed from the native width and height only on frames that pass the timestamp check in
    /// Update.
    /// </summary>
    Vector2 videoSize;

    /// <summary>
    /// None is never sent; IssuePlayerEvent rejects it with an error log.
    /// </summary>
    enum RenderCommand
    {
	    None = -1,
	    InitializePlayer = 0, // video loaded successfully
	    UpdateVideo = 1, // update a frame 
    }

    /// <summary>
    /// Optional; when it is null, UpdateStatusText returns at once.
    /// </summary>
    public Text m_StatusText;

    GameObject screen;

    /// <summary>
    /// Stays -1 until UpdateMaterial receives a valid id from the native side.
    /// </summary>
    int textureID = -1;

    /// <summary>
    /// Assigning the current object again is ignored. A new non-null object immediately gets
    /// surfaceTexture, which is still null before the first decoded frame.
    /// </summary>
    public GameObject Screen
    {
        set
        {
            if (screen == value)
                return; // already assigned, nothing to do

            screen = value;

            if (screen != null)
                ApplyTextureToRenderingObject(surfaceTexture, screen);
        }
        get { return screen; }
    }
    
    /// <summary>
    /// These properties return 0, false or -1 while there is no native player and otherwise forward
    /// to the matching native call.
    /// </summary>
    public Int64 VideoDuration
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return 0;

            return GetDuration(videoPlayerPtr);
        }
    }

    public Vector2 VideoSize
    {
        get
        {
            return videoSize;
        }
    }
    
    public Int64 CurrentPosition
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return 0;

            return GetCurrentPosition(videoPlayerPtr);
        }
        set
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return;

            SetCurrentPosition(videoPlayerPtr, value);
        }
    }
    
    public Int64 BufferedPosition
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return 0;

            return GetBufferedPosition(videoPlayerPtr);
        }
    }
    
    public bool IsPaused
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return false;

            return IsVideoPaused(videoPlayerPtr);
        }
    }
    
    public bool IsReady
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return false;

            return IsVideoReady(videoPlayerPtr);
        }
    }
    
    public int PlayBackState
    {
        get
        {
            if (videoPlayerPtr == IntPtr.Zero)
                return -1;

            return PlaybackState(videoPlayerPtr);
        }
    }

    /// <summary>
    /// The screen is set before the player exists, so the first texture pushed to it is null.
    /// </summary>
    void Start()
    {
        Screen = gameObject;
        CreateVideoPlayer();
    }

    /// <summary>
    /// GetEventBase needs the handle, so it must follow CreatePlayer.
    /// </summary>
    void CreateVideoPlayer()
    {
	    videoPlayerPtr = CreatePlayer();
	    eventBase = GetEventBase(videoPlayerPtr);
    }
    
    /// <summary>
    /// Queues a plugin callback for the render thread through GL.IssuePluginEvent. It fetches the
    /// function pointer once and logs an error instead of sending when the pointer is still zero or
    /// the command is None.
    /// </summary>
    void IssuePlayerEvent(RenderCommand evt)
    {
	    if (renderEventFunction == IntPtr.Zero)
	    {
		    renderEventFunction = GetRenderEventFunc();
	    }

	    if (renderEventFunction == IntPtr.Zero || evt == RenderCommand.None)
	    {
		    Debug.LogError("Attempt to IssuePlayerEvent before renderEventFunction ready.");
		    return;
	    }

	    GL.IssuePluginEvent(renderEventFunction, eventBase + (int)evt);
    }

    /// <summary>
    /// Does nothing if called before this component's Start has created the player.
    /// </summary>
    public void Prepare(string videoURL)
    {
	    if (videoPlayerPtr == IntPtr.Zero)
		    return;
			
	    Prepare(videoPlayerPtr, videoURL);
	    // InitializePlayer is queued only after the native Prepare has received the URL.
	    IssuePlayerEvent(RenderCommand.InitializePlayer);
	    
	    isPrepared = true;
    }

    public void Play()
    {
	    if(videoPlayerPtr == IntPtr.Zero)
		    return;
	    
	    Play(videoPlayerPtr);
    }

    public void Pause()
    {
	    if(videoPlayerPtr == IntPtr.Zero)
		    return;
			
	    Pause(videoPlayerPtr);
    }

    /// <summary>
    /// Goes through the CurrentPosition setter, which repeats the same handle check.
    /// </summary>
    public void Seek(Int64 position)
    {
	    if(videoPlayerPtr == IntPtr.Zero)
		    return;
			
	    CurrentPosition = position;
    }
	
    /// <summary>
    /// On the first enable, which comes before Start, screen is still null and nothing is marked
    /// dirty.
    /// </summary>
    void OnEnable()
    {
	    // It is necessary to do this to avoid the raw image flickering after disable/enable the object
	    RawImage img = screen != null ? screen.GetComponent<RawImage>() : null;
	    if (img != null)
		    img.SetAllDirty();
    }
	
    /// <summary>
    /// When game is paused, pauses video
    /// </summary>
    /// <param name="pause"></param>
    void OnApplicationPause(bool pause)
    {
        // Only pausing is handled; resuming the app does not restart playback.
        if (pause)
        {
		    this.Pause();
        }
    }

    /// <summary>
    /// The zero-handle check also covers any frame before Start has run.
    /// </summary>
    void Update()
    {	
	    // GL.IssuePluginEvent could not work during Awake
	    if (videoPlayerPtr == IntPtr.Zero)
		    return;
		
	    if (IsReady)
	    {
		    // A frame update is requested on every ready frame, before the timestamp is read.
		    IssuePlayerEvent(RenderCommand.UpdateVideo);
            
            Int64 curTimeStamp = GetVideoTimeStamp(videoPlayerPtr);
		
            if (lastVideoTimeStamp != curTimeStamp)
            {
                videoSize.x = GetWidth(videoPlayerPtr);
                videoSize.y = GetHeight(videoPlayerPtr);
			
                UpdateMaterial();
                UpdateStatusText();
            }
	    }
    }

    /// <summary>
    /// Builds multiline text: the state name, then current/buffered/duration such as
    /// "1500/3000/10000", then the pause flag, event base, texture id and size.
    /// </summary>
    void UpdateStatusText()
    {
	    if (m_StatusText == null)
		    return;
	    
	    string statusText = "";
	    
	    statusText = "Playback State : " + ((VideoPlayerState) PlayBackState).ToString() + "\n";

	    statusText = statusText + CurrentPosition + "/" + BufferedPosition + "/" + VideoDuration + "\n";

	    statusText = statusText + "IsPaused : " + IsPaused + "\n";
	    
	    statusText = statusText + "EventBase : " + eventBase + "\n";

	    statusText = statusText + "textureID : " + textureID + "\n";


	    statusText = statusText + "VideoSize : " + VideoSize;

	    m_StatusText.text = statusText;
    }

    /// <summary>
    /// A native id of -1 means no texture yet and changes nothing; an id of 0 is recorded in
    /// textureID but never wrapped.
    /// </summary>
    void UpdateMaterial()
    {
	    if (videoPlayerPtr == IntPtr.Zero)
		    return;
	    
        int newTextureID = GetVideoTextureID(videoPlayerPtr);
		
	    if (newTextureID == -1)
		    return; // not ready
		
	    textureID = newTextureID;
		
        // If the current texture is not null, check if it has the same texture ID
        // as the decoded one
        if (surfaceTexture != null)
        {
	        // The wrapper's native pointer is compared with the new id; a mismatch destroys the
	        // old wrapper so that a new one is made below.
	        if (surfaceTexture.GetNativeTexturePtr().ToInt32() != newTextureID)
	        {
		        // If the texture ID is different, destroy the old texture and nullify it
		        Destroy(surfaceTexture);
		        surfaceTexture = null;
	        }
        }
        if (surfaceTexture == null && newTextureID != 0)
        {
            // Create a new texture from the decoded texture native instance
            Debug.Log("Creating external texture with surface texture id " + newTextureID);
            // Wraps the native texture id as a Unity texture object that declares a 4x4 RGBA32
            // size and no mipmaps.
            surfaceTexture = Texture2D.CreateExternalTexture(
                4,
                4,
                TextureFormat.RGBA32,
                false, false,
                new System.IntPtr(newTextureID));
        }

        if (surfaceTexture == null)
	        return;
		
        // Get the rendering object to check if the current mainTexture is not null		
        if (screen != null)
        {
		
            Material userMaterial = GetScreenMaterial();

            // The texture is applied again when the material has none, or when its texture points
            // at a different native texture than the wrapper.
            if (userMaterial != null)
            {
                if (userMaterial.mainTexture != null)
                {
                    // Check if its the same as the decoded one, if it is not
                    // re-set it to the new decoded one
                    if (userMaterial.mainTexture.GetNativeTexturePtr() != surfaceTexture.GetNativeTexturePtr())
                    {
                        ApplyTextureToRenderingObject(surfaceTexture, screen);
                    }
                }

                // Set the userMaterial mainTexture with the decoded one if it is null
                if (userMaterial.mainTexture == null)
                {
                    ApplyTextureToRenderingObject(surfaceTexture, screen);
                }
            }
        }
    }

    /// <summary>
    /// Prefers a RawImage and returns after setting its material's main texture and marking it
    /// dirty. Otherwise it uses a MeshRenderer's material if one exists. Elapsed milliseconds are
    /// logged either way.
    /// </summary>
    public void ApplyTextureToRenderingObject(Texture texture, GameObject renderingObject)
    {
        Stopwatch w = new Stopwatch();
        w.Start();
        if (renderingObject != null)
        {
            RawImage img = renderingObject.GetComponent<RawImage>();
            // Setup texture etc...
            if (img != null)
            {
                img.material.mainTexture = texture;
                img.SetMaterialDirty();
                Debug.Log("GVRVideoPlayer: New texture applied on rawimage (ms) " + w.ElapsedMilliseconds);
                w.Stop();
                return;
            }
		
            MeshRenderer mr = renderingObject.GetComponent<MeshRenderer>();
            if (mr != null && mr.material != null)
            {
                mr.material.mainTexture = texture;
            }
            // This message is logged even when the object has no MeshRenderer and nothing was
            // applied.
            Debug.Log("GVRVideoPlayer: New texture applied on meshrenderer (ms) " + w.ElapsedMilliseconds);
            w.Stop();
        }
        w.Stop();
    }

    /// <summary>
    /// Uses the same lookup order as ApplyTextureToRenderingObject: RawImage first, then
    /// MeshRenderer, otherwise null.
    /// </summary>
    public Texture GetScreenTexture()
    {
        if (screen == null)
            return null;

        RawImage img = screen.GetComponent<RawImage>();
        // Setup texture etc...
        if (img != null)
            return img.material.mainTexture;

        MeshRenderer mr = screen.GetComponent<MeshRenderer>();
        if (mr != null && mr.material != null)
            return mr.material.mainTexture;

        return null;
    }

    /// <summary>
    /// Uses the same order as GetScreenTexture and returns the material instead of its texture.
    /// </summary>
    public Material GetScreenMaterial()
    {
        if (screen == null)
            return null;

        RawImage img = screen.GetComponent<RawImage>();
        // Setup texture etc...
        if (img != null)
            return img.material;

        MeshRenderer mr = screen.GetComponent<MeshRenderer>();
        if (mr != null && mr.material != null)
            return mr.material;

        return null;
    }
}
