/*
 * Deactivates its GameObject on the first Update, with no condition checked.
 */
using UnityEngine;

public class DisableIfRelease : MonoBehaviour
{
    private void Update()
    {
        gameObject.SetActive(false);
    }
}
