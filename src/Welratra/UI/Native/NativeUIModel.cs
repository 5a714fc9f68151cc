/*
 * Holds the text and URL for a native-style dialog box. ConfigureDialogBox stores both and
 * notifies listeners with the new description. OpenUrl later opens whatever URL was stored, so it
 * must run after configuration.
 */
using Framework.UI;
using Framework.EventSystems;
using System;
using UnityEngine;

namespace Welratra.UI.Native
{
    public class NativeUIModel : SimpleSingleton<NativeUIModel>
    {
        string _description;
        string _url;

        public string description { get { return _description; } }
        public Action<string> onDescriptionChanged {get; set;}
        public void OpenUrl()
        {
            Debug.Log("Open url :" + _url);
            Application.OpenURL(_url);
        }

        public void ConfigureDialogBox(string description, string url)
        {
            _description = description;
            _url = url;
            // Listeners receive only the description; the URL stays private until OpenUrl.
            onDescriptionChanged?.Invoke(description);
        }
    }
}
