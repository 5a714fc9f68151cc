/*
 * Drives a native video player from the wdexo library through P/Invoke and shows its decoded
 * frames on RawImage or MeshRenderer objects. Start creates the native player and sends
 * InitializePlayer to the render thread, and Prepare loads a URL and can seek to a start position.
 * Each Update, once the native texture is ready, sends UpdateVideo and then reads the frame size,
 * texture ID and transform matrix. It wraps the native texture in an external Unity texture and
 * pushes that texture and the matrix to the target materials. Getters query the native player
 * directly and return neutral values while videoPlayerPtr is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Norvanor.Player
{
    public class WDWelratraPlayer : IPlayer
    {
        #region Constants/Flags

        private const string dllName = "wdexo";

        /// <summary>
        /// Offsets added to eventBase to form the event ID passed to GL.IssuePluginEvent;
        /// IssuePlayerEvent rejects None.
        /// </summary>
        private enum RenderCommand
        {
            None = -1,
            InitializePlayer = 0,
            UpdateVideo = 1
        }

        [DllImportAttribute(dllName, EntryPoint = "GetRenderEventFunc")]
        static extern System.IntPtr GetRenderEventFunc();
        [DllImportAttribute(dllName, EntryPoint = "GetVideoTextureID")]
        static extern int GetVideoTextureID(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetVideoTimeStamp")]
        static extern long GetVideoTimeStamp(System.IntPtr videoPlayerPtr);

        [DllImportAttribute(dllName, EntryPoint = "CreatePlayer")]
        public static extern System.IntPtr CreatePlayer();
        [DllImportAttribute(dllName, EntryPoint = "GetEventBase")]
        public static extern int GetEventBase(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "Prepare")]
        public static extern void Prepare(System.IntPtr videoPlayerPtr, string videoUrl);
        [DllImportAttribute(dllName, EntryPoint = "Play")]
        public static extern void Play(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "Pause")]
        public static extern void Pause(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "Stop")]
        public static extern void Stop(System.IntPtr videoPlayerPtr, bool reset);
        [DllImportAttribute(dllName, EntryPoint = "PlaybackState")]
        public static extern int PlaybackState(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "IsVideoPaused")]
        public static extern bool IsVideoPaused(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "IsVideoReady")]
        public static extern bool IsVideoReady(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetDuration")]
        public static extern long GetDuration(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetBufferedPosition")]
        public static extern long GetBufferedPosition(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetCurrentPosition")]
        public static extern long GetCurrentPosition(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "SetCurrentPosition")]
        public static extern void SetCurrentPosition(System.IntPtr videoPlayerPtr, long pos);
        [DllImportAttribute(dllName, EntryPoint = "GetWidth")]
        public static extern int GetWidth(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetHeight")]
        public static extern int GetHeight(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "GetVolume")]
        public static extern float GetVolume(System.IntPtr videoPlayerPtr);
        [DllImportAttribute(dllName, EntryPoint = "SetVolume")]
        public static extern void SetVolume(System.IntPtr videoPlayerPtr, float volume);
        [DllImportAttribute(dllName, EntryPoint = "SetRepeatMode")]
        public static extern void SetRepeatMode(System.IntPtr videoPlayerPtr, int repeatMode);

        [DllImportAttribute(dllName, EntryPoint = "GetVideoMatrix")]
        static extern void GetVideoMatrix(System.IntPtr videoPlayerPtr, float[] videoMatrix);

        #endregion Constants/Flags

        #region Variables

        /// <summary>
        /// Event ID base reported by the native player after it is created; -1 until then.
        /// </summary>
        private int eventBase = -1;
        private System.IntPtr renderEventFunction;
        /// <summary>
        /// Native player handle. Zero means the player is not created yet, and the native calls
        /// below are guarded against it.
        /// </summary>
        private System.IntPtr videoPlayerPtr = System.IntPtr.Zero;
        private long lastVideoTimeStamp = -1;
        private bool isPrepared = false;
        private Matrix4x4 videoMatrix = Matrix4x4.identity;
        /// <summary>
        /// Buffer of 16 floats filled by GetVideoMatrix and reused every frame, so no array is
        /// allocated per call, then converted into videoMatrix.
        /// </summary>
        private float[] videoMatrixRaw = new float[16];

        /// <summary>
        /// External texture wrapping the native texture ID; UpdateMaterial replaces it when the ID
        /// changes.
        /// </summary>
        private Texture surfaceTexture;
        private Material[] materials;
        private GameObject[] videoRenderingObjects;
        private int textureID = 0;
        private Vector2 videoSize;
        private int videoMatrixPropertyId = 0;

        private int volume;
        private PlaybackState playbackState;
        /// <summary>
        /// True from construction, and after Reset, until the next Prepare; while true, State
        /// reports Idle whatever the native state is.
        /// </summary>
        private bool _resetState = true;

        #endregion Variables

        #region Class Implementation

        #region Player Controls

        /// <summary>
        /// Assigning a non-empty array applies the current surfaceTexture at once and caches the
        /// objects' materials for UpdateMaterial; null or empty input is only stored.
        /// </summary>
        public override GameObject[] VideoRenderingObjects
        {
            set
            {
                videoRenderingObjects = value;

                //Set Material
                if (videoRenderingObjects != null && videoRenderingObjects.Length > 0)
                {
                    ApplyTextureToRenderingObject(surfaceTexture, videoRenderingObjects);
                    materials = GetScreenMaterials();
                }
            }
        }
        public override long VideoDuration
        {
            get
            {
                if (videoPlayerPtr == System.IntPtr.Zero)
                    return 0;

                return GetDuration(videoPlayerPtr);
            }
        }
        public override long Position
        {
            get
            {
                if (videoPlayerPtr == System.IntPtr.Zero)
                    return 0;

                return GetCurrentPosition(videoPlayerPtr);
            }
            set
            {
                if (videoPlayerPtr == System.IntPtr.Zero)
                    return;

                SetCurrentPosition(videoPlayerPtr, value);
            }
        }
        /// <summary>
        /// The setter is empty because the value is always read from the native player.
        /// </summary>
        public override long BufferedPosition
        {
            get
            {
                if (videoPlayerPtr == System.IntPtr.Zero)
                    return 0;

                return GetBufferedPosition(videoPlayerPtr);
            }
            protected set
            {

            }
        }
        public bool IsPaused {
            get
            {
                if (videoPlayerPtr == System.IntPtr.Zero)
                    return false;

                return IsVideoPaused(videoPlayerPtr);
            }
        }

        /// <summary>
        /// Native state values above 1 are shifted up by one so the result lines up with
        /// PlayerState when cast. For example, native 0 and 1 stay 0 and 1, native 2 becomes 3 and
        /// native 3 becomes 4. Returns -1 when no native player exists.
        /// </summary>
        public int PlayBackState {
            get{
                if(videoPlayerPtr == System.IntPtr.Zero)
                    return -1;

                int state = PlaybackState(videoPlayerPtr);

                if(state > 1)
                    state++;

                return state;
            }
        }

        /// <summary>
        /// After the cast, Idle and Ended pass through. Buffering and Ready are decided here from
        /// buffer depth: more than 1000 ms of buffered data ahead of the play position counts as
        /// Ready. For example, Position 5000 with BufferedPosition 6200 gives Ready, while
        /// BufferedPosition 5900 gives Buffering. Any other state yields NONE.
        /// </summary>
        public override PlayerState State
        {
            get
            {
                if (_resetState)
                    return PlayerState.Idle;

                PlayerState playerState = (PlayerState)PlayBackState;
                if(playerState == PlayerState.Idle || playerState == PlayerState.Ended)
                    return playerState;

                if(playerState == PlayerState.Buffering || playerState == PlayerState.Ready) {
                    if(BufferedPosition > Position + 1000)
                        return PlayerState.Ready;
                    else
                        return PlayerState.Buffering;
                }

                return PlayerState.NONE;
            }
        }
        public override bool IsTextureReady
        {
            get {
                if(videoPlayerPtr == System.IntPtr.Zero)
                    return false;

                return IsVideoReady(videoPlayerPtr);
            }
        }
        /// <summary>
        /// Cached value that Prepare sets to NONE and Update refreshes from the native paused flag.
        /// </summary>
        public override PlaybackState Playback
        {
            get
            {
                return playbackState;
            }
        }
        public override string VideoID { get; protected set; }
        public override string VideoURL { get; protected set; }
        /// <summary>
        /// Width and Height come from videoSize, which Prepare zeroes and Update fills from the
        /// native player, so both read 0 until a frame has been processed.
        /// </summary>
        public override int Width
        {
            get
            {
                return (int)videoSize.x;
            }
        }
        public override int Height
        {
            get
            {
                return (int)videoSize.y;
            }
        }
        /// <summary>
        /// The native volume is a float from 0 to 1, while this property uses 0 to 100. The setter
        /// clamps first, so 150 becomes 100 and is sent as 1.0, and 45 is sent as 0.45. The getter
        /// multiplies by 100 and truncates. Without a native player the getter returns the last
        /// clamped value.
        /// </summary>
        public override int Volume
        {
            get
            {
                if (videoPlayerPtr != System.IntPtr.Zero)
                    volume = (int)(GetVolume(videoPlayerPtr) * 100);

                return volume;
            }
            set
            {
                volume = Mathf.Clamp(value, 0, 100);
                if (videoPlayerPtr != System.IntPtr.Zero)
                    SetVolume(videoPlayerPtr, volume / 100f);
            }
        }

        public override string ErrorPlayingVideo
        {
            get
            {
                return "";
            }
        }

        #endregion Player Controls

        #region Mono Implementation

        /// <summary>
        /// Caches the shader property ID of the video_matrix uniform that UpdateMaterial sets, then
        /// creates the native player.
        /// </summary>
        void Start()
        {
            videoMatrixPropertyId = Shader.PropertyToID("video_matrix");
            CreateVideoPlayer();
        }

        /// <summary>
        /// Does nothing once a handle exists. The event base has to be read before IssuePlayerEvent
        /// runs, because the event ID is computed from it.
        /// </summary>
        private void CreateVideoPlayer()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
            {
                videoPlayerPtr = CreatePlayer();
                eventBase = GetEventBase(videoPlayerPtr);
                IssuePlayerEvent(RenderCommand.InitializePlayer);
            }
        }

        /// <summary>
        /// Fetches the native render callback on first use. The event ID is eventBase plus the
        /// command value, so with an event base of 40, InitializePlayer sends 40 and UpdateVideo
        /// sends 41. GL.IssuePluginEvent runs the callback on the render thread.
        /// </summary>
        private void IssuePlayerEvent(RenderCommand evt)
        {
            if (renderEventFunction == System.IntPtr.Zero)
                renderEventFunction = GetRenderEventFunc();

            if (renderEventFunction == System.IntPtr.Zero || evt == RenderCommand.None)
            {
                UnityEngine.Debug.LogError("Attempt to IssuePlayerEvent before renderEventFunction ready.");
                return;
            }

            GL.IssuePluginEvent(renderEventFunction, eventBase + (int)evt);
        }

        /// <summary>
        /// Creates the native player on demand if Start has not run yet, and returns without
        /// loading if creation still yields a zero handle.
        /// </summary>
        private void Prepare(string videoURL)
        {

            if (videoPlayerPtr == System.IntPtr.Zero)
            {
                CreateVideoPlayer();
            }

            if (videoPlayerPtr == System.IntPtr.Zero)
            {
                return;
            }

            Prepare(videoPlayerPtr, videoURL);

            isPrepared = true;
        }

        /// <summary>
        /// This function is called when the player needs to reset its playback state
        /// </summary>
        public override void Reset()
        {
            // Only the flag is set and native playback carries on; State reports Idle until
            // Prepare clears the flag.
            _resetState = true;
        }

        /// <summary>
        /// Start playing the video.
        /// </summary>
        public override void Play()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            Play(videoPlayerPtr);
        }

        /// <summary>
        /// Pause video playback. Video playback can be resumed by using Play().
        /// </summary>
        public override void Pause()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            Pause(videoPlayerPtr);
        }

        /// <summary>
        /// Seek to a given position in milliseconds. This function is a no-op if the native player has not been created or the position is -1.
        /// </summary>
        /// <param name="position"></param>
        public void Seek(long position) {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            if(position == -1)
                return;

            Position = position;
        }

        /// <summary>
        /// Stop the video. Future attempts to play the video will cause it to start from the beginning.
        /// </summary>
        override public void Stop()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            Stop(videoPlayerPtr, true);
        }

        /// <summary>
        /// The mode enum is cast to its integer value and passed unchanged to the native player.
        /// </summary>
        override public void SetRepeatMode(RepeatMode mode)
        {
            if(videoPlayerPtr == System.IntPtr.Zero)
                return;

            SetRepeatMode(videoPlayerPtr, (int)mode);
        }

        /// <summary>
        /// Loads and prepares a new video.
        /// </summary>
        /// <param name="url">URL to video.</param>
        /// <param name="position_sec">Seek position. Useful for resuming suspended video playback.</param>
        public override void Prepare(string url, string id, long position_sec = -1, long buffer_sec = -1)
        {
            VideoURL = url;
            UnityEngine.Debug.Log("Video URL: " + VideoURL);
            VideoID = id;

            // Clears the cached playback state and size so that Playback, Width and Height do not
            // report the previous video before Update reads a new frame.
            playbackState = Norvanor.Player.PlaybackState.NONE;

            _resetState = false;

            videoSize = Vector2.zero;

            Prepare(VideoURL);
            // The start position is handed to Seek unchanged, and the default of -1 skips seeking.
            Seek(position_sec);
        }

        public override void SetID(string id) {
            VideoID = id;
        }

        public override BufferReturnCode Buffer(long position_sec, long buffer_sec)
        {
            return BufferReturnCode.NotSupported;
        }

        void OnEnable()
        {
        }

        /// <summary>
        /// Pauses native playback when the app goes to the background; returning to the foreground
        /// does not resume it.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
                Pause();
        }

        /// <summary>
        /// Nothing happens until the native player reports a ready texture. From then on, every
        /// frame sends UpdateVideo to the render thread. Whenever the native timestamp differs from
        /// lastVideoTimeStamp, it also reads the size and transform matrix, updates the materials
        /// and the debug text, and sets the cached playback state.
        /// </summary>
        private void Update()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            if (IsTextureReady)
            {
                IssuePlayerEvent(RenderCommand.UpdateVideo);

                long timeStamp = GetVideoTimeStamp(videoPlayerPtr);

                if (lastVideoTimeStamp != timeStamp)
                {
                    int width = GetWidth(videoPlayerPtr);
                    int height = GetHeight(videoPlayerPtr);

                    // VideoSizeChanged fires only when the size differs from the stored one; for
                    // example, it fires once when a 1920x1080 stream replaces the zero size set by
                    // Prepare.
                    if (width != (int)videoSize.x || height != (int)videoSize.y)
                    {
                        videoSize.x = width;
                        videoSize.y = height;

                        VideoSizeChanged?.Invoke(width, height);
                    }

                    GetVideoMatrix(videoPlayerPtr, videoMatrixRaw);
                    videoMatrix = ConvertFloatArrayToMatrix(videoMatrixRaw);

                    UpdateMaterial();

                    UpdateStatusText();
                    playbackState = IsPaused ? Norvanor.Player.PlaybackState.Paused : Norvanor.Player.PlaybackState.Playing;
                }
            }
        }

        /// <summary>
        /// Optional UI text for debug output; UpdateStatusText does nothing while it is unassigned.
        /// </summary>
        public Text m_StatusText;
        private void UpdateStatusText()
        {
            if (m_StatusText == null)
                return;

            string status = "Playback State : " + PlayBackState.ToString() + "\n";
            status += Position + "/" + BufferedPosition + "/" + VideoDuration + "\n";
            status += "IsPaused : " + IsPaused.ToString() + "\n";
            status += "EventBase : " + eventBase + "\n";
            status += "textureID : " + textureID + "\n";
            status += "VideoSize : " + videoSize.ToString();

            m_StatusText.text = status;
        }

        /// <summary>
        /// A texture ID of -1 means none is available and leaves everything unchanged. If the
        /// existing external texture points at a different native ID, it is destroyed and
        /// recreated. An ID of 0 never gets a texture.
        /// </summary>
        private void UpdateMaterial()
        {
            if (videoPlayerPtr == System.IntPtr.Zero)
                return;

            var newTextureID = GetVideoTextureID(videoPlayerPtr);
            if (newTextureID == -1)
                return;

            textureID = newTextureID;

            if (surfaceTexture != null)
            {
                if (surfaceTexture.GetNativeTexturePtr().ToInt32() != textureID)
                {
                    Destroy(surfaceTexture);
                    surfaceTexture = null;
                }
            }
            if (surfaceTexture == null && textureID != 0)
            {
                UnityEngine.Debug.Log("Creating external texture with surface texture id " + textureID);
                // Wraps the existing native texture ID in a Unity Texture2D, so no pixels are
                // uploaded from script.
                surfaceTexture = Texture2D.CreateExternalTexture(4, 4, TextureFormat.RGBA32, false, false, new System.IntPtr(textureID));
            }

            if (surfaceTexture == null)
                return;

            // Rebinds the texture on any material that shows another texture or none, and sets the
            // video matrix every time because it can change from frame to frame. This relies on
            // the materials cached by the VideoRenderingObjects setter, which caches none for an
            // empty array.
            if (videoRenderingObjects != null && materials != null)
            {
                foreach (Material material in materials)
                {
                    if (material == null)
                        continue;

                    if (material.mainTexture != null && material.mainTexture.GetNativeTexturePtr() != surfaceTexture.GetNativeTexturePtr())
                    {
                        material.mainTexture = surfaceTexture;
                    }

                    if (material.mainTexture == null)
                    {
                        material.mainTexture = surfaceTexture;
                    }

                    material.SetMatrix(videoMatrixPropertyId, videoMatrix);
                }
            }
        }

        /// <summary>
        /// Returns at the first RawImage found, so objects after it in the array are skipped;
        /// MeshRenderer objects are updated and the loop continues. The time elapsed since the call
        /// began is logged after each assignment.
        /// </summary>
        public void ApplyTextureToRenderingObject(Texture texture, GameObject[] renderingObjects)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            foreach (GameObject renderingObject in renderingObjects)
            {
                if (renderingObject != null)
                {
                    RawImage graphic = renderingObject.GetComponent<RawImage>();
                    if (graphic != null)
                    {
                        graphic.material.mainTexture = texture;
                        graphic.SetMaterialDirty();

                        UnityEngine.Debug.Log("GVRVideoPlayer: New texture applied on rawimage (ms) " + stopWatch.ElapsedMilliseconds);
                        stopWatch.Stop();
                        return;
                    }

                    MeshRenderer mr = renderingObject.GetComponent<MeshRenderer>();
                    if (mr != null && mr.material != null)
                    {
                        // Reading MeshRenderer.material gives this renderer its own material
                        // instance, so the texture change does not reach other renderers that
                        // shared the material.
                        mr.material.mainTexture = texture;
                    }

                    UnityEngine.Debug.Log("GVRVideoPlayer: New texture applied on meshrenderer (ms) " + stopWatch.ElapsedMilliseconds);
                    stopWatch.Stop();
                }
            }

            stopWatch.Stop();
        }

        /// <summary>
        /// Collects one material per object, preferring a RawImage's material over a
        /// MeshRenderer's. Null objects and objects with neither component are skipped, so the
        /// array can be shorter than the input.
        /// </summary>
        public Material[] GetScreenMaterials()
        {
            List<Material> materials = new List<Material>();

            foreach (GameObject renderingObject in videoRenderingObjects)
            {
                if (renderingObject == null)
                    continue;

                RawImage graphic = renderingObject.GetComponent<RawImage>();
                if (graphic != null)
                {
                    materials.Add(graphic.material);
                    continue;
                }

                MeshRenderer mr = renderingObject.GetComponent<MeshRenderer>();
                if (mr != null && mr.material != null)
                {
                    materials.Add(mr.material);
                    continue;
                }
            }

            return materials.ToArray();
        }

        /// <summary>
        /// Fills the matrix column by column, reading the array as column-major: elements 0 to 3
        /// become column 0, and elements 12 to 14 land in column 3, where Unity keeps translation.
        /// An identity array therefore yields Matrix4x4.identity. Throws for a null array or any
        /// length other than 16.
        /// </summary>
        public Matrix4x4 ConvertFloatArrayToMatrix(float[] floatArray)
        {
            Matrix4x4 matrix = new Matrix4x4();

            if (floatArray == null || floatArray.Length != 16)
            {
                throw new System.ArgumentException("floatArray must not be null and have a length of 16.");
            }

            matrix[0, 0] = floatArray[0]; matrix[1, 0] = floatArray[1]; matrix[2, 0] = floatArray[2]; matrix[3, 0] = floatArray[3];
            matrix[0, 1] = floatArray[4]; matrix[1, 1] = floatArray[5]; matrix[2, 1] = floatArray[6]; matrix[3, 1] = floatArray[7];
            matrix[0, 2] = floatArray[8]; matrix[1, 2] = floatArray[9]; matrix[2, 2] = floatArray[10]; matrix[3, 2] = floatArray[11];
            matrix[0, 3] = floatArray[12]; matrix[1, 3] = floatArray[13]; matrix[2, 3] = floatArray[14]; matrix[3, 3] = floatArray[15];

            return matrix;
        }

        #endregion Mono Implementation

        #endregion Class Implementation
    }
}
