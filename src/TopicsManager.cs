/*
 * Keeps the full topic catalogue and the four topics currently on show. It fetches each topic's
 * icon image to local storage and puts those images on the cube planes. Topic lists arrive as
 * JSON, either from a local file or through the public entry points, and are parsed with
 * JsonUtility. LoadTextures then walks a list, downloading every icon that is neither on disk nor
 * bundled as a fallback resource; failed topics gather in missingIcon and get up to three retry
 * passes. UpdateTextureFromJson resolves each shown topic by id against _topicsList and sends it
 * down the tube, shuffle or video display path, each of which ends in SetNewTexture. Start must
 * run first, since it creates the lists and reads dataPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The manager that handles everything related to the topics
/// </summary>
public class TopicsManager : MonoBehaviour
{
    /// <summary>
    /// Toggle debugging logs
    /// </summary>
    public bool debug = true;
    /// <summary>
    /// List name used by the parameterless editor context-menu overloads of DeleteLocalList and
    /// SaveTopicList.
    /// </summary>
    public String testlistname;
    /// <summary>
    /// List containing all loaded topics
    /// </summary>
    public TopicList _topicsList;
    /// <summary>
    /// List containing the currently used topics
    /// </summary>
    public TopicList _activeTopicList;
    /// <summary>
    /// List containing newly loaded topics
    /// </summary>
    TopicList _newTopicList;
    /// <summary>
    /// String containing the json for debugging
    /// </summary>
    public string debugJson;
    /// <summary>
    /// Set true if new topics have been downloaded
    /// </summary>
    public bool newTopicSprites;
    /// <summary>
    /// List of topic planes the display the topic icon
    /// </summary>
    public List<GameObject> _spritePlanes;

    /// <summary>
    /// Both folders are appended to dataPath; an icon file is stored at dataPath + iconFolder +
    /// topic id, with no extension added.
    /// </summary>
    public string iconFolder = "/icons/";
    public string topicListFolder = "/topiclists/";

    /// <summary>
    /// Taken from the full catalogue's count, so the progress text "counter/topicCount" always uses
    /// the whole catalogue as its denominator, even in a retry pass over a few topics.
    /// </summary>
    public int topicCount;

    public string jsonAllTopics;

    public string jsonActiveTopics;

    /// <summary>
    /// Counts topics in the current pass that had no icon file yet; reset to 0 at the end of every
    /// LoadTextures pass.
    /// </summary>
    public int counter;
    /// <summary>
    /// Set by UpdateTexture on a failed download or a save result of 1, and read when a
    /// LoadTextures pass ends to decide whether to retry.
    /// </summary>
    public bool loadingIssue;
    public string allTopics;
    /// <summary>
    /// True while a LoadTextures pass runs; LoadAllTopicsFromJson and AddNewTopics start no second
    /// pass while it is set.
    /// </summary>
    public bool loadingTopicSprites;
    public NativeBridge nativebridge;

    public bool topicsActive;

    public string dataPath;

    /// <summary>
    /// Name of the list last loaded or saved; AddNewTopics writes the merged catalogue back under
    /// this name.
    /// </summary>
    public String topiclist;

    /// <summary>
    /// Cached JSON of the onboarding topics; onboardPreloaded and showExampleTopics make its
    /// generation and its display happen once per instance.
    /// </summary>
    string onboardingTopics;

    bool onboardPreloaded;

    bool showExampleTopics;

    /// <summary>
    /// Special-cube state: showSpecial is switched by IncreasShuffle, cube (0–3) and topic (0–4)
    /// are drawn by LoadSpecialCubeInfos, and prevTopic holds the topic the special image displaced
    /// so RevertSpecialCube can restore it.
    /// </summary>
    public bool showSpecial;
    public int currentShuffle;
    public int cube;
    public int topic;
    public Topic prevTopic;
    public string specialCube;

    /// <summary>
    /// Topics whose download failed on the first pass; retry passes walk this list instead of the
    /// catalogue.
    /// </summary>
    public TopicList missingIcon;
    /// <summary>
    /// 0 on the first download pass and 1 to 3 on retry passes; UpdateTexture changes its behaviour
    /// on this value.
    /// </summary>
    public int reloadAttempt;

    // Use this for initialization
    void Start()
    {
        _topicsList = new TopicList();
        _topicsList.topics = new List<Topic>();
        _activeTopicList = new TopicList();
        _activeTopicList.topics = new List<Topic>();
        // Read once here; every icon and list path in this class is built on it.
        dataPath = DataHandling.instance.GetDevicePath();

        // The shuffle count survives restarts, so the special-cube rhythm carries on across
        // sessions.
        currentShuffle = PlayerPrefs.GetInt("shuffle", 0);

        missingIcon = new TopicList();
        missingIcon.topics = new List<Topic>();
    }

    public string CheckLocalTopiclist(String list)
    {
        string json = DataHandling.instance.LoadTopicList(list);

        // The string "nolist" is treated as the missing-list result; anything else is parsed as
        // topic JSON and replaces the catalogue.
        if (String.Equals(json, "nolist"))
        {
            if (Application.isEditor)
            {
                Debug.Log("No local topiclist found");
            }
            return "No local topiclist found";
        }
        else
        {
            LoadAllTopicsFromJson(json);
            topiclist = list;
            return "Local topiclist " + list + " found. Initalize topiclist from local list";
        }
    }

    /// <summary>
    /// Adds new topics to existing list of topics. Triggered by NewListFound case in RNBridge
    /// </summary>
    /// <param name="json"></param>
    public void AddNewTopics(string json)
    {
        _newTopicList = new TopicList();
        _newTopicList.topics = new List<Topic>();
        // The freshly parsed object replaces the empty list allocated just above.
        _newTopicList = JsonUtility.FromJson<TopicList>(json);

        // If a download pass is already running, no pass is started for these topics here; the
        // running pass walks a copy of its own list, so it does not pick them up either.
        if (!loadingTopicSprites)
        {
            UnityMessageManager.Instance.SendMessageToRN("Download additional topic icons");
            StartCoroutine(LoadTextures(_newTopicList));
        }
        // Each incoming topic is flagged new and appended with no id check, so a re-sent topic
        // appears twice; GetTopicFromID then finds the first entry.
        foreach (var t in _newTopicList.topics)
        {
            t.newTopic = true;
            _topicsList.topics.Add(t);
        }
        UnityMessageManager.Instance.SendMessageToRN("Added new topics to topiclist");
        // Persists the merged catalogue under the list name last loaded or saved.
        SaveTopicList(topiclist);
    }

    [ContextMenu("DeleteLocalList")]
    public void DeleteLocalList()
    {
        DeleteLocalList(testlistname);
    }
    [ContextMenu("DeleteLocalList")]
    public string DeleteLocalList(String listid)
    {
        // Removes the single file dataPath/topiclists/<listid>.json.
        DataHandling.instance.DeleteFilesAtPath(dataPath + topicListFolder + listid + ".json");
        return "Local topiclist" + listid + " deleted";
    }

    [ContextMenu("Delete All lists")]
    public string DeleteAllLocalLists()
    {
        DataHandling.instance.DeleteFilesAtPath(dataPath + topicListFolder);
        return "All local lists deleted";
    }

    [ContextMenu("GetCurrentTopicList")]
    public string GetTopicList(String listid)
    {
        // Returns either the list's JSON or a message text; the caller tells them apart only by
        // content.
        string json = DataHandling.instance.LoadTopicList(listid);

        if (String.Equals(json, "nolist"))
        {
            return "Topiclist with id " + listid + " does not exist.";
        }
        else
        {
            return DataHandling.instance.LoadTopicList(listid);
        }
    }

    [ContextMenu("DeleteAllIcons")]
    public string DeleteAllIcons()
    {
        return DataHandling.instance.DeleteFilesAtPath(dataPath + iconFolder);
    }

    /// <summary>
    /// laods all topics from a given json
    /// </summary>
    /// <param name="json">json string containing all topics</param>
    public void LoadAllTopicsFromJson(string json)
    {
        // Replaces the whole catalogue; topicCount and jsonAllTopics follow this new list.
        _topicsList = JsonUtility.FromJson<TopicList>(json);

        topicCount = _topicsList.topics.Count;
        jsonAllTopics = json;
        if (!loadingTopicSprites)
        {
            StartCoroutine(LoadTextures(_topicsList));
        }

        // Clears the new flag on every loaded topic; Unity runs a started coroutine up to its
        // first yield at once, so the flags are already cleared when this method returns.
        StartCoroutine(MarkTopics(_topicsList, false));
    }

    /// <summary>
    /// Downloads textures and saves them locally
    /// </summary>
    IEnumerator LoadTextures(TopicList tl)
    {
        // Set at the start of a pass and cleared before any retry pass starts, so that retry pass
        // can set it again.
        loadingTopicSprites = true;
        if (Application.isEditor)
        {
            Debug.Log("Downloading Texture");
        }

        // A copy, so topics that AddNewTopics appends while this pass runs are not walked here.
        foreach (Topic t in new List<Topic>(tl.topics))
        {
            // Icons are fetched one topic at a time; each yield waits for that topic's download to
            // finish.
            yield return UpdateTexture(t);
        }
        counter = 0;
        // Cleared before a retry pass may start below, which sets it again while it runs.
        loadingTopicSprites = false;
        try
        {
            if (!loadingIssue)
            {
                // A pass without failures clears the retry state, as giving up does.
                reloadAttempt = 0;
                missingIcon.topics.Clear();
                Debug.Log("Downloading Textures finished");
                UnityMessageManager.Instance.SendMessageToRN("Downloading Textures finished");
            }

            // Retry trace: after a failing first pass, reloadAttempt goes 0→1, then 1→2, then 2→3
            // through ReloadAllMissing; when the pass at 3 still fails, 3 < 3 is false and the
            // retry state is dropped, so there are three retries at most.
            if (loadingIssue)
            {
                if (reloadAttempt < 3)
                {
                    Debug.Log("Trying to Download textures again");
                    UnityMessageManager.Instance.SendMessageToRN("Trying to Download textures again");
                    // missingIcon is filled only on the first pass, so every retry walks the same
                    // topics; those saved in the meantime are skipped by the file check in
                    // UpdateTexture.
                    ReloadAllMissing();
                }
                else
                {
                    loadingIssue = false;
                    reloadAttempt = 0;
                    missingIcon.topics.Clear();
                    Debug.Log("Downloading Textures failed");
                    UnityMessageManager.Instance.SendMessageToRN("Downloading Textures failed");
                }

            }

        }

        catch (Exception e)
        {

        }
        yield return null;

    }

    IEnumerator UpdateTexture(Topic t)
    {
        // Only topics with no icon file on disk do any work; the rest finish at once.
        if (!DataHandling.instance.DoesFileExist(dataPath + iconFolder + t.id))
        {

            // Placeholder texture; on the first pass the Resources.Load result below replaces it.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.ETC2_RGBA1, false); // mipmaps set to false

            //only try to load fron preoaded at first attempt
            if (reloadAttempt == 0)
            {
                // Looks for a bundled fallback icon by topic title; the "as" cast yields null when
                // none exists, which forces a download.
                tex = Resources.Load("Textures/FallbackIcons/" + t.title, typeof(Texture2D)) as Texture2D;
            }
            // Counts every topic without a file, including those covered by a bundled fallback.
            counter++;

            //Handle missing files

            if (tex == null || reloadAttempt > 0)
            {
                // Yielding the WWW object suspends the coroutine until the request completes.
                using (WWW www = new WWW(t.uri))
                {
                    yield return www;
                    if (!String.IsNullOrEmpty(www.error))
                    {
                        Debug.Log("1");
                        //add icon to missing icons
                        if (reloadAttempt == 0)
                        {
                            missingIcon.topics.Add(t);
                        }
                        Debug.Log("Issues downloading: " + t.id + " from " + t.uri);
                        try{
                            UnityMessageManager.Instance.SendMessageToRN("Issues downloading: " + t.id + " from " + t.uri);
                        }catch(Exception e){

                        }
                        
                        loadingIssue = true;

                    }
                    else
                    {
                        // Writes the downloaded bytes to dataPath/icons/<id>; a return value of 1
                        // is treated as a failed save.
                        int didLoad = DataHandling.instance.saveImage(dataPath + iconFolder + t.id, www.bytes);

                        if (didLoad == 1)
                        {
                            loadingIssue = true;
                        }
                        // Inside this download block tex is non-null only on retry passes, so
                        // progress is reported only there.
                        if (tex != null)
                        {
                            try{
                            Debug.Log("Download Progress: " + counter + "/" + topicCount + " Id: " + t.id + " loaded");
                            UnityMessageManager.Instance.SendMessageToRN("Download Progress: " + counter + "/" + topicCount + " Id: " + t.id + " loaded");
                            Resources.UnloadAsset(tex);
                            }catch(Exception e){

                            }
                        }

                    }

                }
                if (tex != null && reloadAttempt == 0)
                {
                    try
                    {
                        Resources.UnloadAsset(tex);
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }
    }

    [ContextMenu("SavetopicList")]
    public void SaveTopicList()
    {
        SaveTopicList(testlistname);
    }

    public string SaveTopicList(string listname)
    {                
        // The current list name changes before the save is tried, so it holds the new name even
        // when saving fails.
        topiclist = listname;
        try
        {
            // Serializes the full catalogue, not the active four, so the saved list grows with
            // every AddNewTopics call.
            string json = JsonUtility.ToJson(_topicsList);
            DataHandling.instance.SaveTopicList(json, listname);
            // Remembers the name of the last saved list in PlayerPrefs under "lastlist".
            PlayerPrefs.SetString("lastlist", listname);
        }
        catch (Exception e)
        {
            UnityMessageManager.Instance.SendMessageToRN(e.ToString());
            return "Topiclist not stored";
        }

        if (Application.isEditor)
        {
            Debug.Log("Topic List saved");
        }

        return "Topiclist " + listname + " saved. Number of topics: " + _topicsList.topics.Count;
    }


    public void SetNextTopicsTubes(string json)
    {
        // Frees unreferenced assets before a new set of cubes is built.
        Resources.UnloadUnusedAssets();

        _activeTopicList = JsonUtility.FromJson<TopicList>(json);
        TopicCubeManager.instance.InstantiateNewCubes();
    }

    void UpdateTexturePlanesWithTube(int p, Topic t)
    {
        // Skips a null topic, a plane index beyond the plane list and a destroyed plane, so a
        // short plane list never throws here.
        if (t != null && p < _spritePlanes.Count && _spritePlanes[p] != null)
        {
            SetNewTexture(p, t, false);
        }
    }

    public void SetNextTopicsShuffle(string json)
    {
        // Updates _active topics and load the corresponding textures
        _activeTopicList = JsonUtility.FromJson<TopicList>(json);
        if (debug)
        {
            Debug.Log(JsonUtility.ToJson(_activeTopicList));
        }

        // The active list is serialized again only because UpdateTextureFromJson takes JSON; mode
        // 1 selects the staggered shuffle path.
        UpdateTextureFromJson(JsonUtility.ToJson(_activeTopicList), 1);

        // The sound's returned length sets when unused assets are freed, 0.1 s after the sound.
        var delay = AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, "SFX_02_etwas_erscheint_PAFF_01_rev");
        StartCoroutine(Unload(delay));

        Debug.Log("New topics loaded");
    }

    IEnumerator Unload(float delay)
    {
        yield return new WaitForSeconds(delay + 0.1f);
        Resources.UnloadUnusedAssets();
    }

    void UpdateTexturePlanesWithShuffle(int p, Topic t)
    {
        if (t != null && p < _spritePlanes.Count && _spritePlanes[p] != null)
        {
            StartCoroutine(UpdateTexturePlaneShuffle(p, t));
        }
    }

    IEnumerator UpdateTexturePlaneShuffle(int p, Topic t)
    {
        // Planes change in a stagger: plane 0 after 0.18 s, plane 3 after 0.72 s, each showing its
        // particle effect 0.18 s before the new texture.
        float time = (p + 1) * 0.18f;
        yield return new WaitForSeconds(time);
        TopicCubeManager.instance._topicCubes[p].GetComponent<CubeAnimationHelper>().PlayParticleAnim();


        yield return new WaitForSeconds(0.18f);
        // The chosen special cube shows an image from Textures/ instead of its topic; the
        // displaced topic is kept for RevertSpecialCube.
        if (showSpecial && p == cube)
        {
            _spritePlanes[p].GetComponent<MeshRenderer>().material.mainTexture = Resources.Load<Texture2D>("Textures/" + specialCube);

            prevTopic = t;
        }
        else
        {
            // The shuffle path is the only one that asks SetNewTexture to apply the new-topic
            // highlight.
            SetNewTexture(p, t, true);
        }
    }

    public void SetNextTopicsVideo(string json)
    {
        Resources.UnloadUnusedAssets();
        // Updates _active topics and load the corresponding textures
        _activeTopicList = JsonUtility.FromJson<TopicList>(json);
        if (debug)
        {
            Debug.Log(JsonUtility.ToJson(_activeTopicList));
        }

        // Mode 2 applies the textures at once, with no stagger or particles.
        UpdateTextureFromJson(JsonUtility.ToJson(_activeTopicList), 2);

    }

    void UpdateTexturePlanesAfterVideo(int p, Topic t)
    {
        // Same special-cube choice as the shuffle path, without delay or particle effect.
        if (showSpecial && p == cube)
        {
            _spritePlanes[p].GetComponent<MeshRenderer>().material.mainTexture = Resources.Load<Texture2D>("Textures/" + specialCube);
            prevTopic = t;
        }
        else
        {
            SetNewTexture(p, t, false);
        }
    }

    // Substitutes the passed plane with the corresponding topic texture
    void SetNewTexture(int p, Topic t, bool hightlight)
    {
        // Placeholder only; the Resources.Load result on the next line replaces it.
        Texture2D tempTex = new Texture2D(1, 1, TextureFormat.ETC2_RGBA1, false);

        // A bundled fallback icon found by title wins over the downloaded file.
        tempTex = Resources.Load<Texture2D>("Textures/FallbackIcons/" + t.title);

        if (tempTex == null)
        {
            Debug.Log(DataHandling.instance.DoesFileExist(dataPath + iconFolder + t.id));
            // Without a fallback, the downloaded icon file is read and decoded into a new texture
            // by LoadImage.
            byte[] bytes = DataHandling.instance.loadImage(dataPath + iconFolder + t.id);
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(bytes);
            _spritePlanes[p].GetComponent<MeshRenderer>().material.mainTexture = tex;
        }
        else
        {
            _spritePlanes[p].GetComponent<MeshRenderer>().material.mainTexture = tempTex;
        }

        //check if topic is new and if there is a new topic is set so all non new cubes are deemphasized
        if (hightlight)
        {
            // The new flag is read from the active list at the same position p, not from the
            // catalogue topic t that was drawn.
            if (_activeTopicList.topics[p].NewTopic)
            {
                TopicCubeManager.instance.HighlightCube(p);
            }
            else
            {
                // Dehighlighting happens only when some cube is highlighted.
                if (TopicCubeManager.instance.cubeHightlighted)
                {
                    TopicCubeManager.instance.DehighlightCube(p);
                }
            }
        }
    }

    //Updates the textures on the Draw Plane
    void UpdateTextureFromJson(string json, int id)
    {
        // Mode id selects the path: 0 tube, 1 shuffle, 2 video; any other id draws nothing.
        _activeTopicList = JsonUtility.FromJson<TopicList>(json);
        if (_activeTopicList != null)
        {
            // Exactly four topics are required, one per cube; any other count leaves the planes as
            // they are, though _activeTopicList has already been replaced.
            if (_activeTopicList.topics.Count != 4)
            {
                if (debug)
                {
                    Debug.LogError("UpdateTextureFromJson: Passed topics != 4");
                }
                return;
            }
            int topicNr = 0;

            if (showSpecial)
            {
                // A new special cube and image are drawn on every call while showSpecial is set.
                LoadSpecialCubeInfos();
            }
            // topicNr counts only topics found in the catalogue; if the third of four is missing,
            // the fourth goes to plane 2 and plane 3 keeps its old texture.
            foreach (var topic in _activeTopicList.topics)
            {
                // Try to find the topic in the list of preloaded topics and update the textures if found, otherwise entry is skipped
                Topic preloadedTopic = GetTopicFromID(topic.id);
                if (preloadedTopic != null)
                {
                    if (id == 0)
                    {
                        UpdateTexturePlanesWithTube(topicNr, preloadedTopic);
                    }
                    else if (id == 1)
                    {
                        UpdateTexturePlanesWithShuffle(topicNr, preloadedTopic);
                    }
                    else if (id == 2)
                    {
                        UpdateTexturePlanesAfterVideo(topicNr, preloadedTopic);
                    }
                    else
                    {
                        if (debug) { Debug.LogError("Cannot find topic " + topic.title + " in preloaded topics"); }
                    }

                    topicNr++;
                }

                // Shuffle (1) is skipped here because its highlight happens later, inside
                // SetNewTexture; so is a topic that was not found.
                if (id != 1 && preloadedTopic != null)
                {
                    if (topic.NewTopic)
                    {
                        // topicNr - 1 is the plane just filled, because topicNr was already
                        // advanced above.
                        TopicCubeManager.instance.HighlightCube(topicNr - 1);
                    }
                    else
                    {
                        if (TopicCubeManager.instance.cubeHightlighted)
                        {
                            TopicCubeManager.instance.DehighlightCube(topicNr - 1);
                        }
                    }
                }
            }
        }
        else
        {
            if (debug)
            {
                Debug.LogError("UpdateTextureFromJson: Cannot deserialize json string!");
            }
        }
    }

    Topic GetTopicFromID(string id)
    {
        // Linear search that returns the first topic with this id, or null when none matches.
        foreach (var topic in _topicsList.topics)
        {
            if (topic.id == id)
            {
                return topic;
            }
        }

        return null;
    }

    [ContextMenu("ReloadAllTextures")]
    public void ReloadAllTextures()
    {
        // Deletes every icon and downloads the whole catalogue again; reloadAttempt is left as it
        // is.
        loadingIssue = false;
        DeleteAllIcons();
        StartCoroutine(LoadTextures(_topicsList));
    }

    [ContextMenu("ReloadAllMissing")]
    public void ReloadAllMissing()
    {
        // Incremented before the pass starts, so UpdateTexture already runs in retry mode for it.
        reloadAttempt++;
        loadingIssue = false;
        StartCoroutine(LoadTextures(missingIcon));
    }

    //
    // Getter
    //

    public bool NewTopicSprites
    {
        get
        {
            return newTopicSprites;
        }
        set
        {
            newTopicSprites = value;
            // Setting true redraws the active topics in tube mode at once; setting false only
            // stores the value.
            if (newTopicSprites)
            {
                UpdateTextureFromJson(JsonUtility.ToJson(_activeTopicList), 0);
            }
        }
    }

    public void ResetMarkedTopic(String id)
    {
        // Only the first topic with this id is unflagged.
        for (int i = 0; i < _topicsList.topics.Count; i++)
        {
            if (String.Equals(_topicsList.topics[i].id, id))
            {
                _topicsList.topics[i].newTopic = false;
                break;
            }
        }
    }

    IEnumerator MarkTopics(TopicList tl, bool value)
    {
        foreach (var t in tl.topics)
        {
            t.newTopic = value;
        }
        yield return null;
    }

    public void SetExampleTopics()
    {
        Debug.Log("Set example topics");
        // Example topics are shown only on the first call per instance.
        if (!showExampleTopics)
        {
            Debug.Log("Load example topcis");
            showExampleTopics = true;
            PreloadExampleTopics();
            SetNextTopicsTubes(onboardingTopics);
        }
        else
        {
            Debug.Log("Skip");
        }
    }

    public void PreloadExampleTopics()
    {
        if (!onboardPreloaded)
        {
            Debug.Log("Preload Example Topics");
            onboardingTopics = GenerateOnboardingTopics();
            onboardPreloaded = true;
        }
    }

    /// <summary>
    /// generates onboardingtopics from local topiclist
    /// </summary>
    /// <returns>topiclist as json</returns>
    string GenerateOnboardingTopics()
    {
        TopicList onboardTopics = new TopicList();
        onboardTopics.topics = new List<Topic>();

        // Picks four fixed titles in catalogue order; titles absent from the catalogue are left
        // out, so the list may hold fewer than four.
        foreach (var t in _topicsList.topics)
        {
            if (String.Equals(t.title, "Schokolade") || String.Equals(t.title, "Vögel") || String.Equals(t.title, "Hubschrauber") || String.Equals(t.title, "Japan"))
            {
                onboardTopics.topics.Add(t);
            }
        }
        string json = JsonUtility.ToJson(onboardTopics);
        if (debug)
        {
            Debug.Log(json);
        }
        // Generating also makes these the active topics and stores their JSON, even when only
        // preloading.
        _activeTopicList = onboardTopics;
        jsonActiveTopics = json;

        return json;
    }


    //
    // Shuffle special
    //

    [ContextMenu("Increase Shuffle")]
    public void IncreasShuffle()
    {
        // Counter trace from 0: three calls raise it to 1, 2, 3 with no special; the fourth shows
        // the special and resets it to 0, so one shuffle in four is special.
        if (currentShuffle < 3)
        {
            showSpecial = false;
            currentShuffle++;

        }
        else
        {
            Debug.Log("Show special");
            showSpecial = true;
            currentShuffle = 0;
        }

        PlayerPrefs.SetInt("shuffle", currentShuffle);
    }

    [ContextMenu("Revert Special")]
    public void RevertSpecialCube()
    {
        // showSpecial is cleared at once; the coroutine plays the particle effect and restores
        // prevTopic on the special cube 0.18 s later.
        StartCoroutine(ParticleSwitch(0.18f));
        showSpecial = false;
        Debug.Log("Revert Special Cube");
    }

    IEnumerator ParticleSwitch(float time)
    {
        TopicCubeManager.instance._topicCubes[cube].GetComponent<CubeAnimationHelper>().PlayParticleAnim();
        yield return new WaitForSeconds(time);
        SetNewTexture(cube, prevTopic, false);
    }

    public void LoadSpecialCubeInfos()
    {
        // The integer Range excludes its upper bound, so cube is 0–3 and topic is 0–4, and each
        // topic value maps to one image name under Textures/.
        cube = UnityEngine.Random.Range(0, 4);
        Debug.Log("cube " + cube);
        topic = UnityEngine.Random.Range(0, 5);
        Debug.Log("topic " + topic);
        switch (topic)
        {
            case 0:
                specialCube = "explosion";
                break;
            case 1:
                specialCube = "singen";
                break;
            case 2:
                specialCube = "spielen";
                break;
            case 3:
                specialCube = "uberraschung";
                break;
            case 4:
                specialCube = "witz";
                break;
        }
    }
}
