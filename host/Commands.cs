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
            // The split yields at most three parts: the command, its first word, and the rest of
            // the line kept whole. For example, "type search-field hello world" gives ["type",
            // "search-field", "hello world"], so typed text keeps its spaces.
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without being echoed. Returning
            // true keeps the host running.
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return true;
            }
            // The command is echoed before it runs, so whatever it prints (a screen, an error)
            // follows its own line in the output.
            Console.WriteLine("> " + line.Trim());
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "wait":
                    // Runs frames in real time for that many seconds. The argument must be
                    // present, because parts[1] is read without a length check.
                    Program.Run(Number(parts[1]));
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "key":
                    // The key name matches a KeyCode name in any case, so "key escape" presses
                    // KeyCode.Escape; a name that matches none makes Enum.Parse throw.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                    break;
                case "tap":
                    // The name's words are joined again with single spaces, so a name such as
                    // "Play Button" reaches Tap whole.
                    Tap(string.Join(" ", parts.Skip(1)));
                    break;
                case "drag":
                    // The line is split again with no limit, because the offset is the last two
                    // words and the name before them may have spaces. For example, "drag Stream
                    // Item 0 -300" gives the name "Stream Item" and the offset (0, -300).
                    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Drag(string.Join(" ", words.Skip(1).SkipLast(2)), new Vector2(Number(words[^2]), Number(words[^1])));
                    break;
                case "background":
                    Background(Number(parts[1]));
                    break;
                case "type":
                    // With no text after the name, an empty string is typed, so the field's text
                    // is still set.
                    Type(parts[1], parts.Length > 2 ? parts[2] : "");
                    break;
                default:
                    // An unknown command is only reported; the loop goes on.
                    Console.WriteLine("unknown command: " + parts[0]);
                    break;
            }
            return true;
        }

        static float Number(string text)
        {
            // The invariant culture makes "0.5" parse the same on every machine, whatever its
            // locale's decimal mark.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        public static GameObject Find(string name)
        {
            // When several active objects share the name, the last one in Engine.AllObjects wins.
            // When none matches, the result is null after a message.
            GameObject found = Engine.AllObjects.LastOrDefault(go => go != null && go.name == name && go.activeInHierarchy);
            if (found == null)
            {
                Console.WriteLine("no active object named " + name);
            }
            return found;
        }

        // An object whose graphics are all hidden shows nothing, and no touch reaches it.
        static bool Hidden(GameObject go)
        {
            Graphic[] graphics = go.GetComponents<Graphic>();
            // An object with no Graphic at all (a plain container) doesn't count as hidden; it is
            // hidden only when it has graphics and every one of them is disabled.
            return graphics.Length > 0 && graphics.All(g => !g.enabled);
        }

        // The shown object of that name that a finger can touch.
        static GameObject Touchable(string name)
        {
            // A shown object of that name comes first. If there is none, Find picks any active
            // one, so that a hidden match is reported as hidden below rather than as missing.
            GameObject target = Engine.AllObjects.LastOrDefault(go => go != null && go.name == name && go.activeInHierarchy && !Hidden(go)) ?? Find(name);
            if (target != null && Hidden(target))
            {
                Console.WriteLine(name + " is hidden: no touch reaches it");
                return null;
            }
            return target;
        }

        /// <summary>
        /// A tap first tries an active GameObject of that name; only when there is none does it
        /// look for a UI Toolkit element in a shown document.
        /// </summary>
        public static void Tap(string name)
        {
            // no object of that name: a UI Toolkit element of that name in a shown document
            if (!Engine.AllObjects.Any(go => go != null && go.name == name && go.activeInHierarchy) && Element(name) is VisualElement element)
            {
                element.StandInClick();
                return;
            }
            // Touchable has already printed why there is no target, so a null result just ends the
            // tap.
            GameObject target = Touchable(name);
            if (target == null)
            {
                return;
            }
            // a finger down on the screen for a frame, lifted in the next: pointer up and click come in that frame
            Engine.Touch(target.transform.position);
            // The touch lands at the target's transform position; the conversion to the Vector2
            // position drops z.
            PointerEventData data = new PointerEventData(EventSystem.current) { position = target.transform.position };
            // ExecuteHierarchy delivers pointer-down to the first object, from the target upward,
            // that handles it, as a real press bubbles.
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            // With zero seconds, Run still ticks once, because its loop checks the time only after
            // the first frame.
            Program.Run(0f);
            Engine.Post(() =>
            {
                ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
            });
            // This second one-frame run is the frame in which the posted pointer-up and click are
            // executed.
            Program.Run(0f);
        }

        // A finger put down on the object, moved by the offset over a few frames and lifted: the object's drag
        // handler (or the first above it) gets the drag, as the input module sends it; no click follows.
        public static void Drag(string name, Vector2 offset)
        {
            // A drag needs a shown object, by the same rules as a tap; a hidden or missing one
            // ends the drag with a message.
            GameObject target = Touchable(name);
            if (target == null)
            {
                return;
            }
            // The offset is covered in four equal frames of motion.
            const int steps = 4;
            Vector2 start = target.transform.position;
            PointerEventData data = new PointerEventData(EventSystem.current) { position = start, pressEventCamera = Camera.main };
            // The drag receiver is resolved once, before any event: the target itself if it
            // handles drags, otherwise the nearest ancestor that does. Every later drag event goes
            // straight to it.
            GameObject dragged = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            Engine.Touch(start);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            for (int i = 1; i <= steps; i++)
            {
                Program.Run(Program.FRAME);
                // For an offset of (0, -300), the positions are start + (0, -75), (0, -150), (0,
                // -225) and (0, -300).
                Vector2 next = start + offset * ((float)i / steps);
                // The delta is taken from the previous position before the position is updated, so
                // each step's delta is one quarter of the offset.
                data.delta = next - data.position;
                data.position = next;
                Engine.Touch(next);
                // Begin-drag is sent only in the first moved frame, just before that frame's first
                // drag event.
                if (i == 1)
                {
                    ExecuteEvents.Execute(dragged, data, ExecuteEvents.beginDragHandler);
                }
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
            }
            // One more frame passes after the last move. Then pointer-up goes through the
            // hierarchy and end-drag goes to the drag receiver; no click is sent.
            Program.Run(Program.FRAME);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler);
        }

        // The app goes to the background (no frames run there) and comes back after the given seconds.
        public static void Background(float seconds)
        {
            // The sleep blocks the host's only frame loop, so no Tick runs between the pause and
            // the resume.
            Engine.SendApplicationPause(true);
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Engine.SendApplicationPause(false);
        }

        static VisualElement Element(string name)
        {
            // Each shown document is searched for its first descendant with the name. If several
            // documents hold a match, the last document's element is returned; if none does, null.
            return Documents(Engine.AllObjects).Select(d => d.rootVisualElement.Q(name)).LastOrDefault(e => e != null);
        }

        static IEnumerable<UIDocument> Documents(IEnumerable<GameObject> objects)
        {
            // A document counts only if its object is active, the component is enabled and it has
            // a visual tree asset; an object may carry several.
            return objects.Where(go => go != null && go.activeInHierarchy).SelectMany(go => go.GetComponents<UIDocument>()).Where(d => d.enabled && d.visualTreeAsset != null);
        }

        public static void Type(string name, string text)
        {
            // Type uses Find, not Touchable, so a field whose graphics are hidden still takes
            // text.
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

        // The active UI: each object that shows something, indented by depth, with its texts, toggles, buttons, action ids,
        // images (an image with no picture too) and the selection; an object whose graphics are hidden is left out.
        public static string Screen()
        {
            StringBuilder screen = new StringBuilder("--- screen ---\n");
            // Only root objects start the walk; Print reaches their children. The list is a
            // snapshot, so the walk doesn't iterate the engine's collection directly.
            foreach (GameObject root in Engine.AllObjects.Where(go => go != null && go.transform.parent == null).ToList())
            {
                Print(root.transform, 0, screen);
            }
            return screen.Append("--------------\n").ToString();
        }

        static void Print(Transform transform, int depth, StringBuilder screen)
        {
            // An inactive object is skipped together with its whole subtree.
            if (!transform.gameObject.activeInHierarchy)
            {
                return;
            }
            // A hidden object, or one with nothing to describe, prints no line.
            string shown = Hidden(transform.gameObject) ? null : Describe(transform.gameObject);
            if (shown != null)
            {
                screen.Append(new string(' ', depth * 2)).Append(transform.name).Append(shown).Append('\n');
            }
            // A document's elements print one level below the object that holds it, even when the
            // object itself printed no line.
            foreach (UIDocument document in Documents(new[] { transform.gameObject }))
            {
                Print(document.rootVisualElement, depth + 1, screen);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                // Children go one level deeper only under a printed line. For example, the
                // children of an unprinted empty container print at the container's own depth.
                Print(transform.GetChild(i), shown != null ? depth + 1 : depth, screen);
            }
        }

        // A document's elements that show a text or a picture.
        static void Print(VisualElement element, int depth, StringBuilder screen)
        {
            string text = (element as UnityEngine.UIElements.TextElement)?.text;
            // The element's background image texture counts as its picture; an element with
            // neither text nor picture prints nothing.
            Texture2D image = element.style.backgroundImage.value.texture;
            if (!string.IsNullOrEmpty(text) || image != null)
            {
                // The text is quoted, buttons are marked, and a picture shows its size, for
                // example [image 64x64].
                screen.Append(' ', depth * 2).Append(element.name).Append(string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"")
                    .Append(element is UnityEngine.UIElements.Button ? " [button]" : "").Append(image != null ? $" [image {image.width}x{image.height}]" : "").Append('\n');
            }
            foreach (VisualElement child in element.Children())
            {
                // Children print at the same depth as their parent, so a document's elements form
                // one flat list.
                Print(child, depth, screen);
            }
        }

        /// <summary>
        /// Builds the suffix that follows an object's name in the print. Enabled texts come first,
        /// then input values (shown even when empty), toggles, dropdown indexes, selection,
        /// documents, buttons, action ids and enabled images. An image without a texture or sprite
        /// still prints as [image].
        /// </summary>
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
            // The selection mark compares against EventSystem.current, so an event system has to
            // exist while the screen is printed.
            if (go == EventSystem.current.currentSelectedGameObject)
            {
                shown.Append(" [selected]");
            }
            if (Documents(new[] { go }).Any())
            {
                shown.Append(" [document]");
            }
            if (go.GetComponent<Button>() != null)
            {
                shown.Append(" [button]");
            }
            foreach (Framework.UI.UIAction action in go.GetComponents<Framework.UI.UIAction>())
            {
                shown.Append(" [action ").Append(action.Id).Append(']');
            }
            foreach (RawImage image in go.GetComponents<RawImage>().Where(i => i.enabled))
            {
                shown.Append(image.texture != null ? $" [image {image.texture.width}x{image.texture.height}]" : " [image]");
            }
            foreach (Image image in go.GetComponents<Image>().Where(i => i.enabled))
            {
                shown.Append(image.sprite != null ? $" [image {image.sprite.name}]" : " [image]");
            }
            // Null, not an empty string, is what tells Print to leave the object's line out.
            return shown.Length > 0 ? shown.ToString() : null;
        }
    }
}
