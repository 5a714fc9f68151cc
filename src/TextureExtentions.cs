/*
 * Wraps a texture's native handle as an RGB24 Texture2D of the same size, without mipmaps and in
 * non-linear colour space.
 */
using UnityEngine;

public static class TextureExtentions
{
    public static Texture2D ToTexture2D(this Texture texture)
    {
        return Texture2D.CreateExternalTexture(
            texture.width,
            texture.height,
            TextureFormat.RGB24,
            false, 
            false,
            texture.GetNativeTexturePtr());
    }
}
