/*
 * Rebuilds the flag list each time SignUpRequestModel reports fetched country codes, clearing the
 * old rows first.
 */
using Framework.UI;
using Welratra.UI.SignUp;

public class UICountryCodeView : UIView
{
    public UIFlagScrollView m_UIFlagScrollView;

    protected void Start()
    {
        SignUpRequestModel.Instance.onCountryCodesFetched += OnFetchedCountryCodes;
    }

    public void OnFetchedCountryCodes(string[] countryCodes)
    {
        m_UIFlagScrollView.Clear();
        m_UIFlagScrollView.PopulateCountryView(countryCodes);
    }
}
