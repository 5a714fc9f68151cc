/*
 * Starts Branch deep-link handling once the network connection reports healthy, then turns an
 * opened link into a "play?..." Command for SessionManager. Start awaits a polling loop,
 * initializes Branch with the share host from the app config, and opens a session whose callback
 * picks a clip identifier or deeplink path from the link data. Commands are handed over by a
 * coroutine that waits until SessionManager exists, so a link opened at launch is not lost before
 * the session is ready.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

public class DeepLinkManager : Singleton<DeepLinkManager>
{
    [Header("Links")]
    [SerializeField]
    private Branch branch;

    private const string LOG_TAG = "DeepLinkManager";

    private async void Start()
    {
        await InitializeAfterBackendResponse();
    }

    private async Task InitializeAfterBackendResponse()
    {
        // Checks once per yielded pass and never times out, so initialization waits indefinitely
        // on an unhealthy connection.
        while (Singleton<NetworkConnection>.Instance.state != NetworkConnectionState.healthy)
        {
            await Task.Yield();
        }

        var branchURL = Singleton<NetworkConnection>.Instance.appConfig.services.branchio.appShareHost;

        // Without a share host Branch is left uninitialized and no session starts.
        if (string.IsNullOrEmpty(branchURL))
        {
            Debug.LogError("Error: branchURL is empty");
            return;
        }

        branch.Initialize(branchURL);

        await Task.Yield();

        // Enables debug mode for the Branch singleton.
        Branch.setDebug();

        // Keeps Branch SDK tracking enabled for the app.
        Branch.setTrackingDisabled(false);

        // Initialize Branch session
        // https://developer.android.com/studio/write/app-link-indexing
        Branch.initSession(CallbackWithBranchUniversalObject);
    }

    // Callback with BranchUniversalObject malformed scenario handling
    public void CallbackWithBranchUniversalObject(BranchUniversalObject universalObject,
        BranchLinkProperties linkProperties, string error)
    {
        if (error != null)
        {
            LogFormattedMessage("Branch Error: {0}", error);
            // On error, falls back to the last referring object; if it has an identifier,
            // re-enters with no link properties and no error.
            var latestObject = Branch.getLatestReferringBranchUniversalObject();
            if (latestObject != null && !string.IsNullOrEmpty(latestObject.canonicalIdentifier))
            {
                CallbackWithBranchUniversalObject(latestObject, null, null);
                return;
            }
        }
        else
        {
            LogFormattedMessage("Branch initialization completed: ");
            try
            {
                // Sources are tried in order: object identifier, metadata identifier, link
                // deeplink path, metadata deeplink path; if none matches, nothing is run.
                if (!string.IsNullOrEmpty(universalObject.canonicalIdentifier))
                {
                    string canonicalIdentifier = "play?clip=" + universalObject.canonicalIdentifier;
                    LogFormattedMessage("Canonical ID {0}", canonicalIdentifier);
                    StartCoroutine(HandleCommandRoutine(new Command(canonicalIdentifier)));
                }
                else if (universalObject.metadata.GetCustomMetadata().ContainsKey("$canonical_identifier"))
                {
                    string canonicalIdentifier = "play?clip=" + 
                                                 universalObject.metadata.GetCustomMetadata()["$canonical_identifier"];
                    LogFormattedMessage("Canonical ID {0}", canonicalIdentifier);
                    StartCoroutine(HandleCommandRoutine(new Command(canonicalIdentifier)));
                }
                else if (linkProperties.controlParams.ContainsKey("$deeplink_path"))
                {
                    LogFormattedMessage("Deeplink path {0}",
                        linkProperties.controlParams["$deeplink_path"].ToString());
                    ClearUpAndPassCommand(linkProperties.controlParams["$deeplink_path"].ToString());
                }
                else if (universalObject.metadata.GetCustomMetadata().ContainsKey("$deeplink_path"))
                {
                    LogFormattedMessage("Deeplink path {0}",
                        universalObject.metadata.GetCustomMetadata()["$deeplink_path"].ToString());
                    ClearUpAndPassCommand(universalObject.metadata.GetCustomMetadata()["$deeplink_path"].ToString());
                }
            }
            catch (Exception e)
            {
                // Any exception while choosing a source is logged and the link is dropped.
                Debug.LogError("Exception: " + e.Message);
            }
        }
    }

    private void ClearUpAndPassCommand(string deeplinkPath)
    {
        // Paths without '?' carry no query and are rejected.
        if (!deeplinkPath.Contains("?"))
        {
            Debug.LogError("Error: " + deeplinkPath + " is incorrect.");
            return;
        }

        // Only the text between the first and second '?' is kept; e.g. "app/play?clip=42" becomes
        // "play?clip=42".
        string[] commands = deeplinkPath.Split('?');

        StartCoroutine(HandleCommandRoutine(new Command("play?" + commands[1])));
    }

    private void PassCommand(string deeplinkPath)
    {
        StartCoroutine(HandleCommandRoutine(new Command(deeplinkPath.Replace("welratra:///", ""))));
    }

    private IEnumerator HandleCommandRoutine(Command command)
    {
        // Polls each frame until SessionManager exists, then waits half a second more before
        // handing over the command.
        while (SessionManager.Instance == null)
        {
            yield return null;
        }

        yield return new WaitForSeconds(.5f);

        SessionManager.Instance.HandleCommand(command);
    }

    // Prepends the log tag to the message passed in
    private void LogFormattedMessage(string message, params object[] parameters)
    {
        // The message is used as the format string with parameters filled in, after the tag and a
        // line break.
        Debug.LogFormat(LOG_TAG + " : \n " + message, parameters);
    }
}
