/*
 * Shares whichever clip the enclosing stream item view is currently showing. On enable the button
 * reads the parent view's clip and listens for clip changes, and on disable it stops listening, so
 * currentClip follows the item as it is reused. A click builds a shareable item and asks Branch
 * for a short link for the clip. When a URL comes back, the URL is set on the item, the item goes
 * to ShareManager and a "shared" event is logged on the optional ClipLogModel. Failures are
 * logged, not thrown.
 */
using System;
using Welratra.Component.Share;
using UnityEngine;
using UnityEngine.UI;

namespace Welratra.UI
{
    public class UIShareButton : MonoBehaviour, IClipLogModelHolder
    {
        private const bool LogVerbose = false;
        public ClipLogModel ClipLogModel { get; set; }

        private Clip currentClip;

        private void Start()
        {
            // Start runs once per component lifetime while OnEnable runs on every activation, so
            // registering here adds the click listener only once.
            GetComponent<Button>().onClick.AddListener(OnClick);   // Called here since this component is activated/deactivated
        }

        private void OnEnable()
        {
            // A UIStreamItemView must exist among the parents here; without one parentStreamView
            // is null and the next line throws.
            UIStreamItemView parentStreamView = GetComponentInParent<UIStreamItemView>();
            currentClip = parentStreamView.Clip;
            parentStreamView.OnClipChanged.AddListener(OnClipChange);
        }

        private void OnDisable()
        {
            // The null-conditional lets disabling proceed when no parent view is found.
            GetComponentInParent<UIStreamItemView>()?.OnClipChanged.RemoveListener(OnClipChange);
        }

        private void OnClipChange(Clip c)
        {
            currentClip = c;
        }

        private void OnClick()
        {
            if (currentClip != null)
            {
                // The callback below captures this item and only gives it a URL once the link
                // arrives.
                ShareableItem item = ShareableItem.GetShareableClipItem(currentClip);

                try
                {
                    BranchUniversalObject buo = new BranchUniversalObject
                    {
                        contentIndexMode = BranchContentIndexMode.PRIVATE,
                        canonicalIdentifier = currentClip.id,
                        title = currentClip.title,
                        contentDescription = "My awesome piece of content!",
                        imageUrl = currentClip.thumbnailURL
                    };

                    BranchLinkProperties linkProperties = new BranchLinkProperties
                    {
                        feature = "sharing",
                    };

                    // If the callback runs after this call returns, exceptions thrown inside it
                    // are not caught by this try.
                    Branch.getShortURL(buo, linkProperties, (url, error) =>
                    {
                        if (error != null)
                            Debug.LogError("Branch.getShortURL failed: " + error);
                        // The error and the URL are checked separately, so when both are set the
                        // error is logged and the share still goes ahead.
                        if (url != null)
                        {
                            Debug.Log("Branch.getShortURL shared params: " + url);
                            item.SetURL(url);
                            ShareManager.Share(item);
                            ClipLogModel?.LogEvent("shared");
                        }
                        if (error == null && url == null)
                            Debug.LogWarning("It didn't work out! Both are null somehow.");
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("Share Failed: " + e.Message);
                }
            }
            else
            {
                LogFormattedMessage("Current clip is empty");
            }

        }

        private void LogFormattedMessage(string message, params object[] parameters)
        {
            // The message is used as a format string, so any braces in it are placeholders filled
            // from parameters.
            Debug.LogFormat("UIShareButton : \n " + message, parameters);
        }
    }
}
