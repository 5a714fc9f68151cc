// Stand-in for Unity's UnityEngine.UIElements (UI Toolkit: visual tree, Q queries, inline styles, events, ListView, UIDocument, UXML assets), for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase : IDisposable
    {
        public bool isPropagationStopped { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Each call builds a new event and Dispose does nothing, so there is no pooling in this
        /// stub, unlike Unity, which hands out reused event objects and takes them back on Dispose.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new() { }

    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }

    public abstract class CallbackEventHandler
    {
        readonly List<(Delegate key, Type type, Action<EventBase> call)> m_Callbacks = new List<(Delegate, Type, Action<EventBase>)>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null || m_Callbacks.Any(c => c.key == (Delegate)callback && c.type == typeof(TEventType))) return;
            m_Callbacks.Add((callback, typeof(TEventType), e => callback((TEventType)e)));
        }

        internal void HandleEvent(EventBase evt)
        {
            foreach (var c in m_Callbacks.ToArray())
                if (c.type.IsInstanceOfType(evt)) c.call(evt);
        }
    }

    public abstract class Focusable : CallbackEventHandler { }

    public abstract class UxmlTraits { }

    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new() { }

    public class VisualElement : Focusable, IEnumerable<VisualElement>
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }

        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_Classes = new List<string>();
        readonly InlineStyle m_Style = new InlineStyle();

        public string name { get; set; }
        public object userData { get; set; }
        public IStyle style => m_Style;
        public VisualElement parent { get; private set; }
        public int childCount => m_Children.Count;
        public VisualElement this[int index] => m_Children[index];
        public IEnumerable<VisualElement> Children() => m_Children;

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            m_Children.Add(child);
        }
        public void Remove(VisualElement child)
        {
            if (!m_Children.Remove(child)) throw new ArgumentException("This VisualElement is not my child");
            child.parent = null;
        }
        public void RemoveFromHierarchy() => parent?.Remove(this);
        public void Clear()
        {
            foreach (var c in m_Children) c.parent = null;
            m_Children.Clear();
        }

        public void AddToClassList(string className) { if (!m_Classes.Contains(className)) m_Classes.Add(className); }
        public bool ClassListContains(string className) => m_Classes.Contains(className);

        // Bubbles from this element up to the root, until a callback stops propagation.
        public void SendEvent(EventBase evt)
        {
            // Only the upward walk from the target to the root runs here, unlike Unity, which
            // first runs a trickle-down phase from the root toward the target before bubbling.
            for (var e = this; e != null && !evt.isPropagationStopped; e = e.parent) e.HandleEvent(evt);
        }

        // Host input: a click (mouse up) on this element.
        public void StandInClick()
        {
            using var evt = MouseUpEvent.GetPooled();
            SendEvent(evt);
        }

        public IEnumerator<VisualElement> GetEnumerator() => m_Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TemplateContainer : VisualElement { }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement { }

    public class Button : TextElement { }

    public enum SelectionType { None, Single, Multiple }

    // Every item is made and bound at once (no virtualisation), as direct children of the list.
    public class ListView : VisualElement
    {
        IList m_ItemsSource;
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public SelectionType selectionType { get; set; } = SelectionType.Single;
        public IList itemsSource { get => m_ItemsSource; set { m_ItemsSource = value; Rebuild(); } }

        public void Refresh() => Rebuild();
        public void Rebuild()
        {
            Clear();
            if (m_ItemsSource == null || makeItem == null) return;
            for (int i = 0; i < m_ItemsSource.Count; i++)
            {
                var item = makeItem();
                Add(item);
                bindItem?.Invoke(item, i);
            }
        }
    }

    /// <summary>
    /// Only four style properties exist in this stub, and they are stored without driving any
    /// layout or drawing, unlike Unity's IStyle, which has many more and feeds its layout and
    /// rendering.
    /// </summary>
    public interface IStyle
    {
        StyleFloat flexGrow { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    sealed class InlineStyle : IStyle
    {
        public StyleFloat flexGrow { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleBackground backgroundImage { get; set; }
    }

    /// <summary>
    /// These style structs hold only a value and no StyleKeyword such as auto or initial, unlike
    /// Unity, whose style values also carry a keyword.
    /// </summary>
    public struct StyleFloat
    {
        public StyleFloat(float v) { value = v; }
        public float value { get; set; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct Length
    {
        public Length(float value) { this.value = value; }
        public float value { get; set; }
    }

    public struct StyleLength
    {
        public StyleLength(float v) { value = new Length(v); }
        public Length value { get; set; }
        public static implicit operator StyleLength(float v) => new StyleLength(v);
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
    }

    public struct StyleBackground
    {
        public StyleBackground(Texture2D v) { value = new Background { texture = v }; }
        public Background value { get; set; }
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
    }

    public static class UQueryExtensions
    {
        // Depth first, this element included.
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e is T t && (name == null || e.name == name) && (className == null || e.ClassListContains(className))) return t;
            foreach (var child in e.Children())
                if (child.Q<T>(name, className) is T found) return found;
            return null;
        }
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Q<VisualElement>(name, className);
    }

    // The UXML text is set by the host (there is no asset importer): elements by tag (UnityEngine.UIElements types, or a
    // VisualElement subclass by full name) with their name, class and text attributes.
    public class VisualTreeAsset : ScriptableObject
    {
        [SerializeField] string m_Uxml;
        public string StandInUxml { get => m_Uxml; set => m_Uxml = value; }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            if (string.IsNullOrEmpty(m_Uxml)) return;
            foreach (var x in XElement.Parse(m_Uxml).Elements())
                if (x.Name.LocalName != "Style") target.Add(Build(x));
        }

        static VisualElement Build(XElement x)
        {
            var e = Create(x.Name.LocalName);
            e.name = (string)x.Attribute("name");
            foreach (var c in ((string)x.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
            if (e is TextElement t && x.Attribute("text") is XAttribute text) t.text = text.Value;
            foreach (var child in x.Elements())
                if (child.Name.LocalName != "Style") e.Add(Build(child));
            return e;
        }

        static VisualElement Create(string tag)
        {
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + tag) ??
                AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null);
            if (type == null || !typeof(VisualElement).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("Unknown UXML element: " + tag);
            return (VisualElement)Activator.CreateInstance(type);
        }
    }

    public sealed class UIDocument : MonoBehaviour
    {
        [SerializeField] VisualTreeAsset sourceAsset;
        TemplateContainer m_Root;

        public VisualTreeAsset visualTreeAsset { get => sourceAsset; set { sourceAsset = value; m_Root = null; } }

        // Built from the asset on first use; rebuilt after the document is disabled and enabled again, as Unity does.
        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new TemplateContainer { name = gameObject.name + "-container" };
                    m_Root.AddToClassList("unity-ui-document__root");
                    if (sourceAsset != null) sourceAsset.CloneTree(m_Root);
                }
                return m_Root;
            }
        }

        void OnDisable() => m_Root = null;
    }
}
