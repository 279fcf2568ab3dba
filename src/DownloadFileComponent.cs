/*
 * Fetches card and banner images, JSON data files and asset bundles through coroutines run on the
 * shared CoroutineController, so this plain class needs no MonoBehaviour. The public methods build
 * a URL, a cache subfolder and, for JSON, a decryption key pair, then start a worker. Image and
 * JSON workers first read a copy under persistentDataPath. On a read error they fetch from the
 * network and save what they got. Each hands the caller its result, or null on failure. Bundles go
 * through Unity's cache, keyed by VERSION_FOR_DOWNLOAD.
 */
using System;
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.IO;

public class DownloadFileComponent {
    #region 共用 ENUM變數
    public enum FileType {
        PNG,
        JPG,
        TXT
    }

    /// <summary>
    /// Each value except OTHER gives, as its lowercase name, the PlayerPrefs key under which
    /// DownloadJsonWorker stores the hash of the last download.
    /// </summary>
    public enum JsonFileType
    {
        UPDATE,
        CARDALL,
        STAGEALL,
        CARDAPPEAR,
        OTHER
    }
    #endregion

    #region PUBLIC VARIABLES

    /**
     * 為控制 WWW 載入圖片時的快取版號，只要調高此數字，則會強制更新 Cache 裡的圖片
    */
    public static int VERSION_FOR_DOWNLOAD = 9;
    #endregion

    #region QUIZRPG URL
    /**
     * 圖片檔網址
     */
    public void DownloadQuizRPGSprite(GameObject go, int id, Spirit.SpriteType spriteType, Action<Sprite> result, UIEventListener.FloatDelegate listener)
    {

        // Card ids are zero-padded to five digits. For example, id 42 as Small gives
        // card_00042_0.png under small/. An unmatched sprite type leaves url and path empty.
        string picURL = "http://i.quiz.brarovik.jp/img/card/";
        string url = string.Empty;
        string path = string.Empty;
        // 512x512 with a centred pivot is the default, and only Small overrides it, to 128x128.
        float width = 512.0f;
        float height = 512.0f;
        float xPivot = 0.5f;
        float yPivot = 0.5f;

        // The suffix _0, _1 or _2 picks the size variant. path names the local cache subfolder, so
        // each size is stored apart.
        switch (spriteType)
        {
            case Spirit.SpriteType.Small:
                path = "small";
                url = picURL + "small/card_" + id.ToString("D5") + "_0.png";
                width = 128.0f;
                height = 128.0f;
                break;

            case Spirit.SpriteType.Middle:
                path = "middle";
                url = picURL + "middle/card_" + id.ToString("D5") + "_1.png";
                break;

            case Spirit.SpriteType.Big:
                path = "big";
                url = picURL + "big/card_" + id.ToString("D5") + "_2.png";
                break;

            default:
                break;
        }

        // An empty filename makes the worker take the file name from the URL.
        this.DownloadSprite(go, url, path, string.Empty, DownloadFileComponent.FileType.PNG, result, new Rect(0.0f, 0.0f, width, height), new Vector2(xPivot, yPivot), listener);
    }

    // 下載旅遊的LOGO
    public void DownloadTourBannerSprite(GameObject go, string url, Action<Sprite> result, UIEventListener.FloatDelegate listener)
    {
        // The url argument is relative and is appended to GlobalObjects.PicURL. Banners are cached
        // under the Banner folder.
        string picURL = GlobalObjects.PicURL;
        float width = 530.0f;
        float height = 254.0f;
        float xPivot = 0.5f;
        float yPivot = 0.5f;

        this.DownloadSprite(go, picURL + url, "Banner", string.Empty, DownloadFileComponent.FileType.PNG, result, new Rect(0.0f, 0.0f, width, height), new Vector2(xPivot, yPivot), listener);
    }
    #endregion

