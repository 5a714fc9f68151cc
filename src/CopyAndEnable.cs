/*
 * Copies a bundled streaming asset into persistent data only once, then reports the copied path to
 * a listener.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;

public class CopyAndEnable : MonoBehaviour
{
    public UnityAction<string> OnCopied;
    public string filename;

    /// <summary>
    /// Copy the file into persistent data if it is not there yet and report its path
    /// </summary>
    public void Copy()
    {
        if (!File.Exists(Application.persistentDataPath + "/" + filename))
        {
            BetterStreamingAssets.Initialize();
            // Takes the first match for filename; with no match, indexing [0] throws and nothing
            // is copied or reported.
            string output = BetterStreamingAssets.GetFiles("/", filename)[0];
            File.WriteAllBytes(Application.persistentDataPath + "/" + filename,
                BetterStreamingAssets.ReadAllBytes("/" + output));
        }

        OnCopied?.Invoke(Application.persistentDataPath + "/" + filename);
    }
}
