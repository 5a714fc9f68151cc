/*
 * TextMeshPro counterpart of UIFontLoader: replaces this text's font asset with the light, regular
 * or bold SDF font from FontLoader, chosen from the current font's name.
 */
using UnityEngine;
using Welratra.FontData;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UISDFFontLoader : MonoBehaviour
{
    [SerializeField] private FontType m_Type;

    private TextMeshProUGUI _text;

    private void Start()
    {
        _text = GetComponent<TextMeshProUGUI>();
        // Replaces the serialized m_Type with the type read from the font name.
        m_Type = FontLoader.GetFontType(_text.font.name);

        SetFont(FontLoader.GetFonts());
    }

    private void SetFont(FontContainer fontContainer)
    {
        // Requires all three SDF fonts; if any is missing, it logs an error and keeps the current
        // font.
        if (fontContainer.lightSDFFont == null)
        {
            Debug.LogError("Light font not found");
            return;
        }

        if (fontContainer.regularSDFFont == null)
        {
            Debug.LogError("Regular font not found");
            return;
        }

        if (fontContainer.boldSDFFont == null)
        {
            Debug.LogError("Bold font not found");
            return;
        }

        // Other FontType values leave the font as it is.
        switch (m_Type)
        {
            case FontType.Light:
                _text.font = fontContainer.lightSDFFont;
                break;
            case FontType.Regular:
                _text.font = fontContainer.regularSDFFont;
                break;
            case FontType.Bold:
                _text.font = fontContainer.boldSDFFont;
                break;
        }
    }
}
