// Stand-in for Unity's UnityEngine.UI (graphics, selectables and their events, input fields, dropdown, scroll rect, layout values), for the .NET build.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        public static Material defaultGraphicMaterial =>
            s_DefaultMaterial != null ? s_DefaultMaterial : s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        // Nothing is drawn here, so there is nothing to rebuild.
        public virtual void SetAllDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] TextAnchor m_Alignment;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }

    // Where the arrows lead from a selectable: Automatic finds the nearest enabled selectable in that direction on
    // screen, Horizontal and Vertical only along that axis.
    [Serializable]
    public struct Navigation
    {
        /// <summary>
        /// Unity's Navigation also has an Explicit mode, whose neighbours are set by hand, and a
        /// wrap-around option; neither exists here, so a move picks its target by position.
        /// </summary>
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3 }

        public Mode mode;

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler, IMoveHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        Selectable Find(Navigation.Mode axis, Vector3 localDir) =>
            (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * localDir) : null;

        // As Unity: from the edge of this rect in that direction, the selectable whose centre scores best
        // (along the direction, over the square of the distance).
        Selectable FindSelectable(Vector3 dir)
        {
            Vector3 pos = transform.TransformPoint(EdgePoint(Quaternion.Inverse(transform.rotation) * dir));
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var sel in FindObjectsOfType<Selectable>())
            {
                if (sel == this || !sel.isActiveAndEnabled || !sel.IsInteractable() || sel.m_Navigation.mode == Navigation.Mode.None) continue;
                var r = sel.transform is RectTransform rt ? rt.rect : default;
                Vector3 to = sel.transform.TransformPoint(new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f)) - pos;
                float dot = dir.x * to.x + dir.y * to.y + dir.z * to.z;
                if (dot <= 0) continue;
                float score = dot / to.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = sel; }
            }
            return best;
        }

        Vector3 EdgePoint(Vector3 dir)
        {
            if (!(transform is RectTransform rt)) return Vector3.zero;
            var r = rt.rect;
            float m = MathF.Max(MathF.Abs(dir.x), MathF.Abs(dir.y));
            if (m > 0) dir = dir / m;
            return new Vector3(r.x + r.width * 0.5f * (1 + dir.x), r.y + r.height * 0.5f * (1 + dir.y));
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = eventData.moveDir switch
            {
                MoveDirection.Left => Find(Navigation.Mode.Horizontal, new Vector3(-1, 0, 0)),
                MoveDirection.Right => Find(Navigation.Mode.Horizontal, new Vector3(1, 0, 0)),
                MoveDirection.Up => Find(Navigation.Mode.Vertical, new Vector3(0, 1, 0)),
                MoveDirection.Down => Find(Navigation.Mode.Vertical, new Vector3(0, -1, 0)),
                _ => null
            };
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        // As Unity: also false when an enabled CanvasGroup above (up to one that ignores its parents) is not interactable.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (!es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity also requires the left button and a navigation mode other than None before it
            // selects; here any pointer down on an interactable selectable takes the selection,
            // and no transition state changes.
            if (IsInteractable()) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        void OnEnable() => SetToggleGroup(m_Group, false);
        void OnDisable() => SetToggleGroup(null, false);

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // In an active group the last toggle on stays on unless the group allows switching off.
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() &&
                (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity throws an ArgumentException when the toggle is not registered with the group;
            // this stub turns the others off without that check.
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void EnsureValidState()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var on = ActiveToggles().ToList();
            foreach (var t in on.Skip(1)) t.isOn = false;
        }

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
    }

    // Editing shared by InputField and TMP_InputField (stand-in only): selecting or clicking focuses the field,
    // leaving it (deselect, or submit while focused) ends the edit and sends onEndEdit.
    public abstract class StandInTextInput : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        bool m_Focused;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public virtual string text
        {
            get => m_Text;
            set
            {
                // No content type, character limit or validation is applied to the text, unlike
                // Unity's input fields.
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) m_Focused = true;
        }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        // Host input: the user selects the field, enters the whole text and closes the keyboard
        // (onValueChanged, then onEndEdit). False when the field can't take input.
        public bool StandInType(string value)
        {
            if (!IsActive() || !IsInteractable()) return false;
            Select();
            ActivateInputField();
            text = value;
            DeactivateInputField();
            return true;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            ActivateInputField();
        }
        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (m_Focused) DeactivateInputField();
            else ActivateInputField();
        }
    }

    public class InputField : StandInTextInput { }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        GameObject m_List;

        // A default dropdown has its caption in a child "Label"; one is made if none was wired.
        public Text captionText
        {
            get
            {
                // Unity's getter only returns the wired Text, null when none was set; building a
                // Label here means a caption exists after the first read.
                if (m_CaptionText == null)
                {
                    var label = new GameObject("Label", typeof(RectTransform));
                    label.transform.SetParent(transform, false);
                    m_CaptionText = label.AddComponent<Text>();
                    RefreshShownValue();
                }
                return m_CaptionText;
            }
            set { m_CaptionText = value; RefreshShownValue(); }
        }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options.Select(o => new OptionData(o)));
            RefreshShownValue();
        }

        // Opens the list: a child "Dropdown List" (with a Canvas) holding a Toggle "Item i: text" per option;
        // clicking an item selects its option and closes the list.
        public void Show()
        {
            if (m_List != null || !IsActive() || !IsInteractable()) return;
            m_List = new GameObject("Dropdown List", typeof(RectTransform));
            m_List.transform.SetParent(transform, false);
            m_List.AddComponent<Canvas>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject($"Item {i}: {m_Options[i].text}", typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                item.AddComponent<Text>().text = m_Options[i].text;
                var toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(_ =>
                {
                    toggle.SetIsOnWithoutNotify(true);
                    value = index;
                    Hide();
                });
            }
        }

        public void Hide()
        {
            // Unity fades the list out and destroys it after a short delay; here it is destroyed
            // at once.
            if (m_List != null) Destroy(m_List);
            m_List = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }

    /// <summary>
    /// Unity's Slider has a value, a range and onValueChanged; this one has only what Selectable
    /// gives.
    /// </summary>
    public class Slider : Selectable { }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Position = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // 0..1 per axis, (0, 1) being the top left; setting it moves the content along each axis where it
        // is larger than its viewport (the content's parent).
        public Vector2 normalizedPosition
        {
            // Unity works this out from where the content lies, so moving the content directly
            // changes it; here it is the stored value, changed only by this setter or a drag.
            get => m_Position;
            set
            {
                if (m_Position == value) return;
                m_Position = value;
                if (m_Content != null)
                    for (int axis = 0; axis < 2; axis++) Place(axis);
                m_OnValueChanged.Invoke(m_Position);
            }
        }
        public float verticalNormalizedPosition { get => m_Position.y; set => normalizedPosition = new Vector2(m_Position.x, value); }

        RectTransform View => m_Content.parent as RectTransform ?? transform as RectTransform;
        float Hidden(int axis) => m_Content.rect.size[axis] - View.rect.size[axis];

        void Place(int axis)
        {
            float hidden = Hidden(axis);
            if (hidden <= 0f) return;
            float contentMin = m_Content.localPosition[axis] + m_Content.rect.min[axis];
            var p = m_Content.anchoredPosition;
            p[axis] += View.rect.min[axis] - m_Position[axis] * hidden - contentMin;
            m_Content.anchoredPosition = p;
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        /// <summary>
        /// Unity moves the content with the pointer and adds elasticity and inertia by its movement
        /// type; here the position is clamped to 0..1 at once, and both axes scroll, as there are
        /// no horizontal or vertical switches.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive()) return;
            var n = m_Position;
            for (int axis = 0; axis < 2; axis++)
            {
                float hidden = Hidden(axis);
                if (hidden > 0f) n[axis] = Mathf.Clamp01(n[axis] - eventData.delta[axis] / hidden);
            }
            normalizedPosition = n;
        }
    }

    /// <summary>
    /// No layout is done here: Unity's layout groups size and place their children, while these
    /// only hold the values.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing;
        [SerializeField] int m_ConstraintCount = 2;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredWidth = -1f, m_PreferredHeight = -1f;
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }
}
