/*
 * Moves this object under a different parent RectTransform whenever the screen shape changes. The
 * base class reports the shape, and the first entry in m_Targets whose Shape matches gives the
 * placeholder parent. The object is then reparented with its local values kept and its anchored
 * position reset to zero. If no entry matches, the object stays where it is.
 */
using System;
using UnityEngine;
using Framework.UI;

namespace Welratra.UI
{
    public class ScreenShapeBasedTransform2 : ScreenShapeBasedBase
    {
        [Serializable]
        public class TargetRectInfo
        {
            public RectTransform PlaceHolderParent;
            public ScreenShape.Shape Shape;
        }

        /// <summary>
        /// Pairs each screen shape with the placeholder parent used for it. If a shape appears
        /// twice, only the first pair is used.
        /// </summary>
        [SerializeField] private TargetRectInfo[] m_Targets;

        protected override void OnShapeChange(ScreenShape.Shape shape)
        {
            if (LogVerbose)
            {
                Debug.Log($"ScreenShapeBasedTransform: On Shape Change: {shape}, gameobject: {gameObject.name}");
            }

            TargetRectInfo targetRectInfo = Array.Find(m_Targets, x => x.Shape == shape);
            if (targetRectInfo != null)
            {
                if (LogVerbose)
                {
                    Debug.Log($"ScreenShapeBasedTransform: Found transform shape: {shape}, gameobject: {gameObject.name}");
                }
                // Passing false keeps the local position, rotation and scale instead of the world
                // ones. Zeroing anchoredPosition then lines the object up with the placeholder's
                // anchors.
                transform.SetParent(targetRectInfo.PlaceHolderParent, false);
                RectTransform rectTransform = GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    rectTransform.anchoredPosition = Vector2.zero;
                }
            }
        }
    }
}
