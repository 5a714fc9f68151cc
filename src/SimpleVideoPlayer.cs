/*
 * Plays a single URL on the attached RawImage, using a player and a material instance taken from
 * VideoPlayerUtils. Init runs once, from Start or from the first OnEnable, whichever comes first.
 * When m_PlayOnEnable is set and a URL exists, OnEnable prepares, sets the repeat mode and plays.
 * OnDisable stops the player and clears the texture, and Update hands this object to the player
 * for rendering once its texture is ready.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.Controllers.Managers;
using Norvanor.Player;

public class SimpleVideoPlayer : MonoBehaviour
{



    [SerializeField]
    private string m_Url = "";


    IPlayer player;

    [SerializeField] private bool m_PlayOnEnable;
    [SerializeField] private RepeatMode m_RepeatMode;


    private bool IsMaterialSet;

    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so Init usually runs from OnEnable. The null check stops
    /// a second player or material from being created.
    /// </summary>
    private void Init()
    {
        if (player != null)
        {
            return;
        }

        player = VideoPlayerUtils.Instance.NewPlayerInstance;
        GetComponent<RawImage>().material = VideoPlayerUtils.Instance.NewVideoMaterialInstance;
    }

    public void SetVideoURL(string url)
    {
        // A new URL takes effect only at the next OnEnable.
        m_Url = url;
    }

    void OnEnable()
    {
        if (player == null)
        {
            Init();
        }

        Debug.Log("OnEnable");

        if (m_PlayOnEnable && !string.IsNullOrEmpty(m_Url))
        {
            player?.Prepare(m_Url, System.IO.Path.GetFileName(m_Url), -1, -1);
            player?.SetRepeatMode(m_RepeatMode);
            player?.Play();
            IsMaterialSet = false;
        }
    }

    void OnDisable()
    {
        player?.Stop();
        GetComponent<RawImage>().material.mainTexture = null;
    }

    // Update is called once per frame
    void Update()
    {
        // IsMaterialSet limits the hand-off to once per start in OnEnable, and OnEnable resets it
        // so a replay assigns the rendering object again.
        if (player != null && player.IsTextureReady && IsMaterialSet == false)
        {
            player.VideoRenderingObjects = new[] { gameObject };
            IsMaterialSet = true;
        }
    }





}
