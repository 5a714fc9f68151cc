/*
 * Shows the bell image. On Start it registers for the UIURLImage ready event and loads a fixed
 * remote image; when the image is ready, it enables the RawImage, assigns the texture and resizes
 * it to the texture's native pixel size.
 */
using Framework.EventSystems;
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using Norvanor.UI;

namespace Welratra.UI.SignUp
{
    public class UIWelratraNotificationView : UIView
    {
        [SerializeField] private UIURLImage m_Bell;

        private void Start()
        {
            m_Bell.OnImageReady += OnImageReady;
            m_Bell.LoadImage(_url, null, false);
        }

        private void OnImageReady(Texture2D texture)
        {
            var img = m_Bell.GetComponent<RawImage>();
            img.enabled = true;
            img.texture = texture;
            img.SetNativeSize();
        }

        private string _url = "https://assets.example/signup_assets/Notifications.png";
    }
}
