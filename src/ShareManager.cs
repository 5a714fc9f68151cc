/*
 * Passes a shareable item's URL and a prefixed title to the native share dialog.
 */
using Welratra.RestClients.Gateway.Tuneable;
using UnityEngine;
using Welratra.Component.Share;

public static class ShareManager
{
    public static void Share(ShareableItem item)
    {
        NativeShare.Share(item.url, null, null, "Welratra - " + item.title, "image/*", true, "Select sharing app");
    }
}
