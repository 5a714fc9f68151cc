/*
 * A UI animator: fades its CanvasGroup to a target alpha and reports the target when it gets there, once, to what
 * listened for that fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Framework.Animate
{
    public class AnimateBase : MonoBehaviour
    {
        [SerializeField]
        protected float m_Duration = 0.25f;

        public UnityAction<float> OnComplete;

        private DG.Tweening.Tween m_Running;

        public virtual void Tween(float target)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = gameObject.AddComponent<CanvasGroup>();
            }
            m_Running?.Kill();
            m_Running = DOTween.To(() => group.alpha, a => group.alpha = a, target, m_Duration).SetTarget(group).OnComplete(() =>
            {
                m_Running = null;
                UnityAction<float> complete = OnComplete;
                OnComplete = null;
                complete?.Invoke(target);
            });
        }
    }
}
