/*
 * Shows a remote picture on one or two RawImage components, looking it up first in a texture
 * dictionary shared by all instances and keyed by URL, then in a file under the persistent data
 * path, and only then downloading it. The first instance to wake creates the shared SaveManager
 * and reads the saved list of cached file and URL pairs. It then preloads each existing file into
 * the dictionary. LoadImage records the requested URL, shows the default picture and starts
 * StartDownload. The result is applied only if its URL is still the latest request, and a
 * downloaded picture with a cache location is written to disk as PNG. OnImageReady is raised
 * whenever a picture is shown.
 */
using Framework.Global;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using EldaRix.Managers;
using EldaRix.Enums;

namespace Norvanor.UI
{
    public class UIURLImage : MonoBehaviour
    {
        /// <summary>
        /// Entry i of CacheLocations pairs with entry i of CacheURLs, and Awake reads both lists by
        /// the same index, so entries must always be appended to both together. The list is saved
        /// and loaded through the SaveManager under the name textureCacheList.
        /// </summary>
        [System.Serializable]
        public class TextureCacheList
        {
            public List<string> CacheLocations;
            public List<string> CacheURLs;

            public TextureCacheList()
            {
                CacheLocations = new List<string>();
                CacheURLs = new List<string>();
            }
        }

        #region variables
        private const bool LogVerbose = false;

        private string m_ImageUrl;
        private string m_Error;
        /// <summary>
        /// Shared by every instance and keyed by URL. It is filled by the Awake preload and by
        /// loads on instances that keep the runtime cache, and StartDownload checks it before
        /// touching disk or network.
        /// </summary>
        private static Dictionary<string, Texture2D> m_runtime_texture_cache = new Dictionary<string, Texture2D>();
        [SerializeField]
        RawImage RawImage;
        [SerializeField]
        RawImage RawImageExtra;
        [SerializeField]
        bool m_AdjustRectToMatchAspect;
        [SerializeField]
        Texture2D m_DefaultImage;
        [SerializeField]
        bool m_KeepRuntimeTextureCache;
        [SerializeField]
        Texture2D m_URLImage;
        public UnityAction<Texture2D> OnImageReady;
        /// <summary>
        /// Static and shared. A non-null saveManager also marks that Awake's one-time setup has
        /// already run.
        /// </summary>
        static SaveManager saveManager;
        static TextureCacheList textureCacheList;

        public RawImage GetRawImage()
        {
            return this.RawImage;
        }
        
        /// <summary>
        /// Falls back to the default picture while nothing is loaded, so it is null only when both
        /// are null.
        /// </summary>
        public Texture2D URLImage
        {
            get
            {
                if (m_URLImage == null)
                {
                    return m_DefaultImage;
                }
                else
                {
                    return m_URLImage;
                }
            }
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }
        #endregion

        #region mono funcions

        /// <summary>
        /// saveManager is assigned before the preload loop runs, so later instances return at once
        /// even while the first is still preloading. Task.Yield lets frames continue between file
        /// decodes.
        /// </summary>
        async void Awake()
        {
            if (saveManager != null)
            {
                return;
            }

            saveManager = new SaveManager(StorageMethod.JSON);
            textureCacheList = saveManager.LoadFromFile<TextureCacheList>("textureCacheList");

            // A missing or empty saved list starts a fresh one and skips the preload.
            if (textureCacheList == null || textureCacheList.CacheLocations.Count == 0)
            {
                textureCacheList = new TextureCacheList();
                return;
            }
            

            for (int i = 0; i < textureCacheList.CacheLocations.Count; i++)
            {
                var filepath = GetFilePath(textureCacheList.CacheLocations[i]);
                // Missing files are skipped, and a URL already in the dictionary is not added
                // again, so a duplicate URL in the list is decoded only once.
                if (File.Exists(filepath) && !m_runtime_texture_cache.ContainsKey(textureCacheList.CacheURLs[i]))
                {
                    var _bytes =  File.ReadAllBytes(filepath);
                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                    // picture.
                    Texture2D _texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    _texture.LoadImage(_bytes);
                    _texture.Apply();
                    
                    m_runtime_texture_cache.Add(textureCacheList.CacheURLs[i], _texture);
                    await Task.Yield();
                }
            }
        }
        #endregion

