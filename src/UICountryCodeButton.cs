/*
 * Shows the selected country's flag and dialling code, and writes its cc and tlc into
 * SignUpRequestModel's phone number. Start selects the entry whose tlc is "us".
 */
using Framework.UI;
using Newtonsoft.Json;
using Welratra.UI.SignUp;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICountryCodeButton : UIView
{
    public TextAsset textAsset;
    private CountryData[] countryDatas;
    public Text m_CountryCode;
    public UIFlagIcon m_UIFlagIcon;

    protected void Start()
    {
        countryDatas = JsonConvert.DeserializeObject<CountryData[]>(textAsset.text);
        OnFetchCountryData("us");
    }

    public void OnFetchCountryData(string id)
    {
        m_UIFlagIcon.GetComponent<Image>().enabled = true;
        m_CountryCode.color = Color.white;

        // Matches on tlc; with duplicates, the first record in JSON order wins.
        var country = countryDatas.FirstOrDefault(x => x.tlc == id);
        m_UIFlagIcon.SetFlag(country.flag);
        m_CountryCode.text = "+" + country.cc;
        SignUpRequestModel.Instance.phoneNumber.countryCode = country.cc;
        SignUpRequestModel.Instance.phoneNumber.country = country?.tlc;
    }
}
