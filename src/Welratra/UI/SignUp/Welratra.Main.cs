/*
 * Root controller that picks the first screen once the network connection is ready. A banned,
 * update-required or maintenance state shows the error controller and passes the state to
 * BackendErrorModel. A healthy state shows the stream controller, and first sends an anonymous
 * login request when no stored USER_ID exists. OnViewDidAppear either runs that choice at once or
 * waits for the connection's OnReady event, and each handled branch detaches the handler
 * afterwards.
 */
using Framework.UI;
using Welratra.UI.BackendError;
using Welratra.UI.Login;
using UnityEngine;

namespace Welratra.UI.SignUp
{
    public class UIWelratraRootViewController : UIViewController
    {
        [SerializeField] private UIWelratraMasterPlayerViewController m_StreamViewController;
        [SerializeField] private UIWelratraSignupViewController m_SignUpViewController;
        [SerializeField] private UIWelratraErrorViewController m_ErrorViewController;

        [UnityEngine.Space]
        [SerializeField] private UIVivaHomeViewController m_HomeViewController;

        private bool hasCredentials;

        protected override void Awake()
        {
            base.Awake();
            // Turns off all output through Unity's default logger, so the Debug.Log calls here and
            // elsewhere print nothing.
            Debug.unityLogger.logEnabled = false;
            LoginManager.Instance.onCredentialsDidChange += OnCredentialsChanged;
            SimpleSingleton<LoginRequestModel>.Instance.onResponseReceived += OnResponseReceived;
        }

        private void OnCredentialsChanged(UserCredentials old, UserCredentials newCredentials)
        {
            // The |= makes the flag sticky. Once any change brings a credential with a non-null,
            // non-zero id, later changes, even to null, leave it true.
            hasCredentials |= newCredentials != null && newCredentials.id != null && newCredentials.id != 0;
        }

        public override void OnViewDidAppear()
        {
            base.OnViewDidAppear();
            Debug.Log("UIWelratraLoadingViewController.OnViewDidAppear");
            if (Singleton<NetworkConnection>.Instance.IsReady)
            {
                // The connection is already ready, so the choice runs now with no config. The
                // later -= in OnReadyStatus is harmless when the handler was never added.
                OnReadyStatus(null);
                return;
            }
            Singleton<NetworkConnection>.Instance.OnReady += OnReadyStatus;
        }

        private void OnResponseReceived(Error error)
        {
            Debug.Log("UIWelratraLoadingViewController.OnResponseReceived(), error: " + error);
            // Detaches itself, so only the first login response is logged. The healthy stored-user
            // branch calls this directly just to drop the subscription.
            SimpleSingleton<LoginRequestModel>.Instance.onResponseReceived -= OnResponseReceived;
        }

        private void OnReadyStatus(AppCfg appConfig)
        {
            // Any other state falls through with no action and keeps the handler attached, so the
            // check runs again on the next OnReady.
            switch (Singleton<NetworkConnection>.Instance.state)
            {
                case NetworkConnectionState.banned:
                case NetworkConnectionState.updateRequired:
                case NetworkConnectionState.downForMaintenance:
                    ParentViewController.Show(m_ErrorViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                    SimpleSingleton<BackendErrorModel>.Instance.SetConnectionErrorState(Singleton<NetworkConnection>.Instance.state);
                    Singleton<NetworkConnection>.Instance.OnReady -= OnReadyStatus;
                    break;

                case NetworkConnectionState.healthy:
                    if (PlayerPrefs.HasKey("USER_ID"))
                    {
                        OnResponseReceived(null);
                        ParentViewController.Show(m_StreamViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                    }
                    else
                    {
                        OnSignInAsAnonymous();
                        ParentViewController.Show(m_StreamViewController, UITransitionStyle.UseEditorValue, UIPresentationStyle.None);
                    }
                    Singleton<NetworkConnection>.Instance.OnReady -= OnReadyStatus;
                    break;
            }
        }

        private void OnSignInAsAnonymous()
        {
            Debug.Log("OnSignInAsAnonymous");
            SimpleSingleton<LoginRequestModel>.Instance.SendAnonymousRequest();
        }
    }
}
