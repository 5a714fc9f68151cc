using UnityEngine;
using System;

#if UNITY_IOS
using UnityEngine.iOS;
#elif UNITY_ANDROID
using UnityEngine.Android;
#endif

public class AmplitudeManager : Singleton<AmplitudeManager>
{
    [SerializeField]
    private string APIKey = "";
    private Amplitude m_Amplitude;

    private bool m_Initialised = false;

    public bool IsReady
    {
        get
        {
            return m_Initialised;
        }
    }

    public void Init( Action<bool> callback = null)
    {
        Debug.Log("AmplitudeManager: Initialising");
        if(m_Initialised)
        {
            callback?.Invoke(true);
            Debug.Log("AmplitudeManager: Initialised Successfully (already)");
            return;
        }

        if(string.IsNullOrEmpty(APIKey))
        {
            Debug.LogError("AmplitudeManager: API Key Missing");
            callback?.Invoke(false);
            return;
        }

        try
        {
            m_Amplitude = Amplitude.Instance;
            m_Amplitude.logging = true;
            m_Amplitude.trackSessionEvents(true);
            m_Amplitude.init(APIKey);
            m_Initialised = true;
            Debug.Log("AmplitudeManager: Initialised");
            callback?.Invoke(true);
        }
        catch (NullReferenceException)
        {
            Debug.LogError("AmplitudeManager: Failed to initiailise. Amplitude not found");
            callback?.Invoke(false);
        }
        catch (Exception e)
        {
            Debug.LogError("AmplitudeManager: Amplitude not found \n Detailed Log: "+ e);
            callback?.Invoke(false);
        }
        
    }

    private void Awake()
    {
        Init();
    }
}
