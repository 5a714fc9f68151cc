/*
 * Reports a RectTransform's height, and raises OnHeightChange with the new height whenever Unity
 * signals that its dimensions changed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ContentSizeFitterHelper : UIBehaviour
{
    /// <summary>
    /// Falls back to 0 when no RectTransform is linked.
    /// </summary>
    public float Height => rectTransform ? rectTransform.rect.height : 0f;

    [Header("Links")]
    [SerializeField] private RectTransform rectTransform;

    public Action<float> OnHeightChange;

    /// <summary>
    /// Removes each subscribed handler one at a time, and returns at once when none are subscribed.
    /// </summary>
    public void ClearInvocationList()
    {
        if (OnHeightChange == null) return;

        var removeTheseHandlers = OnHeightChange.GetInvocationList();

        for (int i=0; i<removeTheseHandlers.Length; ++i)
            OnHeightChange -= (Action<float>)removeTheseHandlers[i];
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        OnHeightChange?.Invoke(rectTransform.rect.height);
    }
}
