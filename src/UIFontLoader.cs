/*
 * Swaps this Text's font for the matching light, regular or bold font from FontLoader, choosing
 * which from the name of the font it starts with.
 */
using UnityEngine;
using Welratra.FontData;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UIFontLoader : MonoBehaviour
{
    [SerializeField] private FontType m_Type;
    
    private Text _text;

    private void Start()
    {
        _text = GetComponent<Text>();
        // Overwrites the serialized m_Type, so the Inspector value is replaced by whatever the
        // font name yields.
        m_Type = FontLoader.GetFontType(_text.font.name);

        SetFont(FontLoader.GetFonts());
    }

    private void SetFont(FontContainer fontContainer)
    {
        // All three fonts must be present; otherwise it logs an error and leaves the font as it
        // is.
        if (fontContainer.lightFont == null)
        {
            Debug.LogError("Light font not found");
            return;
        }
        
        if (fontContainer.regularFont == null)
        {
            Debug.LogError("Regular font not found");
            return;
        }
           
        if (fontContainer.boldFont == null)
        {
            Debug.LogError("Bold font not found");
            return;
        }

        // Any other FontType value leaves the font unchanged.
        switch (m_Type)
        {
            case FontType.Light:
                _text.font = fontContainer.lightFont;
                break;
            case FontType.Regular:
                _text.font = fontContainer.regularFont;
                break;
            case FontType.Bold:
                _text.font = fontContainer.boldFont;
                break;
        }
    }
}
