/*
 * Holds the video material and player prefabs, and hands out new instances: a material copy, or a
 * player parented under this object.
 */
using UnityEngine;
using Norvanor.Player;

public class VideoPlayerUtils : Singleton<VideoPlayerUtils>
{
  public Material NewVideoMaterialInstance => Instantiate(videoMaterial);

  /// <summary>
  /// Uses the editor prefab inside the Editor and the Android prefab everywhere else.
  /// </summary>
  private IPlayer VideoPlayerPrefab => Application.isEditor ? EditorPrefabItem : AndroidPrefabItem;
  public IPlayer NewPlayerInstance => Instantiate(VideoPlayerPrefab, transform);

  [SerializeField] private Material videoMaterial;
  [SerializeField] private IPlayer EditorPrefabItem;
  [SerializeField] private IPlayer AndroidPrefabItem;
}
