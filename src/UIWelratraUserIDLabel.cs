/*
 * Shows the logged-in credentials id as text each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWelratraUserIDLabel : MonoBehaviour
{

    void OnEnable()
    {
        GetComponent<Text>().text = LoginManager.Instance.currentCredentials.id.Value.ToString();
    }

}
