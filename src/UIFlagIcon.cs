/*
 * Sizes this Image to a flag's aspect ratio and crops the flag textures through a fresh material,
 * using FlagUtility for texture, scale and offset.
 */
using UnityEngine;
using UnityEngine.UI;
using Welratra.FontData;

public class UIFlagIcon : MonoBehaviour
{
    private Material material;
    public float ImageWidth = 70f;
    public void SetFlag(flag flag)
    {
        material = new Material(Shader.Find("UI/Unlit/Transparent"));
        gameObject.GetComponent<Image>().material = material;

        float ratio = (float)flag.width / flag.height;
        // Width stays at ImageWidth; for example, a 30x20 flag at width 70 gives a height of about
        // 46.7.
        GetComponent<RectTransform>().sizeDelta = new Vector2(ImageWidth, ImageWidth / ratio);
    
        FlagDisplayMeta meta = Singleton<FlagUtility>.Instance.GetDisplayMeta(flag);

        material.mainTexture = meta.texture;
        material.SetTextureScale("_MainTex", meta.textureScale);
        material.SetTextureOffset("_MainTex", meta.textureOffset);
        gameObject.GetComponent<Image>().SetMaterialDirty();
    }
}
