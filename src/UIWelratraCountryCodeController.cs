/*
 * Handles actions from the country code screen: BACK_PHONE pops back, and any other id selects a
 * country, writing it into SignUpRequestModel before popping. Supported codes are requested
 * whenever the view appears.
 */
using Framework.EventSystems;
using Framework.UI;
using Newtonsoft.Json;
using Welratra.UI.SignUp;
using System.Linq;
using UnityEngine;

public class UIWelratraCountryCodeController : UIViewController, IActionWithIDEventHandler
{
    private const string BACK = "BACK_PHONE";
    [SerializeField] private TextAsset textAsset;
    private CountryData[] countryDatas;

    private void Start()
    {
        // Parsed once here; OnActionWithID looks countries up in this array.
        countryDatas = JsonConvert.DeserializeObject<CountryData[]>(textAsset.text);
    }
    public override void OnViewDidAppear()
    {
        base.OnViewDidAppear();
        SignUpRequestModel.Instance.FetchSupportedCountryCodes();
    }
    private void Update()
    {

    }

    public void OnActionWithID(string id, WDBaseEventData data)
    {
        if (id == BACK)
        {
            (ParentViewController as UINavigationController).Pop(UITransitionStyle.UseEditorValue);
            return;
        }

        // For example, "countrycode-us" becomes "us".
        string countryCode = id.Replace("countrycode-", "");

        // With no match, country and countryCode become null, yet currentCountryCode still takes
        // the stripped id.
        var country = countryDatas.FirstOrDefault(x => x.tlc == countryCode);

        SignUpRequestModel.Instance.phoneNumber.country = country?.tlc;
        SignUpRequestModel.Instance.phoneNumber.countryCode = country?.cc;
        SignUpRequestModel.Instance.currentCountryCode = countryCode;
        (ParentViewController as UINavigationController).Pop(UITransitionStyle.UseEditorValue);
    }
}