    public void DownloadMASprite(GameObject go, int id, Spirit.SpriteType spriteType, Action<Sprite> result, UIEventListener.FloatDelegate listener = null)
    {
        // Ids of zero or below return at once and the callback is never called, so a caller
        // waiting on it never gets even a null.
        if (id > 0)
        {
            string picURL = GlobalObjects.PicURL;
            string url = string.Empty;
            string path = string.Empty;
            float width = 512.0f;
            float height = 512.0f;
            float xPivot = 0.5f;
            float yPivot = 0.5f;

            switch (spriteType)
            {
                case Spirit.SpriteType.Small:
                    path = "small";
                    // Files sit directly under PicURL as the padded id plus a suffix. Middle uses
                    // _3 and Deck uses _1, so id 7 as Deck gives 00007_1.png, cached under deck.
                    url = picURL + id.ToString("D5") + "_0.png";
                    width = 128.0f;
                    height = 128.0f;
                    break;
                case Spirit.SpriteType.Middle:
                    path = "middle";
                    url = picURL + id.ToString("D5") + "_3.png";
                    break;
                case Spirit.SpriteType.Big:
                    path = "big";
                    url = picURL + id.ToString("D5") + "_2.png";
                    break;
                case Spirit.SpriteType.Deck:
                    path = "deck";
                    //數字+_1.png;
                    url = picURL + id.ToString("D5") + "_1.png";
                    width = 128.0f;
                    // Deck images are 128 wide by 256 tall, while the other types are square.
                    height = 256.0f;
                    break;
                default:
                    break;
            }

            this.DownloadSprite(go, url, path, string.Empty, DownloadFileComponent.FileType.PNG, result, new Rect(0.0f, 0.0f, width, height), new Vector2(xPivot, yPivot), listener);
        }
    }


    public void DownloadMATexture2D(GameObject go, int id, Spirit.SpriteType spriteType, Action<Texture2D> result, UIEventListener.FloatDelegate listener)
    {
        // Builds the same URL and subfolder as DownloadMASprite. Both cache to the same files, so
        // a file saved by one is found on disk by the other.
        if (id > 0)
        {
            string picURL = GlobalObjects.PicURL;
            string url = string.Empty;
            string path = string.Empty;
            float width = 512.0f;
            float height = 512.0f;
            float xPivot = 0.5f;
            float yPivot = 0.5f;

            switch (spriteType)
            {
                case Spirit.SpriteType.Small:
                    path = "small";
                    url = picURL + id.ToString("D5") + "_0.png";
                    width = 128.0f;
                    height = 128.0f;
                    break;
                case Spirit.SpriteType.Middle:
                    path = "middle";
                    url = picURL + id.ToString("D5") + "_3.png";
                    break;
                case Spirit.SpriteType.Big:
                    path = "big";
                    url = picURL + id.ToString("D5") + "_2.png";
                    break;
                case Spirit.SpriteType.Deck:
                    path = "deck";
                    //數字+_1.png;
                    url = picURL + id.ToString("D5") + "_1.png";
                    width = 128.0f;
                    height = 256.0f;
                    break;
                default:
                    break;
            }

            this.DownloadTexture2D(go, url, path, string.Empty, DownloadFileComponent.FileType.PNG, result, new Rect(0.0f, 0.0f, width, height), new Vector2(xPivot, yPivot), listener);
        }
    }

