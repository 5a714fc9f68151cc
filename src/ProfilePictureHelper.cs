/*
 * Renders a picked or captured photo through a dedicated camera into a new Texture2D. The RawImage
 * is resized to the photo's aspect, reset, and rotated for camera images reporting a 90 or 270
 * orientation. The camera then renders into its target texture, whose pixels are copied out.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfilePictureHelper : Singleton<ProfilePictureHelper>
{
    [SerializeField] private RawImage m_RawImage;
    [SerializeField] private Camera m_Camera;

    public Texture2D SetTextureScaleAndRotation(Texture2D texture, NativeCamera.ImageOrientation imageOrientation, bool isCamera)
    {
        //Setting the raw image
        float ratio = (float)texture.width / (float)texture.height;

        int width = 800;// set this to width of the picture
        // Height follows the aspect ratio; for example, a 1600x1200 image gives ratio 1.333 and
        // height 600.
        int height = (int)(width / ratio);

        m_RawImage.rectTransform.sizeDelta = new Vector2(width, height);
        m_RawImage.texture = texture;
        // Reset so that scale and rotation from a previous call do not carry over.
        m_RawImage.transform.localScale = Vector3.one;
        m_RawImage.transform.rotation = Quaternion.identity;

        if (isCamera)
        {
            var o = m_RawImage.transform.rotation;
            Quaternion q = Quaternion.identity;
            if (imageOrientation == NativeCamera.ImageOrientation.Rotate90)
            {
                q = Quaternion.Euler(o.x, o.y, -90f);
                m_RawImage.transform.localScale = new Vector3(1f, 1f, -1f);
            }

            if (imageOrientation == NativeCamera.ImageOrientation.Rotate270)
            {
                q = Quaternion.Euler(o.x, o.y, 90f);
                m_RawImage.transform.localScale = new Vector3(1f, -1f, 1f);
            }
            m_RawImage.transform.rotation = q;
        }

        // ReadPixels reads from the active RenderTexture, so the camera target is made active here
        // and the previous one is restored afterwards.
        RenderTexture activeRenderTexture = RenderTexture.active;
        RenderTexture.active = m_Camera.targetTexture;

        m_Camera.Render();

        Texture2D Image = new Texture2D(m_Camera.targetTexture.width, m_Camera.targetTexture.height);
        Image.ReadPixels(new Rect(0, 0, m_Camera.targetTexture.width, m_Camera.targetTexture.height), 0, 0);
        Image.Apply();

        RenderTexture.active = activeRenderTexture; //reset the active RenderTexture

        return Image;
    }
}
