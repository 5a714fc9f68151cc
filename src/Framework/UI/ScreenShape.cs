/*
 * The screen's shape from its size: small, tall (portrait) or wide (landscape); OnChange tells when it changes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Framework.UI
{
    public class ScreenShape : Singleton<ScreenShape>
    {
        public enum Shape
        {
            UNDEFINED = 0,
            Small,
            Tall,
            Wide
        }

        [Tooltip("A screen whose shorter side is below this many pixels is small")]
        [SerializeField]
        private int m_SmallSize = 480;

        public UnityAction<Shape> OnChange;

        private Shape m_Last = Shape.UNDEFINED;

        public Shape Current
        {
            get
            {
                int width = Screen.width;
                int height = Screen.height;
                // A zero or negative size gives UNDEFINED.
                if (width <= 0 || height <= 0)
                {
                    return Shape.UNDEFINED;
                }
                // The shorter side decides smallness whatever the orientation: 400x800 is Small,
                // 1920x1080 is Wide, 1080x1920 is Tall, and a square counts as Wide.
                if (System.Math.Min(width, height) < m_SmallSize)
                {
                    return Shape.Small;
                }
                return height > width ? Shape.Tall : Shape.Wide;
            }
        }

        private void Awake()
        {
            // Taking the shape at Awake keeps the first Update from reporting the starting shape
            // as a change.
            m_Last = Current;
        }

        private void Update()
        {
            // Polled every frame. Only a change of shape, not of size, fires OnChange.
            Shape shape = Current;
            if (shape != m_Last)
            {
                m_Last = shape;
                OnChange?.Invoke(shape);
            }
        }
    }
}
