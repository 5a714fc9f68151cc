/*
 * Sets up the sign-up screen with two ways out. The login button shows the login document. The
 * guest button shows the notification prompt. Each handler activates the target object and then
 * deactivates this one.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIVivaSignUpView : MonoBehaviour
{
    [Header("Links")]
    [SerializeField]
    private UIDocument rootDocument;
    
    [SerializeField]
    private UIDocument loginDocument;
    
    [SerializeField]
    private UIDocument notificationsOfferDocument;
    
    private void OnEnable()
    {
        // Root
        rootDocument.rootVisualElement.Q<TemplateContainer>(null, "unity-ui-document__root").style.flexGrow = 1f;
        
        // Navigations
        rootDocument.rootVisualElement.Q<Button>("button-goto-login").RegisterCallback<MouseUpEvent>(evt => 
        { 
            // Stops the event first so no other handler acts on the same press.
            evt.StopPropagation();
            loginDocument.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        });

        // Navigations
        rootDocument.rootVisualElement.Q<Button>("button-continue-as-guest").RegisterCallback<MouseUpEvent>(evt => 
        { 
            // Choosing guest skips login and goes straight to the notification prompt.
            evt.StopPropagation();
            notificationsOfferDocument.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        });
    }
}
