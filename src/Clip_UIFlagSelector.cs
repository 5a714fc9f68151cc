/*
 * Maps a flag's horizontal position in one of two strip textures to a texture plus the UV scale
 * and offset that crop it. UIFlagIcon applies the result to its material.
 */
using Newtonsoft.Json;
using Welratra.FontData;
using UnityEngine;
using UnityEngine.UI;

public class FlagUtility : Singleton<FlagUtility>
{
    public Texture2D flag1, flag2;

    float textureThreshold = 5616;
    float textureThreshold2 = 5644;
    float height = 30;
    public FlagDisplayMeta GetDisplayMeta(flag flag)
    {
        var d = new FlagDisplayMeta();

        bool isFlag1 = false;
        // Positions below textureThreshold come from flag1. Others come from flag2, with the
        // offset taken from pos minus textureThreshold.
        if (flag.pos < textureThreshold)
        {
            isFlag1 = true;
        }
        d.texture = isFlag1 ? flag1 : flag2;
        d.textureScale = new Vector2(flag.width / (isFlag1 ? textureThreshold : textureThreshold2), flag.height / height);
        d.textureOffset = new Vector2((isFlag1 ? flag.pos : flag.pos - textureThreshold)/ (isFlag1 ? textureThreshold : textureThreshold2), 1-flag.height / height);
        return d;
    }
}

public class FlagDisplayMeta
{
    public Texture2D texture;
    public Vector2 textureScale;
    public Vector2 textureOffset;
}
