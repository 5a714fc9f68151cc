/*
 * Shows the description held by the shared NativeUIModel: Start subscribes for changes and then
 * applies the current value at once, so text set before the view started still appears.
 */
using UnityEngine;
using Framework.UI;
using UnityEngine.UI;
using Framework.EventSystems;
using UnityEngine.EventSystems;
using Welratra.UI.Native;

namespace Welratra.UI.Control
{
    public class UIWelratraDialogBoxView : UIView
    {
        [SerializeField] Text m_Description;

        void Start()
        {
            SimpleSingleton<NativeUIModel>.Instance.onDescriptionChanged += OnDescriptionChanged;
            OnDescriptionChanged(SimpleSingleton<NativeUIModel>.Instance.description);
        }

        void OnDescriptionChanged(string description)
        {
            m_Description.text = description;
        }
    }
}
