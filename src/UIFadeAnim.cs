/*
 * Animates a CanvasGroup's alpha toward 0 or 1 at 4 units per second, so a full fade takes 0.25 s.
 * The component enables itself to run and disables itself once the target is reached.
 */
using UnityEngine;

public class UIFadeAnim : MonoBehaviour
{
  public CanvasGroup UICanvas;

  private float m_rate = 4f;

  private float m_to = 1f, m_dir = 1f;
  private float m_max = 1f, m_min = 0f;

  public void DoFadeAnim(bool fadeOut)
  {
    m_to = fadeOut ? 0 : 1;
    var val = UICanvas.alpha;
    m_dir = Mathf.Sign(m_to - val);
    m_min = (m_dir == 1f) ? val : m_to;
    m_max = (m_dir == 1f) ? m_to : val;
    enabled = true;
  }

  public float Value
  {
    get { return UICanvas.alpha; }
    set { UICanvas.alpha = value; }
  }

  private void Update()
  {
    if (Value != m_to)
    {
      Value = (Value + m_rate * m_dir * Time.deltaTime);
      // Clamping between the start value and the target lands exactly on the target, which lets
      // the equality check end the fade.
      Value = Mathf.Clamp(UICanvas.alpha, m_min, m_max);
    }
    else
    {
      enabled = false;
    }
  }
}
