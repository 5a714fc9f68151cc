/*
 * Sets up the notification prompt. Pressing "button-skip" activates the home document and
 * deactivates this object.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIVivaNotificationsOfferView : MonoBehaviour
{
    [Header("Links")]
    [SerializeField]
    private UIDocument rootDocument;
    
    [SerializeField]
    private UIDocument homeDocument;
    
    private void Start()
    {
        // Root
        rootDocument.rootVisualElement.Q<TemplateContainer>(null, "unity-ui-document__root").style.flexGrow = 1f;
        
        // Navigations
        rootDocument.rootVisualElement.Q<Button>("button-skip").RegisterCallback<MouseUpEvent>(evt => 
        { 
            // Stops the event from propagating further, then brings in the home screen.
            evt.StopPropagation();
            homeDocument.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        });
    }
}
