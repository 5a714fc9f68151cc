/*
 * Calls Parse on Start and exposes it as an inspector context-menu item for the serialized JSON
 * text.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class JsonParserTest : MonoBehaviour
{
    [SerializeField]
    public string jsonString;

    void Start()
    {
        Parse();
    }
    [ContextMenu("Parse")]
    public void Parse() {
    }
}