        #region public functions

        /// <summary>
        /// An empty URL shows the default without changing m_ImageUrl. If the same URL is requested
        /// again with discardLastLoad false, the current picture is shown again and no request is
        /// made. While the first download is still pending, that is the default picture.
        /// </summary>
        public void LoadImage(string url, string cacheLocation = null, bool discardLastLoad = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                AssignDefaultImage();
                return;
            }

            if (m_ImageUrl == url && !discardLastLoad)
            {
                SetRawImage(URLImage);
                OnImageReady?.Invoke(URLImage);
                return;
            }

            m_ImageUrl = url;
            // Clears the previous texture and shows the default, so the old picture does not stay
            // visible while the new one loads.
            Reset();
            // The coroutine runs on UniversalMonoBehaviour.Instance, not on this component, so it
            // is not tied to this object's active state. The URL check near its end handles
            // results that arrive after a newer request.
            UniversalMonoBehaviour.Instance.StartCoroutine(StartDownload(url, cacheLocation));
        }

        public void Reset()
        {
            AssignDefaultImage();
            if (m_URLImage != null && !m_KeepRuntimeTextureCache && !m_runtime_texture_cache.ContainsValue(m_URLImage))
            {
                Destroy(m_URLImage);
            }
            m_URLImage = null;
        }
        #endregion

        #region private functions

        IEnumerator StartDownload(string url, string cacheLocation = null)
        {
            // A memory hit is shown at once. The latest-request check and the disk write further
            // down are never reached.
            if (UIURLImage.m_runtime_texture_cache.ContainsKey(url))
            {
                m_URLImage = UIURLImage.m_runtime_texture_cache[url];
                SetRawImage(URLImage);
                OnImageReady?.Invoke(m_URLImage);
                yield break;
            }

            // With a null or empty cacheLocation the path ends in a slash, and both disk steps are
            // skipped by their IsNullOrEmpty checks.
            string filepath = GetFilePath(cacheLocation);

            byte[] _bytes;
            Texture2D _texture;
            
            if (!string.IsNullOrEmpty(cacheLocation) && File.Exists(filepath))
            {
                _bytes = File.ReadAllBytes(filepath);
                _texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                _texture.LoadImage(_bytes);
                _texture.Apply();

                if (m_KeepRuntimeTextureCache)
                {
                    if (m_runtime_texture_cache.ContainsKey(url))
                    {
                        m_runtime_texture_cache[url] = _texture;
                    }
                    else
                    {
                        m_runtime_texture_cache.Add(url, _texture);
                    }

                    if (textureCacheList == null)
                    {
                        textureCacheList = new TextureCacheList();
                    }

                    // The pair is recorded and saved only when this location is not already
                    // listed.
                    if (!textureCacheList.CacheLocations.Contains(cacheLocation))
                    {
                        textureCacheList.CacheLocations.Add(cacheLocation);
                        textureCacheList.CacheURLs.Add(url);
                        saveManager.SaveToFile<TextureCacheList>(textureCacheList, "textureCacheList");
                    }
                }
            }
            else
            {
                var _request = new UnityWebRequest(url);
                _request.downloadHandler = new DownloadHandlerTexture();
                var _operation = _request.SendWebRequest();
                _operation.priority = 4;
                yield return _operation;
                // On failure the error is kept and the coroutine ends. The default picture set by
                // Reset stays shown, and OnImageReady is not raised.
                if (_request.isHttpError || _request.isNetworkError)
                {
                    m_Error = _request.error;
                    Debug.LogWarning("UIURLImage: Error in fetching image from url :" + _request.error + " \nURL : " + _request.url);
                    _request.Dispose();
                    yield break;
                }

                _texture = ((DownloadHandlerTexture)_request.downloadHandler).texture;
                _request.Dispose();

                if (m_KeepRuntimeTextureCache)
                {
                    if (m_runtime_texture_cache.ContainsKey(url))
                    {
                        m_runtime_texture_cache[url] = _texture;
                    }
                    else
                    {
                        m_runtime_texture_cache.Add(url, _texture);
                    }

                    if (textureCacheList == null)
                    {
                        textureCacheList = new TextureCacheList();
                    }

                    // Unlike the disk branch, the pair is appended without checking for an
                    // existing entry, and cacheLocation may be null here. Awake skips such entries
                    // because their path is not an existing file.
                    textureCacheList.CacheLocations.Add(cacheLocation);
                    textureCacheList.CacheURLs.Add(url);
                    saveManager.SaveToFile<TextureCacheList>(textureCacheList, "textureCacheList");
                }
            }

            // Only the newest request of a component still alive may change the picture. An older
            // download that finishes after a later LoadImage is not shown, but it is still cached
            // and written below, and then freed unless the cache keeps it.
            if (url == m_ImageUrl && this != null)
            {
                m_URLImage = _texture;
                SetRawImage(URLImage);
                OnImageReady?.Invoke(m_URLImage);
            }

            // Runs only after a download, since a disk hit means the file exists. The folder is
            // created before the write.
            if (!string.IsNullOrEmpty(cacheLocation) && !File.Exists(filepath))
            {
                CreateDirectories(filepath);
                File.WriteAllBytes(GetFilePath(cacheLocation), _texture.EncodeToPNG());
            }

            if (_texture != m_URLImage && !m_KeepRuntimeTextureCache)
            {
                Destroy(_texture);
            }

            yield return null;
        }

