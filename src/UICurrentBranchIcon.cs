using UnityEngine;
using Norvanor.UI;
using UnityEngine.UI;
using Welratra.Model.Stream;

public class UICurrentBranchIcon : UIURLImage
{
  private RawImage m_RawImage;

  private void Start()
  {
    gameObject.SetActive(false);

    m_RawImage = GetComponent<RawImage>();

    OnImageReady += OnImageFetched;

    StreamModel streamModel = Singleton<SessionManager>.Instance.CurrentSession.Stream;
    streamModel.streamDidBranch += SetBranch;
  }

  private void OnDestroy()
  {
    StreamModel streamModel = Singleton<SessionManager>.Instance.CurrentSession.Stream;
    streamModel.streamDidBranch -= SetBranch;
  }

  public void SetBranch(Tunable? tunable)
  {
    //active only when the branch action has image
    gameObject.SetActive(false);

    LoadImage(tunable?.icon, $"branch/{tunable?.branchId}", false);
    Debug.Log(tunable?.icon);
  }

  private void OnImageFetched(Texture2D image)
  {
    if (image == null)
      return;

    //active only when the branch action has image
    gameObject.SetActive(true);

    m_RawImage.texture = image;

    // Set the branch icon with the correct image ratio
    var ratio = (float)image.width / image.height;
    Vector2 result;

    if (ratio < 1)
    {
      // height is larger than width
      result = new Vector2(100 * ratio, 100);
    }
    else
    {
      // width is larger than height
      result = new Vector2(100, 100 / ratio);
    }

    GetComponent<RectTransform>().sizeDelta = result;
  }
}
