/*
 * Input field view that shows or hides its cross by toggling the cross object's Image component,
 * logging a warning with the object's name when no cross is assigned.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI
{

    [RequireComponent(typeof(InputField))]
    public class UIWelratraInputFieldView : UIView
    {
        [SerializeField] GameObject m_Cross;

        public void SetCrossState(bool state)
        {
            if (m_Cross != null)
            {
                m_Cross.GetComponent<Image>().enabled = state;
            }
            else
            {
                Debug.LogWarning("No cross assigned to inputfield: " + name);
            }
        }
    }
}
