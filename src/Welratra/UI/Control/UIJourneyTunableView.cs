/*
 * The wheel tuner: its channels around a wheel, the current one on top.
 */
using Framework.UI;
using UnityEngine;

namespace Welratra.UI.Control
{
    public class UIJourneyTunableView : UITunableView
    {
        [SerializeField]
        private float m_Radius = 400f;

        protected override void Layout(float value)
        {
            for (int i = 0; i < Count; i++)
            {
                Transform item = GetChildRoot().GetChild(i);
                float angle = (i - value) * m_ItemSize / m_Radius;
                item.localPosition = new Vector3(Mathf.Sin(angle) * m_Radius, Mathf.Cos(angle) * m_Radius, 0f);
            }
        }
    }
}
