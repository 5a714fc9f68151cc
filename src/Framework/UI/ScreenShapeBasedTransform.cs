/*
 * Moves this object under a placeholder parent chosen per screen shape, then resets its
 * RectTransform to sit inside that parent. The first entry matching the new shape wins, and shapes
 * with no entry leave the object where it is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Framework.UI
{
    public class ScreenShapeBasedTransform : ScreenShapeBasedBase
    {
        [System.Serializable]
        public class TargetRectInfo
        {
            public RectTransform PlaceHolderParent;
            public ScreenShape.Shape Shape;
        }

        [SerializeField]
        private TargetRectInfo[] m_Targets;

        protected override void OnShapeChange(ScreenShape.Shape shape)
        {
            if (LogVerbose)
            {
                Debug.Log("ScreenShapeBasedTransform: On Shape Change: " + shape + ", gameobject: " + gameObject.name);
            }

            var target = System.Array.Find(m_Targets, x =>
            {
                return x.Shape == shape;
            });

            if (target != null)
            {
                if (LogVerbose)
                {
                    Debug.Log("ScreenShapeBasedTransform: Found transform shape: " + shape + ", gameobject: " + gameObject.name);
                }
                // Assigning transform.parent keeps the world position, which is why the rect
                // values are reset right after.
                transform.parent = target.PlaceHolderParent;
                var rt = GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.anchoredPosition = Vector2.zero;
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    // Zero offsetMin and offsetMax put the rect's edges on its anchors, so it
                    // fills the placeholder only if the anchors already stretch; the anchors are
                    // not changed here.
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;
                }
            }
        }
    }
}
