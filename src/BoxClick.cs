/*
 * Turns taps and voice selections into topic-cube feedback. HandleBoxHit maps a collider name to a
 * cube index. TouchCube then either highlights that cube, or, when startTopic is set and the index
 * equals touchedCube, plays its tap trigger and reports the topic id through
 * UnityMessageManager.SendMessageToRN. Colour fades run frame by frame from Update through a
 * single AnimTimeTracker, so only one renderer fades at a time. touchedCube (5 meaning no cube),
 * startTopic, activeCubeRoutine and favCubeAni are shared by all methods, and ResetColor clears
 * them together.
 */
using System;
using System.Collections;
using UnityEngine;

public class BoxClick : MonoBehaviour
{
    public bool activeCubeRoutine;
    public Camera camera;
    public TopicsManager topicManager;
    public Animator favoriteCube;
    public bool hitTopic;
    public bool startTopic;
    public int touchedCube;

    private bool favCubeAni;
    private bool buzzerPressed;
    private bool buzzerEnabled;

    private AnimTimeTracker timeTracker;

    private Color32 targetColor;
    private Color32 startColor;
    private Renderer targetRenderer;

    public bool specialCubeTouched = false;
    private static readonly int cubeColor = Shader.PropertyToID("Color_9BA67207");
    private static readonly int tapCube1 = Animator.StringToHash("TapCube1");
    private static readonly int tapCube2 = Animator.StringToHash("TapCube2");
    private static readonly int tapCube3 = Animator.StringToHash("TapCube3");
    private static readonly int tapCube4 = Animator.StringToHash("TapCube4");
    private static readonly int tap = Animator.StringToHash("Tap");
    public string lastSelectedCubeID;
    
    private const string CUBE4 = "C1_Cube_4";
    private const string CUBE3 = "C1_Cube_3";
    private const string CUBE2 = "C1_Cube_2";
    private const string CUBE1 = "C1_Cube_1";
    private const string TOPIC_SELECTED = " topic selected";
    private const string TOPIC_NOT_FOUND = " topic not found";
    private const string FAVORITECUBE_SELECTED = "FavoriteCube selected";
    private const string FAVORITECUBE = "FavoriteCube";

    #region gameplay
    
    public Animator cubeAnimator;
    public float colorChangeDuration = 0.23f; //Fade Time In Seconds on cube click
    
    public string debugSelected = "schlange";
    public Color32 defaultCubeColor = new Color32(0, 197, 168, 255);
    public Color32 touchedColor = new Color32(1, 188, 82, 255);

    #endregion

    /// <summary>
    /// Subscribing in Awake lets SetCubeComponents swap in the cube Animator whenever
    /// CubeCompositionInit raises OnInitializeCubes.
    /// </summary>
    private void Awake()
    {
        CubeCompositionInit.OnInitializeCubes += SetCubeComponents;
    }

    private void Update()
    {
        // A non-null tracker means a fade is running; ColorTimeHelper nulls it on the final step,
        // which stops these per-frame calls.
        if (timeTracker != null) ColorTimeHelper();
    }

    /// <summary>
    /// Collider names map to indices out of name order: C1_Cube_4 is 0, C1_Cube_3 is 1, C1_Cube_1
    /// is 2 and C1_Cube_2 is 3. VoiceBoxTrigger uses the inverse of this table, so the two must
    /// change together. Unknown names are ignored.
    /// </summary>
    public void HandleBoxHit(string colliderName)
    {
        switch (colliderName)
        {
            case CUBE4:
                TouchCube(0);
                break;
            case CUBE3:
                TouchCube(1);
                break;
            case CUBE1:
                TouchCube(2);
                break;
            case CUBE2:
                TouchCube(3);
                break;
            case FAVORITECUBE:
                // The favourite cube is ignored while its own animation or a topic-cube routine
                // runs, so rapid taps cannot start overlapping coroutines.
                if (!favCubeAni && !activeCubeRoutine) HandleFaveCube();

                break;
        }
    }


