/*
 * Wipes saved preferences and persistent files at quit when the "SERVER" preference changed during
 * the session, then restores that value so the new choice survives.
 */
using System.IO;
using UnityEngine;

public class ClearOnServerSwitch : MonoBehaviour
{
    private bool isStagingOnStart;

    private void Awake()
    {
        // Value 0 or a missing key both count as staging.
        isStagingOnStart = PlayerPrefs.GetInt("SERVER", 0) == 0;
    }

    private void OnApplicationQuit()
    {
        if (isStagingOnStart != (PlayerPrefs.GetInt("SERVER", 0) == 0))
        {
            ClearData();
        }
    }

    private void ClearData()
    {
        var server = PlayerPrefs.GetInt("SERVER", 0);
        PlayerPrefs.DeleteAll();

        Directory.Delete(Application.persistentDataPath, true);

        Debug.Log("Cleared data");

        PlayerPrefs.SetInt("SERVER", server);
        PlayerPrefs.Save();
    }
}
