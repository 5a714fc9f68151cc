/*
 * One selectable country row. SetCountryData fills the flag, name and code, and a click fires an
 * action event that UIWelratraCountryCodeController handles.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.UI;
using Framework.EventSystems;

public class UIFlagView : UIView
{
    private CountryData data;

    [SerializeField] private UIFlagIcon m_FlagIcon;
    [SerializeField] private Text m_CountryName;
    [SerializeField] private Text m_CountryCode;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        // Ignores clicks made before SetCountryData has run.
        if (data == null) return;

        WDBaseEventData eventData = new WDBaseEventData(this.gameObject);
        FireEvent<IActionWithIDEventHandler>(eventData, (x, y) => {
            // The id is "countrycode-" plus tlc, which the controller strips to look the country
            // up again.
            x.OnActionWithID("countrycode-" + data.tlc, eventData);
        });
    }

    public void SetCountryData(CountryData _data)
    {
        data = _data;
        m_FlagIcon.SetFlag(_data.flag);
        m_CountryName.text = data.name;
        m_CountryCode.text = "+" + data.cc;
        gameObject.name = data.name;
    }
}
