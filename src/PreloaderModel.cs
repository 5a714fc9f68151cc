/*
 * Shared set of preloader callbacks for scene load, logo texture and technical error
 * notifications.
 */
using System;
using UnityEngine;

public class PreloaderModel : SimpleSingleton<PreloaderModel>
{
    public Action<int> OnSceneLoaded;

    public Action<Texture> OnLogoLoaded;

    public Action<bool> OnTechnicalError;
    
}
