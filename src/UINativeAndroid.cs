using UnityEngine;
using System;

public class UINativeAndroid : SimpleSingleton<UINativeAndroid>
{
  private static AndroidJavaObject mActivity;
  private DatePickerCallback datePickerCallback;

  class DatePickerCallback : AndroidJavaProxy
  {
    Action<int, int, int> onDatePickedCallback;

    public DatePickerCallback(Action<int, int, int> callback) : base("com.norvanor.welratra.DatePickerCallback")
    {
      onDatePickedCallback = callback;
    }

    public void onDateSet(int day, int month, int year)
    {
      if (onDatePickedCallback != null)
        onDatePickedCallback(day, month, year);
    }
  }

  private static AndroidJavaObject mDatePickerAndroid;

  private static AndroidJavaObject UnityActivity
  {
    get
    {
      if (mActivity == null)
      {
        var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        mActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
      }

      return mActivity;
    }
  }

  private static AndroidJavaObject DatePickerAndroid
  {
    get
    {
      if (mDatePickerAndroid == null)
      {
#if UNITY_ANDROID
        mDatePickerAndroid = new AndroidJavaObject("com.norvanor.welratra.DatePicker");
#endif
      }
      return mDatePickerAndroid;
    }
  }

  public void ShowDatePicker(Action<DateTime> callback = null)
  {
    datePickerCallback = new DatePickerCallback((day, month, year) =>
    {
      DateTime date = new DateTime(year, month, day);
      if (callback != null)
        callback(date);
    });
    DatePickerAndroid.Call("showDatePicker", UnityActivity, datePickerCallback);
  }
}