    #region FB URL
    public void DownloadFBSprite(GameObject go, string fbid, string url, Action<Sprite> result, UIEventListener.FloatDelegate listener)
    {
        // The fbid is used as the cache file name instead of the URL's last segment. Files are
        // stored under fb/.
        string path = "fb/";
        this.DownloadSprite(go, url, path, fbid, DownloadFileComponent.FileType.JPG, result, new Rect(0.0f, 0.0f, 100.0f, 100.0f), new Vector2(0.5f, 0.5f), listener);
    }
    #endregion
    public void DownloadBattleSceneBundle(GameObject go, int sceneID, Action<AssetBundle> result, UIEventListener.FloatDelegate listener = null)
    {
        string path = "scene/";
        // The path always points into the android folder of streamingAssets. For example, sceneID
        // 3 gives battle_03.unity3d, since "00" pads to at least two digits.
        string bundlePath = Path.Combine (Path.Combine (Application.streamingAssetsPath, "android"), "battle_" + sceneID.ToString("00")+ ".unity3d");
        LogUtil.Info("unsupport platform");
        LogUtil.Info("bundlePath: " + bundlePath);

        // The bundle is cached by Unity's cache system, not in the persistent-data folders used
        // for images.
        this.DownloadBundle(go, bundlePath, path, result, listener);
    }

    #region METHOD
    /// <summary>
    /// 下載圖片檔
    /// </summary>
    /// <param name="go">下載圖檔的UnityGameObject</param>
    /// <param name="url">下載圖片的網址（為完整URL，包含 http://）</param>
    /// <param name="path">下載的圖檔該存到裝置裡的路徑（為相對路徑，會自動轉換成裝置目錄下的絕對路徑）</param>
    /// <param name="filename">下載的圖檔，包含副檔名（可為空字串 string.Empty，則會自動讀取URL裡的檔名，和副檔名）</param>
    /// <param name="fileType">下載的圖檔副檔名，除非檔名空字串，不然此參數將被替代</param>
    /// <param name="result">下載成功後，下載下來的 Sprite</param>
    /// <param name="spriteRect">圖片要切成 Sprite 的範圍區域</param>
    /// <param name="pivot">Sprite 的中心點</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadSprite(GameObject go, string url, string path, string filename, DownloadFileComponent.FileType fileType, Action<Sprite> result, Rect spriteRect, Vector2 pivot, UIEventListener.FloatDelegate listener = null)
    {
        // Returns at once. The sprite, or null, reaches result some frames later, when the worker
        // finishes.
        CoroutineController.GetInstance().StartCoroutine(DownloadSpriteWorker(go, url, path, filename, fileType, result, spriteRect, pivot, listener));
    }

    public void DownloadTexture2D(GameObject go, string url, string path, string filename, DownloadFileComponent.FileType fileType, Action<Texture2D> result, Rect spriteRect, Vector2 pivot, UIEventListener.FloatDelegate listener)
    {
        CoroutineController.GetInstance().StartCoroutine(DownloadTexture2DWorker(go, url, path, filename, fileType, result, spriteRect, pivot, listener));
    }

    /// <summary>
    /// 下載 AssetBundle 後進行快取
    /// </summary>
    /// <param name="url">Assets 封裝包的檔名與路徑</param>
    /// <param name="result">回呼</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadBundle(GameObject go, string url, string path, Action<AssetBundle> result, UIEventListener.FloatDelegate listener)
    {
        // The cache entry is keyed by url and VERSION_FOR_DOWNLOAD.
        CoroutineController.GetInstance().StartCoroutine(DownloadBundleAndCache(go, url, result, listener));
    }

    /// <summary>
    /// 下載 JSON 後儲存到暫存
    /// </summary>
    /// <param name="url">Json 的網址</param>
    /// <param name="version">版本號，用於組成檔名</param>
    /// <param name="result">Json 轉換成 JSONNode 的物件</param>
    /// <param name="forceDownload">是否強制更新本地端的 JSON（普遍來說檔名有 hash 就算強制下載都是一樣的，除非是 VERSION.json 版本檔，設為 true 則會強制下載最新的）</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadUpdateJson(GameObject go, string url, string version, Action<JSONNode> result, bool forceDownload = false, UIEventListener.FloatDelegate listener = null)
    {
        // This key and iv reach Common.Decrypt only when the file name ends in .enc or does not
        // end in .json.
        string key = "UPDATE_JSON_KEY_PLACEHOLDER_0001";
        string iv = "UPDATE_JSON_IV01";

        // For example, version 12 gives update.12. That name is both the cache file name and the
        // tail of the request URL, url + fileName. It does not end in .enc, so the worker keeps an
        // empty hash: the md5 mismatch after decryption is only logged, and parsing goes on.
        string fileName = string.Format("update.{0}", version);

        CoroutineController.GetInstance().StartCoroutine(DownloadJsonWorker(go, url, fileName, JsonFileType.UPDATE, key, iv, result, forceDownload, listener));
    }

