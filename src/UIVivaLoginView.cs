/*
 * Sets up the login screen. Pressing "button-goto-signup" shows the sign-up document and hides
 * this object.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UIVivaLoginView : MonoBehaviour
{
    [Header("Links")]
    [SerializeField]
    private UIDocument rootDocument;
    
    [SerializeField]
    private UIDocument signUpDocument;
    
    private void OnEnable()
    {
        // Root
        rootDocument.rootVisualElement.Q<TemplateContainer>(null, "unity-ui-document__root").style.flexGrow = 1f;
        
        // Navigations
        rootDocument.rootVisualElement.Q<Button>("button-goto-signup").RegisterCallback<MouseUpEvent>(evt => 
        { 
            // Stops the mouse-up event from reaching any ancestors before the screens switch.
            evt.StopPropagation();
            signUpDocument.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        });
    }
}
