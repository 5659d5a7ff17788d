/*
 * Drives the topic cubes from a single persistent manager. It spawns a cube prefab as a child,
 * then runs a timed sequence: lower the tubes, play a spawn sound, trigger the appear animation
 * and hide the tubes again. Later spawns load a transition cutscene, or replay the appear sequence
 * on the same instance through StartCubesDisappear. Highlight methods tint and outline up to four
 * slots in _topicCubes, tracking each slot in its own flag plus one overall flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Eight compass directions as unit-step offsets; the diagonals have length √2, not 1.
/// </summary>
internal class CardinalDirection
{
    public static readonly Vector2 Up = new Vector2(0, 1);
    public static readonly Vector2 Down = new Vector2(0, -1);
    public static readonly Vector2 Right = new Vector2(1, 0);
    public static readonly Vector2 Left = new Vector2(-1, 0);
    public static readonly Vector2 UpRight = new Vector2(1, 1);
    public static readonly Vector2 UpLeft = new Vector2(-1, 1);
    public static readonly Vector2 DownRight = new Vector2(1, -1);
    public static readonly Vector2 DownLeft = new Vector2(-1, -1);
}

public class TopicCubeManager : MonoBehaviour
{
    public static TopicCubeManager instance = null;
    private static readonly int appearTrigger = Animator.StringToHash("Appear");
    private static readonly int disappearTrigger = Animator.StringToHash("Disappear");
    private static readonly int cubesDownTrigger = Animator.StringToHash("CubesDown");
    private static readonly int cubeColor = Shader.PropertyToID("Color_9BA67207");

    public TopicsManager topicManager;
    public List<GameObject> _nextCubes = new List<GameObject>();
    public List<MeshRenderer> tubesRenderer;
    public GameObject incomingCubes;
    public GameObject topicCubes;
    public List<MeshRenderer> _topicPlanesRenderer = new List<MeshRenderer>();
    /// <summary>
    /// Indexed by slot 0 to 3 in the highlight methods, so it must already hold the cube for any id
    /// passed there.
    /// </summary>
    public List<GameObject> _topicCubes = new List<GameObject>();
    public Color32 highlightColor= new Color32(0, 115, 190, 255);
    public Color32 defaultCubeColor = new Color32(0, 197, 168, 255);
    private Animator tubesAnimator;
    /// <summary>
    /// Set after the first spawn when onboarding was skipped; once set, spawns play the wishing
    /// sound.
    /// </summary>
    public bool firstInit;
    public bool initFav;
    /// <summary>
    /// One flag per slot; cubeHightlighted stays true while any of them is set.
    /// </summary>
    private bool cube1Highlighted;
    private bool cube2Highlighted;
    private bool cube3Highlighted;
    private bool cube4Highlighted;
    public bool cubeHightlighted = false;
    private const string SPAWN_NEW_CUBES = "SFX_Spawn_new_cubes";
    private const string SPAWN_NEW_CUBES_FAVORITE = "SFX_Spawn_new_cubes_with_favorite";
    private const string SPAWN_NEW_CUBES_WISHING = "SFX_Spawn_new_cubes_with_wishing";
    private const string TRANSITION_THROWING = "Transition_Throwing";

    // Use this for initialization
    void Start()
    {
    }

    void Awake()
    {
        // Keeps the first instance; a later duplicate schedules its own GameObject for
        // destruction.
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);

        DontDestroyOnLoad(gameObject);

        topicCubes = Resources.Load("Prefabs/Cubes_Comp1", typeof(GameObject)) as GameObject;
        // Requires an object named Tubes with an Animator in the loaded scene. The zero-delay
        // coroutine then hides the tube renderers on a following frame.
        tubesAnimator = GameObject.Find("Tubes").GetComponent<Animator>();
        StartCoroutine(ToogleTubes(0, false));
    }

    // Update is called once per frame
    void Update()
    {
    }

    [ContextMenu("InstantiateNewCubes")]
    public void InstantiateNewCubes()
    {
        StartCoroutine(ToogleTubes(0, true));

        // Only the first call instantiates the prefab and schedules its appear animation after one
        // second; while cubes exist, the transition cutscene is loaded instead.
        if (incomingCubes == null)
        {
            incomingCubes = Instantiate(topicCubes);
            incomingCubes.transform.parent = gameObject.transform;
            StartCoroutine(DelayedAnimationCall(1f, appearTrigger));
        }
        else if (incomingCubes != null)
        {
            CutsceneResourceManager.instance.LoadCutsceneFromResource(TRANSITION_THROWING);
        }
        ResetHighlight();
    }

    /// <summary>
    /// Runs the spawn sequence: lower the tubes, pick a sound from firstInit and skippedOnboarding,
    /// vibrate, wait, trigger the cubes, then hide the tubes. With time 1 on the favourite path,
    /// the cubes appear about 1.01 s in, the favourite shows at 3.01 s and the tubes hide at 5.01
    /// s.
    /// </summary>
    IEnumerator DelayedAnimationCall(float time, int trigger)
    {
        tubesAnimator.SetTrigger(cubesDownTrigger);
        yield return new WaitForSeconds(0.01f);

        if (!firstInit && GameManager.instance.skippedOnboarding)
        {
            Debug.Log("Play this");
            AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, SPAWN_NEW_CUBES_FAVORITE, 0.5f);
        }
        else if (!firstInit && !GameManager.instance.skippedOnboarding)
        {
            AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, SPAWN_NEW_CUBES, 0.5f);
            initFav = true;
        }
        else if (firstInit)
        {
            AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, SPAWN_NEW_CUBES_WISHING, 0.5f);
        }
        GameManager.instance.Vibrate();

        yield return new WaitForSeconds(time);
        incomingCubes.GetComponent<Animator>().SetTrigger(trigger);
        incomingCubes.GetComponent<CubeCompositionInit>().RenderAllCubes();

        // The favourite cube is shown only once, because firstInit is set before the wait.
        if (!firstInit && GameManager.instance.skippedOnboarding)
        {
            firstInit = true;
            yield return new WaitForSeconds(2f);
            GameManager.instance.ShowFavoriteCube();
        }

        StartCoroutine(ToogleTubes(2f, false));
    }

    public void StartCubesDisappear()
    {
        // Assumes cubes were spawned; the appear sequence then reruns on this same instance after
        // one second.
        incomingCubes.GetComponent<Animator>().SetTrigger(disappearTrigger);
        incomingCubes.GetComponent<CubeCompositionInit>().UpdateSprites();

        StartCoroutine(DelayedAnimationCall(1f, appearTrigger));
    }

    IEnumerator ToogleTubes(float time, bool value)
    {
        yield return new WaitForSeconds(time);

        foreach (var tube in tubesRenderer)
        {
            tube.enabled = value;
        }
    }

    public void LoadNextCubes(string json)
    {
        topicManager.SetNextTopicsTubes(json);
    }

    [ContextMenu("Delete Cubes")]
    public void ResetCubes()
    {
        // Only the lists are emptied here; nulling incomingCubes makes the next
        // InstantiateNewCubes spawn a fresh prefab instead of loading the cutscene.
        _topicCubes.Clear();
        _topicPlanesRenderer.Clear();

        if (incomingCubes != null)
        {
            Destroy(incomingCubes.gameObject);
            incomingCubes = null;
        }
    }

    [ContextMenu("HighlightTest")]
    public void HighlightTest()
    {
        HighlightCube(0);
    }

    public void HighlightCube(int id)
    {
        // Ids outside 0 to 3 set no slot flag but still index _topicCubes and set
        // cubeHightlighted.
        cubeHightlighted = true;
        switch (id)
        {
            case 0:
                cube1Highlighted = true;
                break;
            case 1:
                cube2Highlighted = true;
                break;
            case 2:
                cube3Highlighted = true;
                break;
            case 3:
                cube4Highlighted = true;
                break;
        }
        GameObject highlight = _topicCubes[id].transform.Find("Highlight").gameObject;
        highlight.GetComponent<MeshRenderer>().enabled = true;
        
        // Renderer.material gives this renderer its own material instance, so the tint affects
        // only this cube.
        _topicCubes[id].GetComponent<Renderer>().material.SetColor(cubeColor, highlightColor);
    }

    public void DehighlightCube(int id, string topicID, bool reset)
    {
        switch (id)
        {
            case 0:
                cube1Highlighted = false;
                break;
            case 1:
                cube2Highlighted = false;
                break;
            case 2:
                cube3Highlighted = false;
                break;
            case 3:
                cube4Highlighted = false;
                break;
        }
        GameObject highlight = _topicCubes[id].transform.Find("Highlight").gameObject;
        highlight.GetComponent<MeshRenderer>().enabled = false;
        
        _topicCubes[id].GetComponent<Renderer>().material.SetColor(cubeColor, defaultCubeColor);
        // With reset, the topic manager also clears the mark on topicID.
        if (reset)
        {
            topicManager.ResetMarkedTopic(topicID);
        }

        // Recomputed from all four flags, so the overall flag clears only when the last slot is
        // released.
        if (!cube1Highlighted && !cube2Highlighted && !cube3Highlighted && !cube4Highlighted)
        {
            cubeHightlighted = false;
        }
    }

    /// <summary>
    /// Same visual revert as the overload above, but leaves topic marks untouched.
    /// </summary>
    public void DehighlightCube(int id)
    {
        if (id == 0 && cube1Highlighted)
        {
            cube1Highlighted = false;
        }
        else if (id == 1 && cube2Highlighted)
        {
            cube2Highlighted = false;
        }
        else if (id == 2 && cube3Highlighted)
        {
            cube3Highlighted = false;
        }
        else if (id == 3 && cube4Highlighted)
        {
            cube4Highlighted = false;
        }
        GameObject highlight = _topicCubes[id].transform.Find("Highlight").gameObject;
        highlight.GetComponent<MeshRenderer>().enabled = false;
        
        _topicCubes[id].GetComponent<Renderer>().material.SetColor(cubeColor, defaultCubeColor);

        if (!cube1Highlighted && !cube2Highlighted && !cube3Highlighted && !cube4Highlighted)
        {
            cubeHightlighted = false;
        }
    }

    /// <summary>
    /// Clears only the flags; highlight children and cube colours keep their current state.
    /// </summary>
    public void ResetHighlight()
    {
        cube1Highlighted = false;
        cube2Highlighted = false;
        cube3Highlighted = false;
        cube4Highlighted = false;

        cubeHightlighted = false;
    }
}