    /// <summary>
    /// 下載 JSON 後儲存到暫存
    /// </summary>
    /// <param name="url">Json 的網址</param>
    /// <param name="hash">hash 做版本控管（防止使用者 Cache）</param>
    /// <param name="result">Json 轉換成 JSONNode 的物件</param>
    /// <param name="forceDownload">是否強制更新本地端的 JSON（普遍來說檔名有 hash 就算強制下載都是一樣的，除非是 VERSION.json 版本檔，設為 true 則會強制下載最新的）</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadCardAllJson(GameObject go, string url, string hash, Action<JSONNode> result, bool forceDownload = false, UIEventListener.FloatDelegate listener = null)
    {
        string key = "CARDALL_JSON_KEY_PLACEHOLDER_001";
        string iv = "CARDALL_JSON_IV1";

        // hash is used as the file name: it is appended to url and names the cached file. When it
        // ends in .enc, the part before the extension is checked against the MD5 of the decrypted
        // text.
        CoroutineController.GetInstance().StartCoroutine(DownloadJsonWorker(go, url, hash, JsonFileType.CARDALL, key, iv, result, forceDownload, listener));
    }

    /// <summary>
    /// 下載 JSON 後儲存到暫存
    /// </summary>
    /// <param name="url">Json 的網址</param>
    /// <param name="hash">hash 做版本控管（防止使用者 Cache）</param>
    /// <param name="result">Json 轉換成 JSONNode 的物件</param>
    /// <param name="forceDownload">是否強制更新本地端的 JSON（普遍來說檔名有 hash 就算強制下載都是一樣的，除非是 VERSION.json 版本檔，設為 true 則會強制下載最新的）</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadStageAllJson(GameObject go, string url, string hash, Action<JSONNode> result, bool forceDownload = false, UIEventListener.FloatDelegate listener = null)
    {
        string key = "STAGEALL_JSON_KEY_PLACEHOLDER_01";
        string iv = "STAGEALL_JSONIV1";

        // Same flow as DownloadCardAllJson, with its own key pair and STAGEALL as the PlayerPrefs
        // slot.
        CoroutineController.GetInstance().StartCoroutine(DownloadJsonWorker(go, url, hash, JsonFileType.STAGEALL, key, iv, result, forceDownload, listener));
    }

    /// <summary>
    /// 下載 JSON 後儲存到暫存
    /// </summary>
    /// <param name="url">Json 的網址</param>
    /// <param name="hash">hash 做版本控管（防止使用者 Cache）</param>
    /// <param name="result">Json 轉換成 JSONNode 的物件</param>
    /// <param name="forceDownload">是否強制更新本地端的 JSON（普遍來說檔名有 hash 就算強制下載都是一樣的，除非是 VERSION.json 版本檔，設為 true 則會強制下載最新的）</param>
    /// <param name="listener">下載 progress callback</param>
    public void DownloadCardAppearJson(GameObject go, string url, string hash, Action<JSONNode> result, bool forceDownload = false, UIEventListener.FloatDelegate listener = null)
    {
        string key = "CARDAPPEAR_JSON_KEY_PLACEHOLDER1";
        string iv = "CARDAPPEAR_IV_01";

        // Same flow as DownloadCardAllJson, with its own key pair and CARDAPPEAR as the
        // PlayerPrefs slot.
        CoroutineController.GetInstance().StartCoroutine(DownloadJsonWorker(go, url, hash, JsonFileType.CARDAPPEAR, key, iv, result, forceDownload, listener));
    }
    #endregion

