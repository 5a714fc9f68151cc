/*
 * Runs the preloader's startup sequence. Once NetworkConnection reports ready, it checks the
 * connection state, downloads the logo named in the app config, then loads the main scene in the
 * background. The view learns of progress only through the PreloaderModel events OnTechnicalError,
 * OnLogoLoaded and OnSceneLoaded. Scene activation is held back until loading reaches 0.9 and the
 * minimum time has passed. It is then delayed by minimumWaitTime again so the view's fade can
 * play.
 */
using System.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Welratra.UI.Preloader
{
    public class UIWelratraPreloaderViewController : MonoBehaviour
    {
        [Header("Parameters")]
        [SerializeField]
        private string mainScene;
        [SerializeField]
        private float initialDelay;
        [SerializeField]
        private int minimumWaitTime;

        [Header("Links")]
        [SerializeField]
        private RawImage logoImage;

        private string logoURL;
        private Texture loadedTexture;

        private void Start()
        {
            NetworkConnection.Instance.OnReady += OnReadyStatus;
        }

        private void OnDestroy()
        {
            // The check avoids touching a NetworkConnection instance that is already null at
            // teardown.
            if (NetworkConnection.Instance != null)
            {
                NetworkConnection.Instance.OnReady -= OnReadyStatus;
            }
        }

        private void OnReadyStatus(AppCfg appConfig)
        {
            NetworkConnectionState state = NetworkConnection.Instance.state;
            // A non-healthy state other than the three listed cases raises nothing and starts no
            // scene load.
            if (state != NetworkConnectionState.healthy)
            {
                switch (state)
                {
                    case NetworkConnectionState.banned:
                    case NetworkConnectionState.downForMaintenance:
                    case NetworkConnectionState.updateRequired:
                        Debug.LogWarning(string.Format("NetworkConnectionState: {0}", NetworkConnection.Instance.state));
                        // Passing true makes the view show the info text in place of the version.
                        PreloaderModel.Instance.OnTechnicalError.Invoke(true);
                        return;
                }
            }
            else
            {
                // Not awaited; the sequence continues in the background.
                ProcessAndProceed(appConfig);
            }
        }

        private async Task ProcessAndProceed(AppCfg appConfig)
        {
            // A missing logo URL counts as a technical error, and the main scene is never loaded.
            if (string.IsNullOrEmpty(appConfig.logo))
            {
                PreloaderModel.Instance.OnTechnicalError.Invoke(true);
                return;
            }
            PreloaderModel.Instance.OnTechnicalError.Invoke(false);

            logoURL = appConfig.logo;
            // A failed download only logs, and the splash and scene load still go ahead.
            await LoadLogo();

            await DoSplashAnimation();
        }
        
        private async Task LoadLogo()
        {
            using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(logoURL))
            {
                UnityWebRequestAsyncOperation asyncOperation = webRequest.SendWebRequest();
                // Polls once per continuation until the request has finished.
                while (!asyncOperation.isDone || !webRequest.isDone)
                    await Task.Yield();
                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.Log("Error: " + webRequest.error);
                }
                else
                {
                    loadedTexture = DownloadHandlerTexture.GetContent(webRequest);
                    PreloaderModel.Instance.OnLogoLoaded?.Invoke(loadedTexture);
                }
            }
        }

        private async Task DoSplashAnimation()
        {
            float startTime = Time.time;
            // initialDelay is in seconds and is floored to milliseconds, so 1.25 waits 1250 ms.
            await Task.Delay(Mathf.FloorToInt(initialDelay * 1000));
            AsyncOperation operation = SceneManager.LoadSceneAsync(mainScene);
            // With activation held, Unity's load progress stops at 0.9, which is why the loop
            // tests for 0.9 and not 1.
            operation.allowSceneActivation = false;
            // The minimum time counts from startTime, before the delay. With a 1 s delay and a
            // minimumWaitTime of 3, the loop ends no sooner than 3 s after start.
            while (operation.progress < 0.9f || (Time.time < startTime + minimumWaitTime))
                await Task.Yield();
            // The same value serves as the view's fade time and as the wait below, so activation
            // comes at least twice minimumWaitTime after start (6 s for 3).
            PreloaderModel.Instance.OnSceneLoaded.Invoke(minimumWaitTime);
            await Task.Delay(Mathf.FloorToInt(minimumWaitTime * 1000));
            operation.allowSceneActivation = true;
            await Task.Yield();
        }
    }
}
