/*
 * A persistent singleton that loads, plays and replaces Slate cutscenes as children of its own
 * GameObject. Names arrive from CutsceneSequencePlayer's PlayCutscene event or are drawn at random
 * from XML lists read by RandomCutsceneLists. FilterCutsceneID turns a name into a Resources path,
 * and PrepareLoading stops and destroys the current cutscene before instantiating the new one.
 * Slate's started and stopped events drive CutsceneRunning, which starts or stops the
 * AutomaticCutscenePlayer timer in automatic mode. Load failures are reported to the host app
 * through UnityMessageManager, and skipSequenceScene lets a running sequence move on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using XNode;
using Slate;
using UnityEngine.Events;

public class CutsceneResourceManager : MonoBehaviour
{
    public static CutsceneResourceManager instance = null;

    /// <summary>
    /// Resource loads prefabs through Resources.Load; AssetBundle hands the name to
    /// LoadAssetBundles instead.
    /// </summary>
    public enum AssetType{Resource, AssetBundle};
    public enum AutomaticCutscene{On, Off}

	[Header("Woozle Goozle Components")]
    public List<GameObject> woozleGoozleElements;
    public GameObject cutsceneGO;
    public Cutscene activeCutscene;

	[Header("Load Cutscene + Press J")]
	public string sceneName;
    public GameObject nextCutscene;
    public AssetType assetType;
    public string randomCutsceneCategory = "Filler";

    [Header("Automatic Random Cutscene Trigger")]
    [SerializeField]
    public AutomaticCutscene automaticCutscene;
    public AutomaticCutscenePlayer automaticCutscenePlayer;
    public bool automaticRandomCutscene;
    public bool cutsceneRunning;
    public int lastRandom;
    public MicrophoneInteraction micInteraction;

    private RandomCutsceneLists randomCutsceneLists;
    public CutsceneSequencePlayer cutsceneSequencePlayer;
    public string calledCutscene;
    public string lastcutscene;
    public float cutsceneLength;

    public UnityEngine.Events.UnityEvent skipSequenceScene = new UnityEvent();

    /// <summary>
    /// The setter keeps the bool, the enum and the AutomaticCutscenePlayer's enabled state in step.
    /// InitElements applies the same mapping from the enum at startup.
    /// </summary>
    public bool AutomaticRandomCutscene
    {
        get
        {
            return automaticRandomCutscene;
        }
        set
        {
            automaticRandomCutscene = value;
            automaticCutscenePlayer.enabled = value;
            if (automaticRandomCutscene == true)
            {
                automaticCutscene = AutomaticCutscene.On;
            }
            else if (automaticRandomCutscene == false)
            {
                automaticCutscene = AutomaticCutscene.Off;
            }
        }
    }
    public void SetAutomaticCutscene(bool value)
    {
        AutomaticRandomCutscene = value;
    }
    public void StopActiveCutscene()
    {
        // Rewinding the voice audio keeps the next cutscene from starting partway through the
        // clip. A cutscene destroyed by a failed load is no longer there to stop.
        if (activeCutscene != null && activeCutscene.isActive)
        {
            activeCutscene.Stop();
            AudioManager.instance.woozleAudio.time = 0f;
        }
    }

    public bool CutsceneRunning
    {
        get
        {
            return cutsceneRunning;
        }
        set
        {
            cutsceneRunning = value;
            // The timer reacts only when the mode is On: a stop restarts the countdown and a start
            // halts it. When the mode is Off, only the flag changes.
            if (automaticCutscene == AutomaticCutscene.On && cutsceneRunning == false)
            {
                automaticCutscenePlayer.StartTimer();
            }
            else if (automaticCutscene == AutomaticCutscene.On && cutsceneRunning == true)
            {
                automaticCutscenePlayer.StopTimer();
            }
        }
    }

    public UnityEngine.Object[] randomTopicList;
    private int randomTopicListLength;

    public UnityEngine.Object[] randomChatList;
    private int randomChatListLength;

    /// <summary>
    /// CUTSCENE prefixes every Resources path. Names beginning with QUIZ, CHAT or MACHINE get one
    /// extra subfolder level in FilterCutsceneID.
    /// </summary>
    const string CUTSCENE = "Cutscenes/";
    const string QUIZ = "Quiz";
    const string CHAT = "Chat";
    const string MACHINE = "Machine";
    const string CUTSCENE_NOT_FOUND = "Cutscene not found";
    const string PLAY_CLIP_FINISHED = "PlayClipfinished";

    const string AUTOMATIC_RANDOM_CHAT = "AutomaticRandomChat";
    const string AUTOMATIC_RANDOM_TOPIC = "AutomaticRandomTopic";
    // Use this for initialization  

    void Awake()
    {

        // A duplicate destroys its own object and stops here, so only the kept instance subscribes.
        if (instance == null)
            instance = this;
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        // These are static events; the kept instance lives on across scene loads.
        Cutscene.OnCutsceneStarted += PlayCutsceneStarted;
        Cutscene.OnCutsceneStopped += PlaySceneFinished;
        CutsceneSequencePlayer.PlayCutscene += LoadCutsceneFromResource;
        CutsceneSequencePlayer.StopActiveSequence += StopActiveCutscene;

        InitElements();
    }

    void InitElements()
    {
        cutsceneGO = this.gameObject;
        // The first child must carry a Cutscene, which becomes the initial active one.
        // AutomaticCutscenePlayer, CutsceneSequencePlayer and RandomCutsceneLists must sit on this
        // same object.
        activeCutscene = cutsceneGO.transform.GetChild(0).gameObject.GetComponent<Slate.Cutscene>();
        automaticCutscenePlayer = GetComponent<AutomaticCutscenePlayer>();
        if (automaticCutscene == AutomaticCutscene.Off)
        {
            automaticCutscenePlayer.enabled = false;
            automaticRandomCutscene = false;
        } 
        else if(automaticCutscene==AutomaticCutscene.On)
        {
            automaticCutscenePlayer.enabled = true;
            automaticRandomCutscene = true;
        }
        cutsceneSequencePlayer = GetComponent<CutsceneSequencePlayer>();
        randomCutsceneLists = GetComponent<RandomCutsceneLists>();
        

    }

    void Update()
    {
        // Pressing J sends sceneName to the NativeBridge object found by name.
        if (Input.GetKeyDown(KeyCode.J))
            GameObject.Find("NativeBridge").GetComponent<NativeBridge>().PlayScene(sceneName);
    }



    void PlayCutsceneStarted(Cutscene cutscene)
    {
        CutsceneRunning = true;
    }

    void PlaySceneFinished(Cutscene cutscene)
        {
        CutsceneRunning = false;
    }
    public void LoadCutsceneFromResource( string cutScene)
    {
        if (assetType == AssetType.Resource)
        {
            PrepareLoading(cutScene);

        }
        else if (assetType == AssetType.AssetBundle)
        {
            LoadAssetBundles.instance.LoadCutsceneFromAssetBundle(cutScene);
        }

    }

    void PrepareLoading(string cutScene)
    {
            // The requested name is kept so the finished messages below name it even when loading
            // fails.
            calledCutscene = cutScene;
            var cutsceneStringID = FilterCutsceneID(cutScene,false);

            // Resources.Load gives null when no GameObject exists at that path, which leads to the
            // not-found branch.
            nextCutscene = Resources.Load(cutsceneStringID, typeof(GameObject)) as GameObject;

            if (nextCutscene != null)
            {
                StopActiveCutscene();
                try
                {
                    if (activeCutscene != null)
                    {
                        Destroy(activeCutscene.gameObject);
                    }
                }
                catch (System.Exception)
                {
                    
                }
                try
                {
                    // The prefab reference is replaced by its clone, which is named after the
                    // request and parented under this object so it lives on with the manager
                    // across scene loads.
                    nextCutscene = Instantiate(nextCutscene);
                    nextCutscene.name = cutScene;

                    nextCutscene.transform.parent = cutsceneGO.transform;
                    activeCutscene = nextCutscene.GetComponent<Cutscene>();
                    // The voice audio is rewound before Play so the new clip starts from its
                    // beginning.
                    AudioManager.instance.woozleAudio.time = 0;
                    activeCutscene.Play();



                }
                catch (System.Exception e)
                {
                    // When instantiating or playing throws, the host still gets a not-found
                    // message with the exception text, followed by the finished message. This
                    // branch does not invoke skipSequenceScene.
                    UnityMessageManager.Instance.SendMessageToRN(CUTSCENE_NOT_FOUND + e);
                    UnityMessageManager.Instance.SendMessageToRN(PLAY_CLIP_FINISHED + calledCutscene);
                }

            }
        
        else
        {
            StopActiveCutscene();
            UnityMessageManager.Instance.SendMessageToRN(CUTSCENE_NOT_FOUND);
            Debug.Log(CUTSCENE_NOT_FOUND);
            UnityMessageManager.Instance.SendMessageToRN(PLAY_CLIP_FINISHED + calledCutscene);
            Debug.Log(PLAY_CLIP_FINISHED + calledCutscene);

            // CutsceneSequencePlayer listens here through SkipCutscene, which moves a running
            // sequence past the missing entry.
            skipSequenceScene.Invoke();

        }
    }
    /// <summary>
    /// Splits on underscores. For example, "Quiz_Animals_01" gives
    /// "Cutscenes/Quiz/Animals/Quiz_Animals_01", or "Cutscenes/Quiz/Animals" when random. "Intro_1"
    /// gives "Cutscenes/Intro/Intro_1". "Filler" as random gives "Cutscenes/Filler". A lone "Quiz"
    /// has no second part and falls through to give "Cutscenes/Quiz/Quiz".
    /// </summary>
    public string FilterCutsceneID(string cutscene, bool isRandom)
    {        
        string[] parts = cutscene.Split('_');
        string cutsceneID;
            if (String.Equals(parts[0].Trim(),QUIZ)||String.Equals(parts[0].Trim(), CHAT) || String.Equals(parts[0].Trim(), MACHINE))
            {
                if (parts.Length > 1)
                {
               if (!isRandom)
                    {
                        cutsceneID = CUTSCENE + parts[0].Trim() + "/" + parts[1].Trim() + "/" + cutscene;
                    }
               else {
                    cutsceneID = CUTSCENE + parts[0].Trim() + "/" + parts[1].Trim();
                    }
                return cutsceneID;
                }
               
        }
        if (!isRandom)
        {
            cutsceneID = CUTSCENE + parts[0].Trim() + "/" + cutscene;
        }
        else
        {
            cutsceneID = CUTSCENE + parts[0].Trim();
        }       
        return cutsceneID;


    }
    public void LoadRandomCutscene( string category )
    {
        var xmlPath = FilterCutsceneID(category, true);
        // LoadXMLList returns the entry count, and nothing is played when it is zero.
        int count = randomCutsceneLists.LoadXMLList(xmlPath);
        if (count > 0)
            StartCoroutine(GrabRandomScene(count, randomCutsceneLists.randomList.cutscene));
    }

    IEnumerator GrabRandomScene(int cutsceneCount,List<string> list)
    {
        // The generator is reseeded on each call from the current millisecond, a value from 0 to
        // 999.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        int randomAni = UnityEngine.Random.Range(0, cutsceneCount);
        if (cutsceneCount > 1)
        {
            // With two or more entries, the draw repeats one frame at a time until it differs from
            // the previous pick. With count 3 and lastRandom 1, a draw of 1 is redrawn and a 2 is
            // accepted. A single entry may repeat.
            while (randomAni == lastRandom)
            {
                Debug.Log("Generate new");
                randomAni = UnityEngine.Random.Range(0, cutsceneCount);
                yield return new WaitForEndOfFrame();
            }
        }            
        // lastRandom is shared by every category, so the no-repeat rule compares against the last
        // pick from any list.
        lastRandom = randomAni;

        var cutsceneName = list[randomAni];


        LoadCutsceneFromResource(cutsceneName);
    }

    public void LoadAutomaticRandomCutscene(string category)
    {
        // Unlike LoadRandomCutscene, the category is appended directly without FilterCutsceneID.
        // Categories other than the two constants do nothing.
        var xmlPath = CUTSCENE + category;
        switch (category)
        {
            case AUTOMATIC_RANDOM_CHAT:
                var numberChat = randomCutsceneLists.LoadXMLList(xmlPath);
                // As in LoadRandomCutscene, an empty or missing list plays nothing.
                if (numberChat > 0)
                    StartCoroutine(GrabRandomScene(numberChat, randomCutsceneLists.randomList.cutscene));
                break;
            case AUTOMATIC_RANDOM_TOPIC:
                var numberTopics = randomCutsceneLists.LoadXMLList(xmlPath);
                if (numberTopics > 0)
                    StartCoroutine(GrabRandomScene(numberTopics, randomCutsceneLists.randomList.cutscene));
                break;
        }

    }
    #region NativeInterface
    [ContextMenu("ToogleTest")]
    public void ToogleNativeCutsceneEnabler()
    {
        // Only asks NativeBridge for the opposite of the current flag; no local state changes
        // here.
        if (automaticRandomCutscene == true)
        {

        GameObject.Find("NativeBridge").GetComponent<NativeBridge>().SetAutotriggerAnimation("false");
        }
        else
        {
            GameObject.Find("NativeBridge").GetComponent<NativeBridge>().SetAutotriggerAnimation("true");
        }
    }

    [ContextMenu("Auto On")]
    public void ToogleNativeCutsceneOn()
    {
        // Writes the field directly, bypassing the AutomaticRandomCutscene setter, so the enum and
        // AutomaticCutscenePlayer.enabled stay as they were.
        automaticRandomCutscene = true;
        GameObject.Find("NativeBridge").GetComponent<NativeBridge>().SetAutotriggerAnimation("true");
    }
    [ContextMenu("Auto Off")]
    public void ToogleNativeCutsceneOff()
    {
        automaticRandomCutscene = false;
        GameObject.Find("NativeBridge").GetComponent<NativeBridge>().SetAutotriggerAnimation("false");
    }
    #endregion
}
