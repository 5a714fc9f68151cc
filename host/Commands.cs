// The host's input: a person's taps, typing and keys, and a text print of the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UnityEngine.UIElements.UQueryExtensions;
using UIDocument = UnityEngine.UIElements.UIDocument;
using VisualElement = UnityEngine.UIElements.VisualElement;

namespace Host
{
    public static class Commands
    {
        // Runs one command line; false ends the host.
        public static bool Run(string line)
        {
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }
            Console.WriteLine("> " + line.Trim());
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "wait":
                    Program.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "key":
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                    break;
                case "tap":
                    Tap(string.Join(" ", parts.Skip(1)));
                    break;
                case "type":
                    Type(parts[1], parts.Length > 2 ? parts[2] : "");
                    break;
                default:
                    Console.WriteLine("unknown command: " + parts[0]);
                    break;
            }
            return true;
        }

        public static GameObject Find(string name)
        {
            GameObject found = Engine.AllObjects.LastOrDefault(go => go != null && go.name == name && go.activeInHierarchy);
            if (found == null)
            {
                Console.WriteLine("no active object named " + name);
            }
            return found;
        }

        public static void Tap(string name)
        {
            // no object of that name: a UI Toolkit element of that name in a shown document
            if (!Engine.AllObjects.Any(go => go != null && go.name == name && go.activeInHierarchy) && Element(name) is VisualElement element)
            {
                element.StandInClick();
                return;
            }
            GameObject target = Find(name);
            if (target == null)
            {
                return;
            }
            PointerEventData data = new PointerEventData(EventSystem.current);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        }

        static VisualElement Element(string name)
        {
            return Documents(Engine.AllObjects).Select(d => d.rootVisualElement.Q(name)).LastOrDefault(e => e != null);
        }

        static IEnumerable<UIDocument> Documents(IEnumerable<GameObject> objects)
        {
            return objects.Where(go => go != null && go.activeInHierarchy).SelectMany(go => go.GetComponents<UIDocument>()).Where(d => d.enabled && d.visualTreeAsset != null);
        }

        public static void Type(string name, string text)
        {
            GameObject target = Find(name);
            if (target == null)
            {
                return;
            }
            InputField field = target.GetComponentInChildren<InputField>();
            TMP_InputField tmpField = target.GetComponentInChildren<TMP_InputField>();
            if (field == null ? tmpField == null || !tmpField.StandInType(text) : !field.StandInType(text))
            {
                Console.WriteLine(name + " takes no text");
            }
        }

        // The active UI: each object that shows something, indented by depth, with its texts, toggles and images.
        public static string Screen()
        {
            StringBuilder screen = new StringBuilder("--- screen ---\n");
            foreach (GameObject root in Engine.AllObjects.Where(go => go != null && go.transform.parent == null).ToList())
            {
                Print(root.transform, 0, screen);
            }
            return screen.Append("--------------\n").ToString();
        }

        static void Print(Transform transform, int depth, StringBuilder screen)
        {
            if (!transform.gameObject.activeInHierarchy)
            {
                return;
            }
            string shown = Describe(transform.gameObject);
            if (shown != null)
            {
                screen.Append(new string(' ', depth * 2)).Append(transform.name).Append(shown).Append('\n');
            }
            foreach (UIDocument document in Documents(new[] { transform.gameObject }))
            {
                Print(document.rootVisualElement, depth + 1, screen);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                Print(transform.GetChild(i), shown != null ? depth + 1 : depth, screen);
            }
        }

        // A document's elements that show a text or a picture.
        static void Print(VisualElement element, int depth, StringBuilder screen)
        {
            string text = (element as UnityEngine.UIElements.TextElement)?.text;
            Texture2D image = element.style.backgroundImage.value.texture;
            if (!string.IsNullOrEmpty(text) || image != null)
            {
                screen.Append(' ', depth * 2).Append(element.name).Append(string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"")
                    .Append(element is UnityEngine.UIElements.Button ? " [button]" : "").Append(image != null ? $" [image {image.width}x{image.height}]" : "").Append('\n');
            }
            foreach (VisualElement child in element.Children())
            {
                Print(child, depth, screen);
            }
        }

        static string Describe(GameObject go)
        {
            StringBuilder shown = new StringBuilder();
            foreach (Text text in go.GetComponents<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
            {
                shown.Append(" \"").Append(text.text).Append('"');
            }
            foreach (TMP_Text text in go.GetComponents<TMP_Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
            {
                shown.Append(" \"").Append(text.text).Append('"');
            }
            foreach (InputField field in go.GetComponents<InputField>())
            {
                shown.Append(" [input \"").Append(field.text).Append("\"]");
            }
            foreach (TMP_InputField field in go.GetComponents<TMP_InputField>())
            {
                shown.Append(" [input \"").Append(field.text).Append("\"]");
            }
            foreach (Toggle toggle in go.GetComponents<Toggle>())
            {
                shown.Append(toggle.isOn ? " [on]" : " [off]");
            }
            foreach (Dropdown dropdown in go.GetComponents<Dropdown>())
            {
                shown.Append(" [dropdown ").Append(dropdown.value).Append(']');
            }
            if (Documents(new[] { go }).Any())
            {
                shown.Append(" [document]");
            }
            if (go.GetComponent<Button>() != null)
            {
                shown.Append(" [button]");
            }
            foreach (RawImage image in go.GetComponents<RawImage>().Where(i => i.enabled && i.texture != null))
            {
                shown.Append(" [image ").Append(image.texture.width).Append('x').Append(image.texture.height).Append(']');
            }
            foreach (Image image in go.GetComponents<Image>().Where(i => i.enabled && i.sprite != null))
            {
                shown.Append(" [image ").Append(image.sprite.name).Append(']');
            }
            return shown.Length > 0 ? shown.ToString() : null;
        }
    }
}
