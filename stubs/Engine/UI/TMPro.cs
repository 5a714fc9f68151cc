// Stand-in for TextMesh Pro (TMPro): TMP_Text/TextMeshProUGUI, TMP_FontAsset and TMP_InputField, for the .NET build.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : StandInTextInput { }
}
