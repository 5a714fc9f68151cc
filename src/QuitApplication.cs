/*
 * Wires the Button on the same GameObject to quit the application when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitApplication : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() => { Application.Quit(); });
    }
}
