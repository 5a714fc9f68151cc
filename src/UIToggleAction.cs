/*
 * Turns a view into a two-state toggle. A tap or a submit flips the state, swaps which on and off
 * graphics are active, and fires an action-ID event carrying the ID for the new state. The state
 * is not stored in a field; it is read back from whether the on graphic is active. Set must
 * therefore run before State means anything, and Start does this silently with DefaultState.
 */
using Framework.EventSystems;
using Framework.Interaction;
using Framework.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIToggleAction:Framework.UI.UIView, ITapEventHandler, IEventSystemHandler, ISubmitHandler
{
    public bool DefaultState;
    
    [Space]
    public GameObject GraphicForOn;
    public GameObject GraphicForOnHighlight;
    public GameObject GraphicForOff;
    public GameObject GraphicForOffHighlight;

    [Space]
    public string IdForOnAction;
    public string IdForOffAction;

    public bool State
    {
        get
        {
            // State is true when the on graphic is hidden, which matches Set hiding GraphicForOn
            // for true; after Set(true) this reads true.
            return !GraphicForOn.activeSelf;
        }
    }

    protected override void Start()
    {
        Set(DefaultState, false);
    }

    internal override void OnEnable()
    {
        // A UITap is added when none exists so that taps can reach OnTap, and this happens before
        // base.OnEnable runs.
        if (GetComponent<UITap>() == null)
        {
            gameObject.AddComponent<UITap>();
        }

        base.OnEnable();
    }

    public void Set(bool state, bool raise_event)
    {
        GraphicForOn.gameObject.SetActive(!state);
        GraphicForOff.gameObject.SetActive(state);

        // The highlight graphics are optional and are skipped when unset, while the two main
        // graphics must be assigned.
        if (GraphicForOnHighlight != null)
            GraphicForOnHighlight.gameObject.SetActive(!state);

        if (GraphicForOffHighlight != null)
            GraphicForOffHighlight.gameObject.SetActive(state);

        if (!raise_event)
            return;

        // A true state fires IdForOnAction and a false state fires IdForOffAction, each with this
        // object as the event data's source.
        if (state)
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(data, (x, y) => x.OnActionWithID(IdForOnAction, data));
        }
        else
        {
            var data = new Framework.EventSystems.WDBaseEventData(gameObject);
            FireEvent<IActionWithIDEventHandler>(data, (x, y) => x.OnActionWithID(IdForOffAction, data));
        }
    }

    public void OnTap(WDPointerEventData data)
    {
        // Flips the state read from the graphics and raises the matching action event; OnSubmit
        // does the same.
        Set(!State, true);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        Set(!State, true);
    }
}
