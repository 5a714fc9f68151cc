/*
 * Fills content with one UIFlagView per country in the JSON asset whose tlc appears in the fetched
 * list.
 */
using System.Linq;
using UnityEngine;
using Framework.UI;
using Newtonsoft.Json;

public class UIFlagScrollView : UIView
{
    public TextAsset textAsset;
    public GameObject content;
    public GameObject prefab;
    public void PopulateCountryView(string[] fetchedData)
    {
        var countryDatas = JsonConvert.DeserializeObject<CountryData[]>(textAsset.text);

        // Keeps the JSON order, and repeated codes in fetchedData add no extra rows.
        var filteredData = countryDatas.Where(x => fetchedData.Any(c => c == x.tlc)).ToArray();

        foreach (var c in filteredData)
        {
            var instance = Instantiate(prefab, content.transform);
            instance.GetComponent<UIFlagView>().SetCountryData(c);
        }
    }

    public void Clear()
    {
        // Destroy takes effect at the end of the frame, so old rows remain until then.
        foreach (Transform child in content.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
