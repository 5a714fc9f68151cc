/*
 * Fills the home screen's feed list with the user's liked clips. Start asks the UserManager
 * singleton for the clips, and its callback stores them and calls BindView. BindView points the
 * ListView at the stored array, and BindFeedItem reads that same array for each row. Each bound
 * row starts a coroutine that downloads its thumbnail.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Framework.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

public class UIVivaHomeView : UIView
{
    [Header("Parameters")]
    [SerializeField]
    private bool isStopped;
    
    [Header("Links")]
    [SerializeField]
    private UIDocument rootDocument;
    
    [Space]
    [SerializeField]
    private VisualTreeAsset storyItem;
    
    [SerializeField]
    private VisualTreeAsset feedItem;

    private Clip[] clips;

    private async void Start()
    {
        // Finds the document's root container by its class name and stretches it to fill the
        // available space.
        rootDocument.rootVisualElement.Q<TemplateContainer>(null, "unity-ui-document__root").style.flexGrow = 1f;
        
        // The liked videos load only when isStopped is true, and only after a two-second wait.
        if (isStopped)
        {
            await Task.Delay(2000);

            Singleton<UserManager>.Instance.FetchLikedVideos(clips =>
            {
                this.clips = clips;
                BindView();
            });
        }
    }

    private void BindView()
    {
        ListView feedListView = rootDocument.rootVisualElement.Q<ListView>("listView-feed");
        
        if (feedListView != null)
        {
            feedListView.selectionType = UnityEngine.UIElements.SelectionType.None;
            // The ??= operator keeps any handler that is already set, so calling BindView again
            // does not replace them.
            feedListView.makeItem ??= MakeFeedItem;
            feedListView.bindItem ??= BindFeedItem;
            // The rows index into this same clips field, so itemsSource and clips must point to
            // one array.
            feedListView.itemsSource = clips;
            feedListView.Refresh();
        }
    }

    private VisualElement MakeFeedItem()
    {
        return feedItem.Instantiate();
    }
    
    private void BindFeedItem(VisualElement element, int index)
    {
        Clip clip = clips[index];
        
        // Publisher is nullable, and "<>" appears when it has no value.
        element.Q<Label>("text-user-name").text = clip.publisher.HasValue ? clip.publisher.Value.name : "<>";
        element.Q<Label>("text-title").text = clip.title;
        StartCoroutine(GetTexture(element.Q<VisualElement>("image-media"), clip.thumbnailURL));
        // Stores the bound clip on the row element.
        element.userData = clip;
    }
    
    private IEnumerator GetTexture(VisualElement imageVE, string url)
    {
        imageVE.userData = url;
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        yield return www.SendWebRequest();
 
        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else if ((string)imageVE.userData == url) {
            // The cast works because UnityWebRequestTexture created the request with a texture
            // download handler. On an error, the code only logs it and the image is left
            // unchanged.
            imageVE.style.backgroundImage = ((DownloadHandlerTexture) www.downloadHandler).texture;
        }
        www.Dispose();
    }
}
