/*
 * Loads the build's fonts by name from Resources/Fonts ("<name>" and its SDF asset "<name> SDF"),
 * and tells which weight a font is by its name.
 */
using TMPro;
using UnityEngine;

namespace Welratra.FontData
{
    public static class FontLoader
    {
        /// <summary>
        /// Path inside Resources, so a font named X is loaded from Fonts/X and its SDF asset from
        /// Fonts/X SDF.
        /// </summary>
        private const string FONT_FOLDER = "Fonts/";
        private const string SDF_SUFFIX = " SDF";

        public static FontContainer LoadFont(string light, string regular, string bold)
        {
            // Resources.Load gives null for a name it cannot find, so a missing font leaves that
            // field null instead of failing.
            return new FontContainer
            {
                lightFont = Resources.Load<Font>(FONT_FOLDER + light),
                regularFont = Resources.Load<Font>(FONT_FOLDER + regular),
                boldFont = Resources.Load<Font>(FONT_FOLDER + bold),
                lightSDFFont = Resources.Load<TMP_FontAsset>(FONT_FOLDER + light + SDF_SUFFIX),
                regularSDFFont = Resources.Load<TMP_FontAsset>(FONT_FOLDER + regular + SDF_SUFFIX),
                boldSDFFont = Resources.Load<TMP_FontAsset>(FONT_FOLDER + bold + SDF_SUFFIX)
            };
        }

        public static FontContainer GetFonts()
        {
            // Returns the container held by the system config; LoadFont is not called here.
            return SystemConfigHolder.config.fontContainer;
        }

        public static FontType GetFontType(string fontName)
        {
            BuildConfig buildConfig = SystemConfigHolder.config.buildConfig;
            // Prefix match, with Light tested first: with light name A and bold name A-Bold, a
            // font called A-Bold counts as Light. A name that matches neither counts as Regular.
            if (fontName.StartsWith(buildConfig.fontLight))
            {
                return FontType.Light;
            }
            if (fontName.StartsWith(buildConfig.fontBold))
            {
                return FontType.Bold;
            }
            return FontType.Regular;
        }
    }
}
