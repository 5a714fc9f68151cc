/*
 * Whether the device is an Android TV or an Amazon Fire TV, from what it reports of itself.
 */
using UnityEngine;

public static class AndroidTvChecker
{
    public static bool IsAndroidOrFireTv()
    {
        string model = SystemInfo.deviceModel ?? "";
        return SystemInfo.deviceType == DeviceType.Console || model.StartsWith("AFT") || model.Contains("TV");
    }
}
