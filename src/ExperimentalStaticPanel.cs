/*
 * Keeps a panel in its starting position while a scroll view moves. Each scroll update reads the
 * basis panel's world y, and once that value passes a threshold, the code shifts the panel down by
 * the amount it went over.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExperimentalStaticPanel : MonoBehaviour
{
    [Header("Links")] [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform semiStaticPanel;
    [SerializeField] private RectTransform semiStaticBasisPanel;

    private float initialY;

    private async void Start()
    {
        // Captures the panel's resting height once. Every later position is computed from this
        // value.
        this.initialY = this.semiStaticPanel.localPosition.y;
        this.scrollRect.onValueChanged.AddListener(OnScrollRectPositionUpdate);
    }

    private void OnScrollRectPositionUpdate(Vector2 newPosition)
    {
        Vector2 pos = this.semiStaticPanel.localPosition;

        // For example, with initialY 100 and the basis at y 1900, delta is 1900 - 1920 + 100 = 80,
        // so pos.y becomes 20. At y 1700, delta is -120 and pos.y stays at 100.
        float delta = this.semiStaticBasisPanel.position.y - 1920 + this.initialY;

        if (delta > 0)
        {
            pos.y = this.initialY - delta;
        }
        else
        {
            pos.y = this.initialY;
        }

        semiStaticPanel.localPosition = pos;
    }
}
