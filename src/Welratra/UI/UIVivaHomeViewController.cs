/*
 * View controller that hosts a UI Toolkit document and, on Start, makes the document's root
 * template container grow to fill the available space.
 */
using Framework.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace Welratra.UI
{
    public class UIVivaHomeViewController : UIViewController
    {
        [Header("Links")]
        [SerializeField]
        private UIDocument rootDocument;

        private void Start()
        {
            // Looks up the TemplateContainer carrying the unity-ui-document__root class and sets
            // flexGrow to 1, so it stretches to fill its parent.
            rootDocument.rootVisualElement.Q<TemplateContainer>(className: "unity-ui-document__root").style.flexGrow = 1;
        }
    }
} // Welratra.UI
