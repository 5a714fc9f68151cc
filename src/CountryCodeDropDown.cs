/*
 * Loads country records from a JSON text asset and spawns a UIFlagView row per country under
 * content. The space key steps a shared material through each flag. SetFlag picks one of two flag
 * textures by position, then computes scale and offset from the serialized actual and Unity
 * texture sizes.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class CountryCodeDropDown : MonoBehaviour
{
    public TextAsset textAsset;
    private CountryData[] countryDatas;
    public Vector2 ActualTextureSize;
    public Vector2 UnityTextureSize;
    Material material;

    public Texture2D flagTexture1, flagTexture2;

    public int textureThreshold;

    public GameObject content;
    public GameObject prefab;

    private void Start()
    {
        countryDatas = JsonConvert.DeserializeObject<CountryData[]>(textAsset.text);
        material = new Material(Shader.Find("Unlit/Transparent"));
        gameObject.GetComponent<Image>().material = material;
        Debug.Log(flagTexture1.width + " // " + flagTexture1.height);

        int i = 0;
        foreach (var d in countryDatas)
        {
            var instance = Instantiate(prefab, content.transform);
            instance.GetComponent<UIFlagView>().SetCountryData(d);

            i++;
        }
        Debug.Log(i);
    }
    /// <summary>
    /// Starts at -1 so the first GotoNext shows index 0; the modulo wraps back to 0 after the last
    /// country.
    /// </summary>
    int next = -1;
    [ContextMenu("Next")]
    void GotoNext()
    {
        next = (next + 1) % countryDatas.Length;
        Debug.Log(countryDatas[next].name);
        SetFlag(countryDatas[next].flag);
    }

    System.Collections.IEnumerator IterateFlags()
    {
        foreach (var c in countryDatas)
        {
            SetFlag(c.flag);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Needs Start to have run, since it writes to the material created there.
    /// </summary>
    void SetFlag(flag flag)
    {
        int multiplier = 0;
        if (flag.pos < textureThreshold)
        {
            material.mainTexture = flagTexture1;
        }
        else
        {
            // Flags at or beyond textureThreshold use flagTexture2, and this amount is subtracted
            // from the scaled x position.
            multiplier = 4096;
            material.mainTexture = flagTexture2;
        }

        // Keeps a 100-unit width and derives height from the aspect ratio. For example, 30x20
        // gives ratio 1.5 and height about 66.7.
        float ratio = (float)flag.width / (float)flag.height;
        GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100/ ratio);
        Vector2 multiplied_image = new Vector2(UnityTextureSize.x * 2 / ActualTextureSize.x, UnityTextureSize.y/ ActualTextureSize.y);


        material.SetTextureScale("_MainTex", new Vector2(flag.width * multiplied_image.x / UnityTextureSize.x, flag.height * multiplied_image.y/ UnityTextureSize.y));

        float x = ((flag.pos / (ActualTextureSize.x/2) * UnityTextureSize.x) - multiplier)/ UnityTextureSize.x;
        // Together with the scale above, this takes the crop from the top band of the texture, one
        // flag height deep.
        float y = (1 - (flag.height / ActualTextureSize.y));

        Debug.Log(x + "  " + y);
        material.SetTextureOffset("_MainTex", new Vector2(x, y));
        gameObject.GetComponent<Image>().SetMaterialDirty();
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space))
        {
            GotoNext();
        }
    }
}

/// <summary>
/// One entry of the JSON array; tlc is matched against ids elsewhere and cc is shown after a plus
/// sign.
/// </summary>
public class CountryData
{
    public string name;
    public string tlc;
    public string cc;
    public flag flag;
}

public class flag
{
    public int height;
    public int width;
    public int pos;
}
