/*
 * An asset type, made from the editor's create menu, that pairs one build's settings with its
 * loaded font set.
 */
using Welratra.FontData;
using UnityEngine;
using UnityEngine.Networking;

[CreateAssetMenu(fileName = "Config", menuName = "Galroria/Config", order = 1001)]
public class SystemConfig : ScriptableObject
{
    public BuildConfig buildConfig;
    public FontContainer fontContainer;
}
