/*
 * Raises InFieldOfView whenever a UI element's on-screen state changes, comparing its screen
 * rectangle with the screen bounds once per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class InView : MonoBehaviour
{
    [System.Serializable]
    public class InViewEvent : UnityEngine.Events.UnityEvent<bool> { }

    public InViewEvent InFieldOfView;

    bool m_prev_state;
    // Update is called once per frame
    void Update()
    {
        // Fires only on a change. m_prev_state starts false, so an element visible on the first
        // frame fires true once.
        if (m_prev_state == IsInFOV()) {
            return;
        }
        m_prev_state = IsInFOV();
        Debug.Log("InView: " + m_prev_state + " Object: "+ name);
        InFieldOfView?.Invoke(m_prev_state);
    }

    bool IsInFOV()
    {
        RectTransform rt = GetComponent<RectTransform>();
        Vector2 screen_dim = new Vector2(Screen.width, Screen.height);
        Vector2 screen_pos = Vector2.zero;
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main, rt.position);
        return doOverlap(screen_pos, screen_dim, pos, rt.sizeDelta);
    }

    /// <summary>
    /// Axis-aligned overlap test on rectangles given by corner and size, where touching edges count
    /// as overlapping. For example, a at x 0..100 and b at x 100..150 overlap because 100 &lt; 100
    /// is false.
    /// </summary>
    bool doOverlap(Vector2 a_screen_pos, Vector2 a_screen_dim, Vector2 b_screen_pos, Vector2 b_screen_dim)
    {
        if (a_screen_pos.x + a_screen_dim.x < b_screen_pos.x || b_screen_pos.x + b_screen_dim.x < a_screen_pos.x)
        {
            return false;
        }
        if (a_screen_pos.y + a_screen_dim.y < b_screen_pos.y || b_screen_pos.y + b_screen_dim.y < a_screen_pos.y)
        {
            return false;
        }
        return true;
    }
}
