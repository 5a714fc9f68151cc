/*
 * Polls the shared ScreenShape instance every frame and calls OnShapeChange whenever its Current
 * value differs from the last one seen. Subclasses override that hook, and TargetInfo pairs a
 * shape with the settings they look up.
 */
using UnityEngine;

namespace Framework.UI
{
    public class ScreenShapeBasedBase : MonoBehaviour
    {
        /// <summary>
        /// Starts as UNDEFINED, so the first frame with an instance fires OnShapeChange unless
        /// Current is also UNDEFINED.
        /// </summary>
        private ScreenShape.Shape m_prev_shape = ScreenShape.Shape.UNDEFINED;

        [SerializeField]
        protected bool LogVerbose = false;

        protected virtual void Update()
        {
            if (ScreenShape.Instance != null)
            {
                if (m_prev_shape != ScreenShape.Instance.Current)
                {
                    m_prev_shape = ScreenShape.Instance.Current;
                    OnShapeChange(m_prev_shape);
                }
            }
        }
        protected virtual void OnShapeChange(ScreenShape.Shape shape)
        {

        }
    }

    [System.Serializable]
    public class TargetInfo
    {      
        public ScreenShape.Shape Shape;
    }
}
