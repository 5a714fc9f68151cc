/*
 * Turns a network connection state into a title and description, and pushes the pair to whoever
 * subscribed to onErrorStateChanged, such as the error view. Because the model is a shared
 * singleton, one call reaches every listener at once.
 */
using Framework.EventSystems;
using System;

namespace Welratra.UI.BackendError
{
    public class BackendErrorModel : SimpleSingleton<BackendErrorModel>
    {
        public struct ErrorString
        {
            public string title;
            public string description;
        }
        public Action<ErrorString> onErrorStateChanged;

        public void SetConnectionErrorState(NetworkConnectionState state)
        {
            string title = "";
            string description = "";
            // States not listed here leave both strings empty, and listeners still receive that
            // empty pair.
            switch (state)
            {
                case NetworkConnectionState.banned:
                    title = "Technical Difficulties";
                    description = "Something went wrong!\nWe're working on it…";
                    break;

                case NetworkConnectionState.updateRequired:
                    title = "Update Required";
                    description = "Please update Welratra in the App Store.";
                    break;

                case NetworkConnectionState.downForMaintenance:
                    title = "Down for Maintenance";
                    description = "We're updating Welratra to make it even better! Come back in a bit…";
                    break;
            }

            // The ?. skips the invoke when nobody has subscribed yet, so a state set before any
            // view exists is not replayed later.
            onErrorStateChanged?.Invoke(new ErrorString() { title = title, description = description });
        }
    }
}