    #region WORKER
    /// <summary>
    /// 下載圖片檔 WORKER
    /// </summary>
    /// <param name="go">下載圖檔的UnityGameObject</param>
    /// <param name="url">下載圖片的網址（為完整URL，包含 http://）</param>
    /// <param name="path">下載的圖檔該存到裝置裡的路徑（為相對路徑，會自動轉換成裝置目錄下的絕對路徑）</param>
    /// <param name="filename">下載的圖檔，包含副檔名（可為空字串 string.Empty，則會自動讀取URL裡的檔名，和副檔名）</param>
    /// <param name="fileType">下載的圖檔副檔名，除非檔名空字串，不然此參數將被替代</param>
    /// <param name="result">下載成功後，下載下來的 Sprite</param>
    /// <param name="spriteRect">圖片要切成 Sprite 的範圍區域</param>
    /// <param name="pivot">Sprite 的中心點</param>
    /// <param name="listener">下載 progress callback</param>
    private IEnumerator DownloadSpriteWorker(GameObject go, string url, string path, string filename, DownloadFileComponent.FileType fileType, Action<Sprite> result, Rect spriteRect, Vector2 pivot, UIEventListener.FloatDelegate listener)
    {
        Sprite sprite = new Sprite();

        // Compared only with string.Empty, so a null filename is kept, and Path.Combine below
        // throws on it.
        if (filename == string.Empty)
        {
            filename = Path.GetFileName(url);
        }

        // Images live at persistentDataPath/sprite/<path>/<filename>. Only the sprite root is made
        // here, and the subfolder is made just before writing.
        string spriteDirectory = Path.Combine(Application.persistentDataPath, "sprite");

        if (!Directory.Exists(spriteDirectory))
        {
            Directory.CreateDirectory(spriteDirectory);
        }

        spriteDirectory = Path.Combine(spriteDirectory, path);

        string fullpath = Path.Combine(spriteDirectory, filename);
        WWW wwwData = new WWW("file://" + fullpath);
        Texture2D temp = null;

        yield return wwwData;

        if (wwwData.error != null)
        {
            LogUtil.Info(wwwData.error);

            // This network request replaces wwwData, so the checks after this block see the
            // network result, not the local one.
            wwwData = new WWW(url);

            if (listener != null)
            {
                // Progress is polled in a separate coroutine on the same host while this one
                // waits.
                CoroutineController.GetInstance().StartCoroutine(DownloadProgress(go, wwwData, listener));
            }

            yield return wwwData;

            if (wwwData.error == null)
            {
                byte[] bytes = null;
                temp = wwwData.texture;
                // The texture is re-encoded as PNG before saving, so a JPG source is written as
                // PNG bytes under its original name.
                bytes = temp.EncodeToPNG();

                if (!Directory.Exists(spriteDirectory))
                {
                    Directory.CreateDirectory(spriteDirectory);
                }

                // A failed network fetch writes nothing, so the next call for the same file tries
                // the network again.
                File.WriteAllBytes(fullpath, bytes);
            }
        }
        else
        {
            if (listener != null)
            {
                // A cache hit reports 100 at once instead of polling.
                listener(go, 100);
            }
        }

        if (wwwData.error == null)
        {
            // temp is already set when the image came from the network. On a cache hit it is read
            // from the local request here.
            if (temp == null)
            {
                temp = wwwData.texture;
            }
            // The sprite covers the whole texture at 100 pixels per unit, with the caller's pivot.
            sprite = Sprite.Create(temp, new Rect(0, 0, temp.width, temp.height), pivot, 100.0f);

            if (result != null)
            {
                result(sprite);
            }
        }
        else
        {
            LogUtil.Info("Download Failed : " + wwwData.error);
            // On failure the callback still runs, with null, so callers must handle a null sprite.
            if (result != null)
            {
                result(null);
            }
        }
    }

