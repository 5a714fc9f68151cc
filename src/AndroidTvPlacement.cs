/*
 * On Android or Fire TV devices, disables an optional screen-shape component and moves this UI
 * element under a chosen parent. On any other device the component removes itself and changes
 * nothing.
 */
using Framework.UI;
using UnityEngine;

public class AndroidTvPlacement : MonoBehaviour
{
  [SerializeField]
  private ScreenShapeBasedBase m_ScreenShapeToIgnore;

  [SerializeField]
  private RectTransform m_TargetParentTransform;

  private void Awake()
  {
    if (AndroidTvChecker.IsAndroidOrFireTv() == false)
    {
      Destroy(this);
      return;
    }

    if (m_ScreenShapeToIgnore != null)
      m_ScreenShapeToIgnore.enabled = false;

    ParentToTargetTransform(m_TargetParentTransform, transform as RectTransform);
  }

  private void ParentToTargetTransform(RectTransform parentTransform, RectTransform child)
  {
    // Passing false keeps the element's local values rather than its world position, so the resets
    // below apply relative to the new parent.
    child.SetParent(parentTransform, false);
    child.anchoredPosition = Vector2.zero;
    child.localScale = Vector3.one;
  }
}
