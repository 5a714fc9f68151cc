/*
 * The build's loaded font set, as plain fonts and as SDF font assets.
 */
using System;
using TMPro;
using UnityEngine;

namespace Welratra.FontData
{
    [Serializable]
    public class FontContainer
    {
        public Font lightFont;
        public Font regularFont;
        public Font boldFont;

        public TMP_FontAsset lightSDFFont;
        public TMP_FontAsset regularSDFFont;
        public TMP_FontAsset boldSDFFont;
    }
}
