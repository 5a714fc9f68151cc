/*
 * Fills two UI Toolkit list views, story and feed, from the same serialized list of user strings.
 * Start waits about 100 ms, stretches the document's root container, then binds both lists. Each
 * list keeps any existing makeItem or bindItem and otherwise gets this class's callbacks, takes
 * usersList as its source and is refreshed. The bind callbacks read the user at the row index,
 * write it into the row's labels and store it in the row's userData.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class TestUIController : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField] string horizontalDarkClass;
    [SerializeField] string horizontalLightClass;
    [SerializeField] string verticalDarkClass;
    [SerializeField] string verticalLightClass;
    [Space]
    [SerializeField] int itemCount;
    [SerializeField] private System.Collections.Generic.List<string> usersList;
    

    [Header("Links")]
    [SerializeField] UIDocument rootDocument;
    [Space]
    [SerializeField] VisualTreeAsset storyItem;
    [SerializeField] VisualTreeAsset feedItem; 

    // Start is called before the first frame update
    async void Start()
    {
        // The root query below runs after this delay; if no TemplateContainer with that class
        // exists yet, Q returns null and setting style throws.
        await Task.Delay(100);
        rootDocument.rootVisualElement.Q<TemplateContainer>(null, "unity-ui-document__root").style.flexGrow = 1;
        await BindView();
    }

    private async Task BindView()
    {
        var storyListView = rootDocument.rootVisualElement.Q<ListView>("listView-story");
        if (storyListView != null)
        {
            storyListView.selectionType = SelectionType.None;
            // Existing callbacks are left in place, so a list already set up elsewhere keeps its
            // own row creation and binding.
            if (storyListView.makeItem == null)
            {
                storyListView.makeItem = MakeStoryItem;
            }
            if (storyListView.bindItem == null)
            {
                storyListView.bindItem = BindStoryItem;
            }
            storyListView.itemsSource = usersList;
            storyListView.Refresh();
        }

        // The feed list is bound in a later continuation than the story list, not in the same
        // synchronous pass.
        await Task.Yield();

        var feedListView = rootDocument.rootVisualElement.Q<ListView>("listView-feed");
        if (feedListView != null)
        {
            feedListView.selectionType = SelectionType.None;
            if (feedListView.makeItem == null)
            {
                feedListView.makeItem = MakeFeedItem;
            }
            if (feedListView.bindItem == null)
            {
                feedListView.bindItem = BindFeedItem;
            }
            feedListView.itemsSource = usersList;
            feedListView.Refresh();
        }
    }

    private VisualElement MakeStoryItem()
    {
        return storyItem.Instantiate();
    }

    private VisualElement MakeFeedItem()
    {
        return feedItem.Instantiate();
    }


    private void BindStoryItem(VisualElement element, int index)
    {
        // Index 2 with usersList[2] equal to "Ann" shows "U2: Ann".
        element.Q<Label>("text-label").text = $"U{index}: {usersList[index]}";
        element.userData = usersList[index];
    }

    private void BindFeedItem(VisualElement element, int index)
    {
        element.Q<Label>("text-user-name").text = $"User {index}: {usersList[index]}";
        // The date is the device's current day and abbreviated month at bind time, the same for
        // every row.
        element.Q<Label>("text-date").text = $"{System.DateTime.Now.ToString("dd MMM")}";
        element.Q<Label>("text-title").text = $"Title {index}: {usersList[index]}";
        element.userData = usersList[index];
    }
}