    /// <summary>
    /// Resolves a topic id to its index in the active topic list and replays it as a tap with
    /// startTopic already true and touchedCube equal to that index. TouchCube therefore skips the
    /// highlight step and selects at once. Clearing activeCubeRoutine first keeps a running cube
    /// routine from blocking the spoken selection.
    /// </summary>
    public void VoiceBoxTrigger(string id)
    {
        var cube = CheckActiveTopics(id);
        startTopic = true;
        activeCubeRoutine = false;
        touchedCube = cube;

        switch (cube)
        {
            case 0:
                HandleBoxHit(CUBE4);
                break;
            case 1:
                HandleBoxHit(CUBE3);
                break;
            case 2:
                HandleBoxHit(CUBE1);
                break;
            case 3:
                HandleBoxHit(CUBE2);
                break;
            // 5 is the not-found result of CheckActiveTopics; the id is reported back and
            // startTopic is cleared, so later taps begin with a fresh highlight.
            case 5:
                Debug.Log("false");
                UnityMessageManager.Instance.SendMessageToRN(id + TOPIC_NOT_FOUND);
                startTopic = false;
                break;
        }
    }

    /// <summary>
    /// Linear search by exact, case-sensitive id, and the list index doubles as the cube index. For
    /// example, with topics [a, b, c] the id b returns 1, which VoiceBoxTrigger sends on as
    /// C1_Cube_3.
    /// </summary>
    private int CheckActiveTopics(string id)
    {
        for (var i = 0; i < topicManager._activeTopicList.topics.Count; i++)
        {
            if (string.Equals(id, topicManager._activeTopicList.topics[i].id))
            {
                //cube id is equal to array element
                return i;
            }
        }

        return 5;
    }

    /// <summary>
    /// Three outcomes, all skipped while activeCubeRoutine is set. With no topic started, the cube
    /// is only highlighted and remembered. With a topic started and the same cube, the topic is
    /// selected. With a topic started and a different cube, the highlight is reset, which also
    /// clears startTopic.
    /// </summary>
    private void TouchCube(int id)
    {
        // Indices past the spawned cubes are dropped before any list lookup.
        if (id >= TopicCubeManager.instance._topicCubes.Count) return;
        if (!activeCubeRoutine && !startTopic)
        {
            touchedCube = id;
            startColorAnimation(
                TopicCubeManager.instance._topicCubes[id].GetComponent<Renderer>().material.GetColor(cubeColor),
                touchedColor, TopicCubeManager.instance._topicCubes[id].GetComponent<Renderer>());
        }

        if (!activeCubeRoutine && startTopic && id == touchedCube)
        {
            lastSelectedCubeID = topicManager._activeTopicList.topics[id].id;
            
            AudioManager.instance.TouchCube();
            // A special action fires only when special mode is on and this cube is the one
            // topicManager marks as special; it may set specialCubeTouched, which changes how
            // StartCubeAnimation ends.
            if (topicManager.showSpecial)
            {
                if (topicManager.cube == id)
                {
                    SpecialCubeInteraction(id);
                    
                }
                
            }

            // The coroutine sets activeCubeRoutine synchronously, locking out further taps until
            // ResetColor clears it after the delay.
            StartCoroutine(StartCubeAnimation(id));
            startColorAnimation(
                TopicCubeManager.instance._topicCubes[id].GetComponent<Renderer>().material.GetColor(cubeColor),
                touchedColor, TopicCubeManager.instance._topicCubes[id].GetComponent<Renderer>());
            // New topics lose their highlight half a second after being selected.
            if (topicManager._activeTopicList.topics[id].NewTopic) StartCoroutine(DehighlightRoutine(id));
        }
        else if (!activeCubeRoutine && startTopic && id != touchedCube)
        {
            ResetColor();
        }
    }

