/*
 * Receives commands from the host app as strings and forwards them to scene components: the topic
 * manager, room changer, cutscene players, game manager, microphone, camera fade and explosion.
 * Messages from UnityMessageManager are routed in Awake. Other commands arrive through the public
 * methods, most of which take one string argument. Replies and acknowledgements go back through
 * UnityMessageManager.Instance.SendMessageToRN, usually inside a try/catch that discards any
 * exception. InitElements must have run before any cutscene command, because those commands
 * dereference the sequence player it looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RogoDigital.Lipsync;
using UnityEngine;

public class NativeBridge : MonoBehaviour
{
    /// <summary>
    /// Only checked for null in InitElements; nothing else here reads it.
    /// </summary>
    public LipSync _lipSync;
    public RoomChanging _roomChanging;
    public static event Action<int, int> OnSetGlobalResolution;
    public static event Action<int> OnSetPPI;
    /// <summary>
    /// Backing field of EnableRandomCutsceneTrigger.
    /// </summary>
    public bool automaticRandomCutscene;
    public TopicsManager topicManager;
    public MicrophoneInteraction micInteraction;
    public CameraFading cameraFading;
    public BoxClick boxClick;
    public Explosion explosion;
    /// <summary>
    /// Found on the "Cutscenes" GameObject in InitElements; PlayScene, StopScene, StopAllScenes and
    /// StartSequence all dereference it.
    /// </summary>
    private CutsceneSequencePlayer cutsceneSequencePlayer;
    public bool stopAllScenes;
    /// <summary>
    /// Prefixed to the stopped cutscene's name, e.g. a cutscene named "Intro" produces
    /// "PlayClipFinishedIntro".
    /// </summary>
    private const string PLAY_CLIP_FINISHED = "PlayClipFinished";
    private const string SET_AUTOTRIGGER_ANIMATION = "SetAutotriggerAnimation";
    private const string SET_SWIPE_INTERACTIVITY = "Set swipe interactivity: ";
    private const string JSON_NOT_HANDLED = "Json couldn't be handled";
    private const string APPSTART_STARTING = "Application started in Starting Mode";
    private const string APPSTART_ONBOARDING = "Application started in Onboarding Mode";

    /// <summary>
    /// True from the moment PlaySequence starts a coroutine until 0.1 s after that coroutine hands
    /// the ids to the sequence player; calls made in that window are dropped, not queued.
    /// </summary>
    bool sequenceStarting = false;
    /// <summary>
    /// Set to true in InitElements; it is not the same variable as the lambda parameter named
    /// message in Awake.
    /// </summary>
    public bool message = true;

	void Awake()
	{
		// A host message that is a JSON object goes to the two topic list handlers, any other to the
		// scene and topic id handlers, so no handler is given a message of the other kind.
		UnityMessageManager.Instance.OnMessage += message =>
		{
			// For a JSON object, SendJsonToUnity stores and loads the full topic set before
			// SetNextTopicsShuffle parses the same text as a TopicList.
			if (message.TrimStart().StartsWith("{\"")) { SendJsonToUnity(message); SetNextTopicsShuffle(message); }
			else { PlayScene(message); TopicSelected(message); }
		};
		// Every stopped Slate cutscene, from any source, is reported to the host through
		// PlaySceneFinished.
		Slate.Cutscene.OnCutsceneStopped += PlaySceneFinished;
		InitElements();
	}

    void InitElements()
    {
        if (_lipSync == null)
        {
            Debug.LogError("No Lipsyc component set");
        }
        message = true;
        // A UnityEngine.Object converts to bool as "not null", so this is true only if the
        // Cutscenes object carries an AutomaticCutscenePlayer. GameObject.Find returns null when
        // no object has that name, and the GetComponent call then throws.
        automaticRandomCutscene = GameObject.Find("Cutscenes").GetComponent<AutomaticCutscenePlayer>();
        cutsceneSequencePlayer = GameObject.Find("Cutscenes").GetComponent<CutsceneSequencePlayer>();
    }

    public void SetResolution(string resolution)
    {
    }

    public void SetPPI(string resolution)
    {
    }
    /// <summary>
    /// The raw JSON is kept on topicManager before it is parsed, so the stored text is the
    /// unmodified host string.
    /// </summary>
    public void SendJsonToUnity(string jsonReactNative)
    {
        Debug.Log("Send to unity");
        topicManager.jsonAllTopics = jsonReactNative;
        topicManager.LoadAllTopicsFromJson(jsonReactNative);
    }

    /// <summary>
    /// Sends back whatever string SaveTopicList returns; a failure while sending is swallowed.
    /// </summary>
    public void SaveSendTopics(string listid)
    {
        string json = topicManager.SaveTopicList(listid);

        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }

    }

    public void CheckLocalTopicList(string listid)
    {
        string json = topicManager.CheckLocalTopiclist(listid);

        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The round trip through TopicList means topicManager receives JSON containing only the fields
    /// TopicList serializes. A null parse result is reported to the host as JSON_NOT_HANDLED, and
    /// the topics are left untouched.
    /// </summary>
    public void SetNextTopicsTube(string json)
    {
        TopicList topicList = JsonUtility.FromJson<TopicList>(json);

        if (topicList == null)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(JSON_NOT_HANDLED);
            }
            catch (Exception)
            {
            }
            return;
        }

        string newFormattedJson = JsonUtility.ToJson(topicList);

        topicManager.SetNextTopicsTubes(newFormattedJson);
    }

    /// <summary>
    /// Same parse and reformat as SetNextTopicsTube. The shuffle counter is raised before the new
    /// list is applied, and the device vibrates after it. Awake also calls this for every JSON
    /// object message.
    /// </summary>
    public void SetNextTopicsShuffle(string json)
    {
        TopicList topicList = JsonUtility.FromJson<TopicList>(json);

        if (topicList == null)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(JSON_NOT_HANDLED);
            }
            catch (Exception)
            {
            }
            return;
        }

        string newFormattedJson = JsonUtility.ToJson(topicList);
        topicManager.IncreasShuffle();
        topicManager.SetNextTopicsShuffle(newFormattedJson);
        GameManager.instance.Vibrate();

    }

    /// <summary>
    /// Same as the shuffle path, but without the vibration.
    /// </summary>
    public void SetNextTopicsVideo(string json)
    {
        TopicList topicList = JsonUtility.FromJson<TopicList>(json);

        if (topicList == null)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(JSON_NOT_HANDLED);
            }
            catch (Exception)
            {
            }
            return;
        }

        string newFormattedJson = JsonUtility.ToJson(topicList);
        topicManager.IncreasShuffle();
        topicManager.SetNextTopicsVideo(newFormattedJson);

    }
    public void ReloadAllTextures()
    {
        topicManager.ReloadAllTextures();
        try
        {
            UnityMessageManager.Instance.SendMessageToRN("Reload initiated.");
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Same parse guard as the other topic list methods; valid input is reformatted and appended
    /// through topicManager.AddNewTopics.
    /// </summary>
    public void AddNewTopics(string json)
    {
        TopicList topicList = JsonUtility.FromJson<TopicList>(json);
        if (topicList == null)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(JSON_NOT_HANDLED);
            }
            catch (Exception)
            {
            }
            return;
        }
        string newFormattedJson = JsonUtility.ToJson(topicList);
        topicManager.AddNewTopics(newFormattedJson);

    }

    public void GetTopicList(string listid)
    {
        string json = topicManager.GetTopicList(listid);
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }
    }

    public void DeleteLocalList(string listid)
    {
        string json = topicManager.DeleteLocalList(listid);

        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }
    }

    public void DeleteAllLocalLists()
    {
        string json = topicManager.DeleteAllLocalLists();
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }
    }
    public void DeleteAllIcons()
    {
        string json = topicManager.DeleteAllIcons();
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(json);
        }
        catch (Exception)
        {
        }
    }

    public void GoToRoom(string id)
    {
        _roomChanging.GoToRoom(id);
    }

    /// <summary>
    /// A running sequence is stopped before the new cutscene loads. A lone active cutscene is not
    /// stopped here.
    /// </summary>
    public void PlayScene(string id)
    {
        if (cutsceneSequencePlayer.isPlaying)
        {
            StopAllScenes();
        }

        CutsceneResourceManager.instance.LoadCutsceneFromResource(id);

    }
    public void PlayRandomScene(string category)
    {
        CutsceneResourceManager.instance.LoadRandomCutscene(category);
    }

    /// <summary>
    /// Handler for Slate.Cutscene.OnCutsceneStopped, subscribed in Awake.
    /// </summary>
    public void PlaySceneFinished(Slate.Cutscene scene)
    {
        var message = PLAY_CLIP_FINISHED + scene.name;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(message);
        }
        catch (Exception)
        {
        }
    }

    [ContextMenu("StopScene")]
    public void StopScene()
    {
        // A lone active cutscene is stopped unless it is named "Transition_Off", which is left to
        // finish. Otherwise, a playing sequence is stopped as a whole.
        if (!cutsceneSequencePlayer.isPlaying && CutsceneResourceManager.instance.activeCutscene.isActive
            && !string.Equals(CutsceneResourceManager.instance.activeCutscene.name, "Transition_Off"))
        {
            CutsceneResourceManager.instance.activeCutscene.Stop();
        }
        else if (cutsceneSequencePlayer.isPlaying == true)
        {
            Debug.Log("Stop Scene for stop all");
            cutsceneSequencePlayer.StopSequence();
        }
    }

    [ContextMenu("StopAllScenes")]
    public void StopAllScenes()
    {
        if (cutsceneSequencePlayer.isPlaying)
        {
            cutsceneSequencePlayer.StopSequence();
            Debug.Log("StopAllScenes");
        }
        else if (!cutsceneSequencePlayer.isPlaying && CutsceneResourceManager.instance.activeCutscene.isActive)
        {
            StopScene();
            Debug.Log("Stop single Scene");
        }
    }

    /// <summary>
    /// Only one start can be pending; a second call made before StartSequence clears the flag is
    /// ignored.
    /// </summary>
    public void PlaySequence(string ids)
    {
        if(!sequenceStarting)
        {
            sequenceStarting = true;
            StartCoroutine(StartSequence(ids));
        }
    }

    /// <summary>
    /// If a room transition is in progress, this polls at the end of each frame until RoomChanging
    /// clears its lock, then stops any scenes. If rooms are free but a cutscene is active, that
    /// cutscene is stopped first.
    /// </summary>
    IEnumerator StartSequence(string ids)
    {
        if (!_roomChanging.roomCanChange)
        {
            while (!_roomChanging.roomCanChange)
            {
                yield return new WaitForEndOfFrame();
            }
            StopAllScenes();
        }
        else if (_roomChanging.roomCanChange && CutsceneResourceManager.instance.activeCutscene.isActive)
        {
            StopAllScenes();
        }

        cutsceneSequencePlayer.PlaySequence(ids);
        yield return new WaitForSeconds(0.1f);
        sequenceStarting = false;
    }

    /// <summary>
    /// The setter mirrors the value into CutsceneResourceManager, so both flags change together.
    /// </summary>
    public bool EnableRandomCutsceneTrigger
    {
        get
        {
            return automaticRandomCutscene;
        }
        set
        {
            automaticRandomCutscene = value;
            CutsceneResourceManager.instance.AutomaticRandomCutscene = value;
        }
    }

    /// <summary>
    /// Only the exact strings "true" and "false" change the setting, yet the echo is sent either
    /// way. For example, "True" changes nothing and replies "SetAutotriggerAnimationTrue".
    /// </summary>
    public void SetAutotriggerAnimation(string autotriggerActive)
    {
        var message = SET_AUTOTRIGGER_ANIMATION + autotriggerActive;
        if (string.Equals(autotriggerActive, "true"))
        {
            EnableRandomCutsceneTrigger = true;
        }
        else if (string.Equals(autotriggerActive, "false"))
        {
            EnableRandomCutsceneTrigger = false;
        }
        UnityMessageManager.Instance.SendMessageToRN(message);
    }

    public void TopicSelected(string id)
    {
        // Strips JSON-style wrapping, e.g. "[ {42} ]" becomes "42". This handler sees every host
        // message that is not a JSON object, so scene ids reach VoiceBoxTrigger too.
        string[] undesiredStrings = { "[", "]", "{", "}", " " };

        foreach (string stringToReplace in undesiredStrings)
        {
            id = id.Replace(stringToReplace, string.Empty);
        }

        // The cleaned id is passed on whether or not it names a topic.
        boxClick.VoiceBoxTrigger(id);
    }

    [ContextMenu("GetLastSelectedID")]
    public void GetLastSelectedTopic()
    {
        // Replies with the id BoxClick last recorded; this send has no try/catch.
        UnityMessageManager.Instance.SendMessageToRN(boxClick.lastSelectedCubeID);
    }

    public void FavoriteCubeSelected()
    {
        boxClick.FavoriteCubeAnimation();
    }

    /// <summary>
    /// Same exact-match rule as SetAutotriggerAnimation: any other value leaves swipe unchanged but
    /// is still echoed.
    /// </summary>
    public void SetSwipeInteractivity(string isActive)
    {
        var message = SET_SWIPE_INTERACTIVITY + isActive;
        if (string.Equals(isActive, "true"))
        {
            TouchManager.instance.SwipeEnabled = true;
        }
        else if (string.Equals(isActive, "false"))
        {
            TouchManager.instance.SwipeEnabled = false;
        }
        UnityMessageManager.Instance.SendMessageToRN(message);
    }

    [ContextMenu("Starting")]
    public void Starting()
    {
        GameManager.instance.Starting();
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(APPSTART_STARTING);
        }
        catch (Exception)
        {
        }
    }

    public void Onboarding()
    {
        GameManager.instance.Onboarding();
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(APPSTART_ONBOARDING);
        }
        catch (Exception)
        {
        }
    }

    public void Onboarding6()
    {
        GameManager.instance.Onboarding6();
    }

    /// <summary>
    /// Clears the scene, then tells the host it was reset; this send has no try/catch.
    /// </summary>
    public void TutorialReset()
    {
        GameManager.instance.ClearScene();
        UnityMessageManager.Instance.SendMessageToRN("ResetForTutorial");
    }

    [ContextMenu("StopUnity")]
    public void StopUnityView()
    {
        GameManager.instance.StopUnityView();
    }

    [ContextMenu("ResumeUnity")]
    public void ResumeUnityView()
    {
        GameManager.instance.ResumeUnityView();
    }

    public void HideBuzzer()
    {
        GameManager.instance.DestroyBuzzer();
    }

    /// <summary>
    /// The Base64 string is passed unchanged to the explosion together with the "win" tag;
    /// GameExplosionFail uses "loose".
    /// </summary>
    public void GameExplosionWin(string b64_string)
    {
        explosion.RNGameExplosion(b64_string, "win");
        UnityMessageManager.Instance.SendMessageToRN("Explosion win function triggered");
    }

    public void GameExplosionFail(string b64_string)
    {
        explosion.RNGameExplosion(b64_string, "loose");
        UnityMessageManager.Instance.SendMessageToRN("Explosion fail function triggered");
    }

    public void Explosion()
    {
        explosion.DynamiteExplosion();
    }

    public void StartListenToMic()
    {
        micInteraction.StartListenToMic();
    }

    public void StopListenToMic()
    {
        micInteraction.StopListenToMic();
    }

    /// <summary>
    /// Sets GameManager.micStopsScene to true; nothing in this class sets it back to false.
    /// </summary>
    public void ReleaseMic()
    {
        GameManager.instance.micStopsScene = true;
        UnityMessageManager.Instance.SendMessageToRN("Mic stops cutscene now");
    }

    public void StartAtmoSound()
    {
        AudioManager.instance.StartAtmo();
    }

    public void StopAtmoSound()
    {
        AudioManager.instance.StopAtmo();
    }

    public void CameraFadeIn()
    {
        cameraFading.StartFadeIn();
    }

    public void CameraFadeOut()
    {
        cameraFading.StartFadeOut();
    }

    /// <summary>
    /// The color string is forwarded as received; parsing is left to CameraFading.
    /// </summary>
    public void SetFadeColor(string color)
    {
        cameraFading.SetOverlayColor(color);
    }
}
