/*
 * What takes the remote's and the keyboard's keys while it has the focus (UniversalControl.Current).
 */
using UnityEngine;

public interface IUniversalControl
{
    GameObject gameObject { get; }
    void OnFocus(bool focus);
    void OnMenuButton();
    void OnBackButton();
    void OnNextButton();
    void OnPreviousButton();
    void OnEnterButton();
    void AnyKeyDown();
    void AnyKeyUp();
}
