/*
 * A test scene helper that adds each UITunableItemView in m_Items to the assigned tunable view
 * once at Start, in array order.
 */
using UnityEngine;
using Framework.UI;

public class UITestBenchUITunableView : MonoBehaviour
{
    [SerializeField] private Framework.UI.UITunableView m_View;
    [SerializeField] private UITunableItemView[]        m_Items;

	private void Start ()
    {
        foreach(var item in m_Items)
        {
            m_View.Add(item);
        }
	}
}
