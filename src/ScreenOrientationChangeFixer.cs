/*
 * Reapplies a RectTransform layout each time this element's dimensions change, choosing landscape
 * or portrait from the main camera's pixel aspect ratio. Each serialized entry pairs an
 * orientation with a template RectTransform. The template's anchors, position, size, pivot and
 * rotation are copied onto this element. When no entry matches, the layout captured on the first
 * fix is restored instead.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScreenOrientationChangeFixer : UIBehaviour
{
  [Serializable]
  public class TargetRectInfo
  {
    public RectTransform TargetRectTransform;
    public ScreenOrientation TargetScreenOrientation;
  }

  public class RectTransformInfo
  {
    public Vector2 AnchorMin;
    public Vector2 AnchorMax;
    public Vector2 AnchorPos;
    public Vector2 SizeDelta;

    public Vector2 Pivot;
    public Quaternion Rotation;

    public RectTransformInfo(RectTransform rectTransform)
    {
      AnchorMin = rectTransform.anchorMin;
      AnchorMax = rectTransform.anchorMax;
      AnchorPos = rectTransform.anchoredPosition;
      SizeDelta = rectTransform.sizeDelta;
      Pivot = rectTransform.pivot;
      Rotation = rectTransform.localRotation;
    }

    public static void ApplyRectTransform(RectTransform src, RectTransform dst)
    {
      dst.anchorMax = src.anchorMax;
      dst.anchorMin = src.anchorMin;
      dst.anchoredPosition = src.anchoredPosition;
      dst.sizeDelta = src.sizeDelta;
      dst.pivot = src.pivot;
      dst.localRotation = src.localRotation;
      // Forces an immediate recalculation so that the new layout is in effect before anything
      // reads it later.
      dst.ForceUpdateRectTransforms();
    }

    public void Apply(RectTransform dst)
    {
      dst.anchorMax = AnchorMax;
      dst.anchorMin = AnchorMin;
      dst.anchoredPosition = AnchorPos;
      dst.sizeDelta = SizeDelta;
      dst.pivot = Pivot;
      dst.localRotation = Rotation;
      dst.ForceUpdateRectTransforms();
    }
  }

  [SerializeField]
  protected TargetRectInfo[] m_TargetRectInfoArr;

  protected RectTransformInfo _defaultRectTransform;

  protected void FixRectTransform()
  {
    // The snapshot is taken on the first call, before any template is copied, so it holds the
    // element's own layout for the fallback branch.
    if (_defaultRectTransform == null)
      _defaultRectTransform = new RectTransformInfo(transform as RectTransform);

    var orientation = Screen.orientation;
    // The value read from Screen.orientation is overwritten. For example, a 1920x1080 camera gives
    // 1.78, which is above 1, so LandscapeLeft; a 1080x1920 or square view gives Portrait. Only
    // entries set to those two orientations can ever match.
    orientation = Camera.main.pixelWidth / (float)Camera.main.pixelHeight > 1f ?
      ScreenOrientation.LandscapeLeft
      : ScreenOrientation.Portrait;


    Debug.Log("Current screen orientation: " + orientation);
    // The first entry with a matching orientation wins.
    var target = Array.Find(m_TargetRectInfoArr, x => x.TargetScreenOrientation == orientation);
    Debug.Log("Found target transform " + target);

    if (target != null)
    {
      RectTransformInfo.ApplyRectTransform(target.TargetRectTransform, transform as RectTransform);
    }
    else
    {
      _defaultRectTransform.Apply(transform as RectTransform);
    }
  }

  protected override void OnRectTransformDimensionsChange()
  {
    Debug.Log("RectTransformDimensionsChange for " + name);
    FixRectTransform();
  }
}