        private void AssignDefaultImage()
        {
            if (m_DefaultImage != null)
            {
                SetRawImage(m_DefaultImage);
                OnImageReady?.Invoke(m_DefaultImage);
            }
        }

        /// <summary>
        /// Worked example, with this rect at 200x100 so the longer side is 200: a 300x600 texture
        /// (aspect 0.5) gives 100x200, an 800x400 texture (aspect 2) gives 200x100, and a square
        /// texture gives 200x200. The texture must not be null while adjusting is on.
        /// </summary>
        void SetRawImage(Texture2D texture)
        {
            if (m_AdjustRectToMatchAspect)
            {
                var _rawImageRectTransform = this.GetComponent<RectTransform>();
                var _oldWidth = _rawImageRectTransform.sizeDelta.x;
                var _oldHeight = _rawImageRectTransform.sizeDelta.y;

                var _requiredAspect = (float)texture.width / texture.height;
                float _absRectSize = _oldWidth > _oldHeight ? _oldWidth : _oldHeight;

                var _newSizeDelta = new Vector2(_absRectSize, _absRectSize);
                
                if (_requiredAspect < 1f)
                {
                    _newSizeDelta = new Vector2(_absRectSize * _requiredAspect, _absRectSize);
                }
                else if (_requiredAspect > 1f)
                {
                    _newSizeDelta = new Vector2(_absRectSize, _absRectSize / _requiredAspect);
                }

                _rawImageRectTransform.sizeDelta = _newSizeDelta;
            }

            if (RawImage != null) RawImage.texture = texture;
            if (RawImageExtra != null) RawImageExtra.texture = texture;
        }

        private string GetFilePath(string cacheLocation)
        {
            return Application.persistentDataPath + "/" + cacheLocation;
        }

        /// <summary>
        /// Uses everything before the last slash as the folder. Paths built by GetFilePath always
        /// contain one.
        /// </summary>
        private void CreateDirectories(string path)
        {
            var _i = path.LastIndexOf('/');
            var _folders = path.Substring(0, _i);
            if (!Directory.Exists(_folders))
            {
                Directory.CreateDirectory(_folders);
            }
        }

        private void OnDestroy()
        {
            // A texture the shared dictionary refers to stays alive: every texture of an instance
            // that keeps the runtime cache, and a cache hit shown by any instance.
            if (m_URLImage != null && !m_KeepRuntimeTextureCache && !m_runtime_texture_cache.ContainsValue(m_URLImage))
            {
                Destroy(m_URLImage);
            }
        }
        #endregion
    }
}
