/*
 * Sets the alignment of this object's Text component whenever the screen shape changes, using the
 * configured entry whose Shape matches the new shape. Shapes with no entry leave the alignment
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Framework.UI
{
    public class ScreenShapeBasedText : ScreenShapeBasedBase
    {
        [System.Serializable]
        public class TargetTextInfo : TargetInfo
        {           
            public TextAnchor Align;
        }

        [SerializeField]
        private TargetTextInfo[] m_Targets;

        protected override void OnShapeChange(ScreenShape.Shape shape)
        {
            if (LogVerbose)
            {
                Debug.Log("ScreenShapeBasedText: On Shape Change: " + shape + ", gameobject: " + gameObject.name);
            }

            // Array.Find returns the first match or null, so later entries for the same shape are
            // never used.
            var target = System.Array.Find(m_Targets, x =>
            {
                return x.Shape == shape;
            });

            if (target != null)
            {
                if (LogVerbose)
                {
                    Debug.Log("ScreenShapeBasedText: Found target for shape: " + shape + ", gameobject: " + gameObject.name);
                }
                var text = GetComponent<Text>();
                // Without a Text component on this GameObject, a matching entry has no effect.
                if (text != null)
                {
                    text.alignment = target.Align;
                }
            }
        }
    }
}
