/*
 * Keeps a single persistent instance that downloads cutscene asset bundles, swaps them and plays
 * the cutscene prefab inside. On Awake it also fetches a separate bundle from the streaming assets
 * folder into woozleBundle. A request runs LoadCutsceneFromAssetBundle, then FilterCutsceneID for
 * the folder, then LoadAssetBundle, which reuses the loaded bundle when the name matches or else
 * downloads. Finally LoadCutsceneFromBundle replaces the active cutscene held by
 * CutsceneResourceManager. A replaced bundle waits in unloadLoadedAssetBundle and is unloaded only
 * after the next cutscene asset has been looked up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class LoadAssetBundles : MonoBehaviour
{
    public static LoadAssetBundles instance = null;

    private AssetBundleCreateRequest bundleRequest;

    public AssetBundle currentlyLoadedAssetBundle;
    /// <summary>
    /// Bundle being replaced. It is kept until LoadCutsceneFromBundle has stopped or destroyed the
    /// cutscene built from it.
    /// </summary>
    public AssetBundle unloadLoadedAssetBundle;
    /// <summary>
    /// Index of the previous random pick. Because it starts at 0, the first random pick from two or
    /// more scenes is never index 0.
    /// </summary>
    public int lastRandom = 0;

    private UnityWebRequest request;

    public string url = "https://content-host.example/assetbundles/";
    public string persistenPath = "/cutscenes/";
    public string fileExtension = ".unity";

    AssetBundleCreateRequest woozle;
    public AssetBundle woozleBundle;

    public string assetPath;
    public string cutscenename;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A duplicate stops here and loads no bundle.
            Destroy(gameObject);
            return;
        }

        // Only the surviving instance persists across scene loads and starts the streaming-assets
        // download.
        DontDestroyOnLoad(gameObject);

        GenerateAssetbundlePath();
    }

    void Start()
    {

    }

    [ContextMenu("Clear Cache")]
    public void ClearCache()
    {
        // Empties Unity's download cache, so the next LoadFromCacheOrDownload fetches bundles
        // again instead of reusing cached version-0 copies.
        Caching.ClearCache();
    }

    private void GenerateAssetbundlePath()
    {
        string platform;

        if (Application.isEditor)
        {
            platform = "android";
        } else if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        } else
        {
            platform = "ios";
        }

        // Bundles loaded through LoadWoozle come from the streaming assets folder; cutscene
        // bundles are requested through persistenPath instead.
        assetPath = Application.streamingAssetsPath;
      

        LoadWoozle();
    }


    private void LoadWoozle()
    {
        string path = assetPath + "/woozle";

        StartCoroutine(DownloadWoozle(path));
    }
    IEnumerator DownloadWoozle(string path)
    {
        if (Application.isEditor)
            Debug.Log("Try to download: " + path);

        // With the version fixed at 0, a cached copy is reused whenever one exists.
        using (WWW www = WWW.LoadFromCacheOrDownload(path, 0))
        {
            Debug.Log(www.progress);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                if (Application.isEditor)
                {
                    Debug.Log("Cutscene not found " + www.error);
                }

                try
                {
                    // Reports the failure with the error text appended. The empty catch keeps a
                    // missing message manager from breaking the coroutine.
                    UnityMessageManager.Instance.SendMessageToRN("IssuesDownloadingWoozle" + www.error);
                }
                catch (System.Exception e)
                { }
            }
            else
            {
                // Wait for download to complete
                while (www.progress != 1.0)
                {
                    yield return new WaitForEndOfFrame();
                }

                woozleBundle = www.assetBundle;
                www.Dispose();
            }
        }
    }


    public void LoadCutsceneFromAssetBundle(string cutScene)
    {
        string filtercutscene = FilterCutsceneID(cutScene, false);
        Debug.Log("Filter path: " + filtercutscene);
        StartCoroutine(LoadAssetBundle(cutScene, filtercutscene));       
    }

    IEnumerator LoadAssetBundle(string cutScene, string path)
    {
        // LoadFromCacheOrDownload needs the cache system ready, so this polls once per frame.
        while (!Caching.ready)
        {
            Debug.Log("Waiting");
            yield return null;
        }
        yield return null;

        // Bundle folders and files are lower case; the device path before them keeps its case.
        string loadingPath = persistenPath + (path + "/" + cutScene).ToLower();
        // Example: for cutScene "Quiz_Animals_01", FilterCutsceneID gives "Quiz/Animals" and
        // loadingPath becomes "/cutscenes/quiz/animals/quiz_animals_01".
        Debug.Log("Try to load: " + loadingPath);
        // The comparison ignores case because the bundle is requested by a lowercased path while
        // cutScene keeps its case.
        if (currentlyLoadedAssetBundle != null && string.Equals(currentlyLoadedAssetBundle.name, cutScene, System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Same bundle is loaded");
            LoadCutsceneFromBundle(cutScene);
            yield return null;
        }
        else if (currentlyLoadedAssetBundle != null && !string.Equals(currentlyLoadedAssetBundle.name, cutScene, System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("An existing bundle gets unloaded: " + currentlyLoadedAssetBundle.name);
            // The old bundle is not unloaded here; LoadCutsceneFromBundle unloads it after the new
            // cutscene asset is looked up.
            unloadLoadedAssetBundle = currentlyLoadedAssetBundle;
            currentlyLoadedAssetBundle = null;
            StartCoroutine(Download(cutScene, loadingPath));
        }
        else if (currentlyLoadedAssetBundle == null)
        {
            Debug.Log("Load cutscene from new bundle");
            StartCoroutine(Download(cutScene, loadingPath));
        }
    }

    IEnumerator Download(string cutScene, string path)
    {
        if (Application.isEditor)
            Debug.Log("Try to download: " + path);
        using (WWW www = WWW.LoadFromCacheOrDownload(path, 0))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                if (Application.isEditor)
                {
                    Debug.Log("Cutscene not found " + www.error);
                }
                Debug.Log("Cutscene doesnt exist");

                try
                {
                    // When the download fails, a playing sequence is skipped. Any exception, such
                    // as a manager that isn't set up, is swallowed.
                    if (CutsceneResourceManager.instance.cutsceneSequencePlayer.isPlaying)
                    {
                        CutsceneResourceManager.instance.skipSequenceScene.Invoke();
                    }
                }
                catch(System.Exception e)
                {
                }
               
            }
            else
            {

                // Wait for download to complete
                while (www.progress != 1.0)
                {
                    yield return new WaitForEndOfFrame();
                }

                // Set before LoadCutsceneFromBundle, which reads this field to load the prefab.
                currentlyLoadedAssetBundle = www.assetBundle;
                Debug.Log("Set asset bundle");
                LoadCutsceneFromBundle(cutScene);
                www.Dispose();
            }
        }
    }
    private const string CUTSCENE = "Cutscenes/";
    private const string QUIZ = "Quiz";
    private const string CHAT = "Chat";
    private const string MACHINE = "Machine";

    public string FilterCutsceneID(string cutscene, bool isRandom)
    {
        string[] parts = cutscene.Split('_');

        // For Quiz, Chat and Machine names the second segment becomes a subfolder, and the match
        // is exact and case-sensitive. "Chat_Weather_3" gives "Chat/Weather", while "Intro_02"
        // gives "Intro". A prefixed name with no underscore, such as "Quiz", has no parts[1] and
        // throws IndexOutOfRangeException.
        if (string.Equals(parts[0].Trim(), QUIZ) || string.Equals(parts[0].Trim(), CHAT) || string.Equals(parts[0].Trim(), MACHINE)) {
            string path;
            if (!isRandom) {
                path = parts[0].Trim() + "/" + parts[1].Trim();
            }
            else {
                path = parts[0].Trim() + "/" + parts[1].Trim();
            }
            return path; 
        }

        
        return parts[0].Trim();
    }
    public void LoadRandomAssetBundleCutscene(string category) {
        Debug.Log("Grab random from bundle");
        // The list component returns how many names it loaded for the category. With zero, nothing
        // is picked and nothing loads.
        int cutsceneCount = GetComponent<RandomCutsceneLists>().LoadXMLList(category);
        Debug.Log(cutsceneCount);
        if (cutsceneCount > 0) {
            StartCoroutine(GrabRandomScene(cutsceneCount));
        }
    }

    IEnumerator GrabRandomScene(int cutsceneCount) {
        // The int overload excludes the upper bound, so picks run from 0 to cutsceneCount - 1.
        int randomAni = Random.Range(0, cutsceneCount);
        // With two or more scenes the previous pick is never repeated; a single scene may repeat.
        if (cutsceneCount > 1) {
            // Rerolls once per frame until the pick differs from lastRandom. With a count of 3 and
            // lastRandom 1, only 0 or 2 can pass.
            while (randomAni == lastRandom) {
                Debug.Log("Generate new");
                randomAni = Random.Range(0, cutsceneCount);
                yield return new WaitForEndOfFrame();
            }
        }

        lastRandom = randomAni;
        string cutsceneName = GetComponent<RandomCutsceneLists>().randomList.cutscene[randomAni];

        Debug.Log("Try to load " + cutsceneName);
        LoadCutsceneFromAssetBundle(cutsceneName);
    }

    private const string CUTSCENE_NOT_FOUND = "Cutscene not found";
    private const string PLAY_CLIP_FINISHED = "PlayClipfinished";

    void LoadCutsceneFromBundle(string cutscene)
    {
        CutsceneResourceManager.instance.calledCutscene = cutscene;
        // This first LoadAsset only probes whether the bundle holds a prefab of that name, which
        // decides the branch below.
        CutsceneResourceManager.instance.nextCutscene = currentlyLoadedAssetBundle.LoadAsset<GameObject>(cutscene);

        if (CutsceneResourceManager.instance.nextCutscene != null)
        {
            Debug.Log("This now");
            //Stop current cutscene if it is active
            if (CutsceneResourceManager.instance.activeCutscene != null && CutsceneResourceManager.instance.activeCutscene.isActive)
            {
                // Stopped before the old bundle is unloaded, since Unload(true) also destroys
                // objects loaded from it.
                CutsceneResourceManager.instance.activeCutscene.Stop();
            }

            if (unloadLoadedAssetBundle != null)
            {
                Debug.Log("unload Asset bundle");
                unloadLoadedAssetBundle.Unload(true);
                unloadLoadedAssetBundle = null;
            }

            try
            {
                // Throws when no cutscene is active; the empty catch lets loading continue.
                Destroy(CutsceneResourceManager.instance.activeCutscene.gameObject);              
            }
            catch (System.Exception e) { }

            try
            {
                // A fresh instance replaces the probed prefab in nextCutscene, then gets the
                // cutscene's name and is parented under cutsceneGO.
                CutsceneResourceManager.instance.nextCutscene = Instantiate(currentlyLoadedAssetBundle.LoadAsset<GameObject>(cutscene));
                CutsceneResourceManager.instance.nextCutscene.name = cutscene;
                CutsceneResourceManager.instance.nextCutscene.transform.parent = CutsceneResourceManager.instance.cutsceneGO.transform;
                CutsceneResourceManager.instance.activeCutscene = CutsceneResourceManager.instance.nextCutscene.GetComponent<Slate.Cutscene>();
                // Rewinds the shared audio source before playback starts.
                AudioManager.instance.woozleAudio.time = 0;
                CutsceneResourceManager.instance.activeCutscene.Play();
            }
            catch(System.Exception e)
            {
                // Any failure while building or starting the cutscene reports not-found and then
                // finished, in that order.
                UnityMessageManager.Instance.SendMessageToRN(CUTSCENE_NOT_FOUND);
                UnityMessageManager.Instance.SendMessageToRN(PLAY_CLIP_FINISHED);
            }
          
            
        }
        else
        {
            Debug.Log("This");

            try
            {
                // Here the unload sits after Destroy in the same try. With no active cutscene, the
                // throw skips the unload and the bundle stays in unloadLoadedAssetBundle.
                Destroy(CutsceneResourceManager.instance.activeCutscene.gameObject);
                if (unloadLoadedAssetBundle != null)
                {
                    Debug.Log("unload Asset bundle");
                    unloadLoadedAssetBundle.Unload(true);
                    unloadLoadedAssetBundle = null;
                }
            }
            catch(System.Exception e)
            {
                Debug.Log("Issue unloading");
            }


            try
            {
                // In this branch the asset was not found, so Instantiate receives null and throws
                // ArgumentException. The catch then sends the two messages, so this branch ends in
                // the not-found report.
                CutsceneResourceManager.instance.nextCutscene = Instantiate(currentlyLoadedAssetBundle.LoadAsset<GameObject>(cutscene));
                CutsceneResourceManager.instance.nextCutscene.name = cutscene;
                CutsceneResourceManager.instance.nextCutscene.transform.parent = CutsceneResourceManager.instance.cutsceneGO.transform;
                CutsceneResourceManager.instance.activeCutscene = CutsceneResourceManager.instance.nextCutscene.GetComponent<Slate.Cutscene>();
                CutsceneResourceManager.instance.activeCutscene.Play();
            }
            catch (System.Exception e)
            {
                UnityMessageManager.Instance.SendMessageToRN(CUTSCENE_NOT_FOUND);
                UnityMessageManager.Instance.SendMessageToRN(PLAY_CLIP_FINISHED);
            }         
        }
    }

    public void UnloadBundles()
    {
        try
        {
            // Either bundle may be missing, e.g. after a failed download; the other is still unloaded.
            if (currentlyLoadedAssetBundle != null) currentlyLoadedAssetBundle.Unload(true);
            // Clearing both references makes the next LoadAssetBundle take the no-bundle branch
            // and download again.
            currentlyLoadedAssetBundle = null;
            if (unloadLoadedAssetBundle != null) unloadLoadedAssetBundle.Unload(true);
            unloadLoadedAssetBundle = null;
        }
        catch (System.Exception e)
        {
            if(Application.isEditor)
                Debug.Log("Problems with unloabundles");
        }

       
    }
}