    /// <summary>
    /// With the default colorChangeDuration of 0.23 the wait is 0.73 s, so the touched-colour fade
    /// finishes before ResetColor fades back and clears the flags. The id parameter is captured, so
    /// the topic id is still known after ResetColor sets touchedCube to 5. A touched special cube
    /// whose value is not "uberraschung" is reverted after another 0.5 s and sends no selection
    /// message; every other path reports the id with TOPIC_SELECTED and swallows send failures.
    /// </summary>
    private IEnumerator StartCubeAnimation(int id)
    {
        activeCubeRoutine = true;
        PlayAnimation(id);
        yield return new WaitForSeconds(colorChangeDuration +0.5f);
        ResetColor();
        yield return null;
        // A touched special cube is settled here even when a room move has already reverted it.
        if (topicManager.showSpecial || specialCubeTouched)
        {
            if (specialCubeTouched)
            {
                if (string.Equals(topicManager.specialCube, "uberraschung") == false)
                {
                    yield return new WaitForSeconds(0.5f);
                    topicManager.RevertSpecialCube();
                    specialCubeTouched = false;
                }
                else
                {
                    try
                    {
                        UnityMessageManager.Instance.SendMessageToRN(topicManager._activeTopicList.topics[id].id + TOPIC_SELECTED);
                        Debug.Log(topicManager._activeTopicList.topics[id].id + TOPIC_SELECTED);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            else
            {
                try
                {
                    UnityMessageManager.Instance.SendMessageToRN(topicManager._activeTopicList.topics[id].id +
                                                                 TOPIC_SELECTED);
                    Debug.Log(topicManager._activeTopicList.topics[id].id + TOPIC_SELECTED);
                }
                catch (Exception e)
                {
                }
            }
        }
        else
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(topicManager._activeTopicList.topics[id].id +
                                                             TOPIC_SELECTED);
                Debug.Log(topicManager._activeTopicList.topics[id].id + TOPIC_SELECTED);
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Index i fires trigger TapCube(i+1) on cubeAnimator, so index 0 (collider C1_Cube_4) fires
    /// TapCube1; any other index does nothing.
    /// </summary>
    private void PlayAnimation(int id)
    {
        switch (id)
        {
            case 0:
                cubeAnimator.SetTrigger(tapCube1);
                break;
            case 1:

                cubeAnimator.SetTrigger(tapCube2);
                break;
            case 2:
                cubeAnimator.SetTrigger(tapCube3);
                break;
            case 3:

                cubeAnimator.SetTrigger(tapCube4);
                break;
        }
    }

    private void HandleFaveCube()
    {
        if (startTopic) FavoriteCubeAnimation();
    }

    /// <summary>
    /// Public entry that starts the favourite-cube routine without the startTopic, favCubeAni or
    /// activeCubeRoutine checks HandleBoxHit applies. It returns FAVORITECUBE_SELECTED at once,
    /// before the routine sends the same text.
    /// </summary>
    public string FavoriteCubeAnimation()
    {
        StartCoroutine(StartFavoriteCubeAnimation());

        return FAVORITECUBE_SELECTED;
    }


    /// <summary>
    /// Holds activeCubeRoutine and favCubeAni for 0.3 s so taps are ignored while the tap trigger
    /// plays, then clears the topic state so the next tap starts over.
    /// </summary>
    private IEnumerator StartFavoriteCubeAnimation()
    {
        activeCubeRoutine = true;
        favCubeAni = true;
        favoriteCube.SetTrigger(tap);

        AudioManager.instance.TouchCube();
        yield return new WaitForSeconds(0.3f);

        // A highlighted topic cube fades back to its default colour.
        ResetColor();
        touchedCube = 5;
        hitTopic = false;
        startTopic = false;
        activeCubeRoutine = false;
        favCubeAni = false;

        try
        {
            UnityMessageManager.Instance.SendMessageToRN(FAVORITECUBE_SELECTED);
        }
        catch (Exception e)
        {
            
        }
    }

    /// <summary>
    /// Acts on topicManager.specialCube; "uberraschung" and unrecognised values do nothing and
    /// leave specialCubeTouched false. For the message cases the flag is set only after the send
    /// returns, so a throwing send leaves it false and the logged exception is the only trace.
    /// </summary>
    public void SpecialCubeInteraction(int id)
    {
        switch (topicManager.specialCube)
        {
            case "explosion":
                CutsceneResourceManager.instance.LoadCutsceneFromResource("Action_Explosion");

                specialCubeTouched = true;
                
                
                break;
            case "singen":
                try
                {
                    UnityMessageManager.Instance.SendMessageToRN("SongRandom");
                    specialCubeTouched = true;

                    Debug.Log("SongRandom");
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }

                break;
            case "spielen":
                // Looks the dolly up by object name on each call; if Dolly_Animation or its
                // RoomChanging component is absent, this throws before specialCubeTouched is set.
                GameObject.Find("Dolly_Animation").GetComponent<RoomChanging>().GoToLeftRoom();
                specialCubeTouched = true;
                break;
            case "uberraschung":
                break;
            case "witz":
                try
                {
                    UnityMessageManager.Instance.SendMessageToRN("JokeRandom");
                    specialCubeTouched = true;

                    Debug.Log("JokeRandom");
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }

                break;
        }
    }

    /// <summary>
    /// Waits 0.5 s so the dehighlight follows the tap, then dehighlights the cube and clears
    /// newTopic on that topic.
    /// </summary>
    private IEnumerator DehighlightRoutine(int id)
    {
        yield return new WaitForSeconds(.5f);
        TopicCubeManager.instance.DehighlightCube(id, topicManager._activeTopicList.topics[id].id, true);
        topicManager._activeTopicList.topics[id].newTopic = false;
    }

    /// <summary>
    /// When U equals exactly 1, the target colour is written and the tracker dropped. Any other
    /// value blends start to target by U, which Color.Lerp clamps to 0..1. For example, a green
    /// channel going from 197 to 188 sits near 192 at U 0.5.
    /// </summary>
    private void ColorTimeHelper()
    {
        Color32 setColor;
        if (timeTracker.U == 1)
        {
            setColor = targetColor;
            timeTracker = null;
        }
        else
        {
            setColor = Color.Lerp(startColor, targetColor, timeTracker.U);
        }

        targetRenderer.material.SetColor(cubeColor, setColor);
    }

    /// <summary>
    /// Keeps a single fade at a time: an unfinished fade has its renderer snapped to that fade's
    /// target so it is not left part-way. A new tracker of colorChangeDuration seconds then
    /// restarts timing for the new renderer.
    /// </summary>
    private void startColorAnimation(Color32 startCubeC, Color32 targetCubeC, Renderer targetR)
    {
        if (timeTracker != null && timeTracker.U < 1 && targetRenderer != null)
        {
            targetRenderer.material.SetColor(cubeColor, targetColor);
        }

        startColor = startCubeC;
        targetColor = targetCubeC;
        targetRenderer = targetR;

        timeTracker = new AnimTimeTracker(colorChangeDuration);
    }

    /// <summary>
    /// The start colour is read from cube id, but the fade targets the renderer of touchedCube. Any
    /// lookup exception, such as an index past the cube list, is swallowed so the flags below are
    /// still reset. activeCubeRoutine is left unchanged.
    /// </summary>
    public void ResetCubeTouch(int id)
    {
        startTopic = false;
        hitTopic = false;
        try
        {
            startColorAnimation(
                TopicCubeManager.instance._topicCubes[id].GetComponent<Renderer>().material.GetColor(cubeColor),
                defaultCubeColor, TopicCubeManager.instance._topicCubes[touchedCube].GetComponent<Renderer>());
        }
        catch (Exception e)
        {
        }

        touchedCube = 5;

        favCubeAni = false;
    }

    /// <summary>
    /// Fades the last touched cube back to defaultCubeColor and clears every shared selection flag;
    /// a lookup failure skips the fade but not the reset.
    /// </summary>
    public void ResetColor()
    {
        try
        {
            startColorAnimation(
                TopicCubeManager.instance._topicCubes[touchedCube].GetComponent<Renderer>().material.GetColor(cubeColor),
                defaultCubeColor, TopicCubeManager.instance._topicCubes[touchedCube].GetComponent<Renderer>());
        }
        catch (Exception e)
        {
        }

        touchedCube = 5;
        hitTopic = false;
        startTopic = false;
        activeCubeRoutine = false;
        favCubeAni = false;
    }

    /// <summary>
    /// Runs on OnInitializeCubes and replaces the inspector-set cubeAnimator with the Animator on
    /// incomingCubes, which PlayAnimation then triggers.
    /// </summary>
    private void SetCubeComponents()
    {
        Debug.Log("Set Cube components");
        cubeAnimator = TopicCubeManager.instance.incomingCubes.GetComponent<Animator>();
    }

    /// <summary>
    /// Editor context-menu action that passes debugSelected to GameManager's
    /// nativeBridge.TopicSelected.
    /// </summary>
    [ContextMenu("Debug Voice Selection")]
    public void DebugTest()
    {
        GameManager.instance.nativeBridge.TopicSelected(debugSelected);
    }
}