    /// <summary>
    /// Follows the same cache-then-network path as DownloadSpriteWorker, with the same folder
    /// layout, but hands back the texture itself instead of a Sprite.
    /// </summary>
    private IEnumerator DownloadTexture2DWorker(GameObject go, string url, string path, string filename, DownloadFileComponent.FileType fileType, Action<Texture2D> result, Rect spriteRect, Vector2 pivot, UIEventListener.FloatDelegate listener)
    {
        Sprite sprite = new Sprite();

        if (filename == string.Empty)
        {
            filename = Path.GetFileName(url);
        }

        string spriteDirectory = Path.Combine(Application.persistentDataPath, "sprite");

        if (!Directory.Exists(spriteDirectory))
        {
            Directory.CreateDirectory(spriteDirectory);
        }

        spriteDirectory = Path.Combine(spriteDirectory, path);

        string fullpath = Path.Combine(spriteDirectory, filename);
        WWW wwwData = new WWW("file://" + fullpath);

        yield return wwwData;

        if (wwwData.error != null)
        {
            LogUtil.Info(wwwData.error);

            wwwData = new WWW(url);

            if (listener != null)
            {
                CoroutineController.GetInstance().StartCoroutine(DownloadProgress(go, wwwData, listener));
            }

            yield return wwwData;

            if (wwwData.error == null)
            {
                byte[] bytes = null;
                bytes = wwwData.texture.EncodeToPNG();

                if (!Directory.Exists(spriteDirectory))
                {
                    Directory.CreateDirectory(spriteDirectory);
                }

                File.WriteAllBytes(fullpath, bytes);
            }
        }
        else
        {
            if (listener != null)
            {
                listener(go, 100);
            }
        }

        if (wwwData.error == null)
        {
            if (result != null)
            {
                // The texture comes from whichever request succeeded, the local file or the
                // network.
                result(wwwData.texture);
            }
        }
        else
        {
            LogUtil.Info("Download Failed : " + wwwData.error);
            if (result != null)
            {
                result(null);
            }
        }
    }

    private IEnumerator DownloadJsonWorker(GameObject go, string url, string filename, DownloadFileComponent.JsonFileType fileType, string key, string iv, Action<JSONNode> result, bool forceDownload, UIEventListener.FloatDelegate listener)
    {

        string jsonDirectory = Path.Combine(Application.persistentDataPath, "json");
        // hash stays empty unless the file name ends in .enc. For example, abc123.enc gives hash
        // abc123.
        string hash = string.Empty;

        if (filename.EndsWith(".enc"))
        {
            hash = Path.GetFileNameWithoutExtension(filename);
        }

        if (!Directory.Exists(jsonDirectory))
        {
            Directory.CreateDirectory(jsonDirectory);
        }

        string fullpath = Path.Combine(jsonDirectory, filename);
        WWW wwwData = new WWW("file://" + fullpath);

        yield return wwwData;

        // With forceDownload, even a good local copy is refetched and then overwritten.
        if ((wwwData.error != null) || forceDownload)
        {
            if (wwwData.error != null)
            {
                LogUtil.Info(wwwData.error);
            }

            // The remote address is url followed directly by the file name, with no separator
            // added.
            wwwData = new WWW(url + filename);

            if (listener != null)
            {
                CoroutineController.GetInstance().StartCoroutine(DownloadProgress(go, wwwData, listener));
            }

            yield return wwwData;

            if (wwwData.error == null)
            {
                if (fileType != JsonFileType.OTHER)
                {
                    // The hash is stored under the lowercase type name, for example cardall. For
                    // names without .enc an empty string is stored.
                    PlayerPrefs.SetString(fileType.ToString().ToLower(), hash);
                }

                // The raw downloaded text is cached, still encrypted when it was sent that way, so
                // decryption runs again on every load.
                File.WriteAllText(fullpath, wwwData.text);
            }
        }
        else
        {
            if (listener != null)
            {
                listener(go, 100);
            }
        }

        if (wwwData.error == null)
        {
            string data = wwwData.text;
            LogUtil.Info(data);

            // Files ending in .enc, and any file not ending in .json, are decrypted. Only plain
            // .json names skip this.
            if (filename.EndsWith(".enc") || (filename.EndsWith(".json") == false))
            {
                data = Common.Decrypt(data, key, iv);
                LogUtil.Info(data);

                // A mismatch rejects the data only when a hash is known. The cached file is
                // deleted so the next call downloads it again, and the callback gets null. With an
                // empty hash the mismatch is only logged.
                if (hash != Common.Md5Sum(data))
                {
                    LogUtil.Info("Error !!! hash not equal to md5");

                    if (hash != string.Empty)
                    {
                        if (File.Exists(fullpath))
                        {
                            File.Delete(fullpath);
                        }

                        if (result != null)
                        {
                            result(null);
                        }

                        yield break;
                    }
                }
            }

            // Parse failures are caught so the callback still fires, with null.
            try
            {
                JSONNode json = JSON.Parse(data);

                if (result != null)
                {
                    result(json);
                }
            }
            catch (Exception e)
            {
                LogUtil.Info("JSON Parse Error: " + e.Message);
                if (result != null)
                {
                    result(null);
                }
            }
        }
        else
        {
            LogUtil.Info("Download Failed!");
            LogUtil.Info(wwwData.error);

            if (result != null)
            {
                result(null);
            }
        }
    }

