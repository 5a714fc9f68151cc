/*
 * Shows backend error text: it subscribes to the shared BackendErrorModel in Awake and copies each
 * title and description pair into its two Text fields.
 */
using Framework.UI;
using Norvanor.UI;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Framework.EventSystems;
using UnityEngine.EventSystems;

namespace Welratra.UI.BackendError
{
    public class UIWelratraErrorView : UIView
    {
        [SerializeField] Text m_Title;
        [SerializeField] Text m_Description;

        public override void Awake()
        {
            base.Awake();
            SimpleSingleton<BackendErrorModel>.Instance.onErrorStateChanged += OnErrorStateChanged;
        }

        void OnDestroy()
        {
            // Without this removal the singleton would keep a delegate pointing at a destroyed
            // view.
            SimpleSingleton<BackendErrorModel>.Instance.onErrorStateChanged -= OnErrorStateChanged;
        }

        void OnErrorStateChanged(BackendErrorModel.ErrorString error)
        {
            m_Title.text = error.title;
            m_Description.text = error.description;
        }
    }
}