    /// <summary>
    /// Reports progress in percent until it reaches 100 or the request errors. The listener gets -1
    /// on an error.
    /// </summary>
    private IEnumerator DownloadProgress(GameObject go, WWW wwwData, UIEventListener.FloatDelegate listener)
    {
        // The first reading is floored and later ones are rounded up. For example, a progress of
        // 0.991 reads 99 the first time and 100 after a wait.
        int progress = (int)Math.Floor(wwwData.progress * 100);

        while ((wwwData.error == null) && (progress <= 100))
        {
            listener(go, progress);

            if (progress == 100)
                break;

            // Polls every half second of scaled time, so the listener sees at most two updates per
            // second.
            yield return new WaitForSeconds(0.5f);

            progress = (int)Math.Ceiling(wwwData.progress * 100);
        }

        // A request that fails while being polled gets one final -1 report.
        if (wwwData.error != null)
        {
            listener(go, -1);
        }
    }

    private IEnumerator DownloadBundleAndCache(GameObject go, string url, Action<AssetBundle> result, UIEventListener.FloatDelegate listener)
    {
        LogUtil.Info("Download bundle url: " + url);

        // Caching must be ready before LoadFromCacheOrDownload, so this yields one frame at a time
        // until it is.
        while (!Caching.ready)
            yield return null;

        // The cached copy is keyed by url and VERSION_FOR_DOWNLOAD, so raising that number forces
        // a new download. The using block disposes the request once the bundle has been handed
        // over.
        using (WWW wwwData = WWW.LoadFromCacheOrDownload(url, VERSION_FOR_DOWNLOAD))
        {
            if (listener != null)
            {
                CoroutineController.GetInstance().StartCoroutine(DownloadProgress(go, wwwData, listener));
            }

            yield return wwwData;

            if (wwwData.error != null)
            {
                LogUtil.Info("WWW download had an error:" + wwwData.error);

                if (result != null)
                {
                    result(null);
                }
            }
            else
            {
                // The bundle is read from the finished request and passed to the caller's
                // callback.
                AssetBundle bundle = wwwData.assetBundle;
                if (result != null)
                {
                    result(bundle);
                }
            }
        }
    }
    #endregion
}
