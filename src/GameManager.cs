/*
 * Runs the app's start-up and global controls as one instance kept across scene loads. Start picks
 * a path by applicationMode: Demo hides the overlay image and Build shows it opaque black.
 * Onboarding and Starting each run a timed coroutine that publishes the screen size, drives
 * animators and sounds, loads cutscenes through CutsceneResourceManager and reports to the host
 * through UnityMessageManager. Other members pause and resume through the time scale, vibrate the
 * device, show the favorite cube and clear the scene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

using Slate;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public enum ApplicationMode { Demo, Build, Onboarding, Starting }
    public enum CameraView {Game, Topic, Chat, Play, Turn}

    private const string ONBOARDINGFLICKER = "SFX_01_elektrische_geraeusche_onboarding1";
    private const string AUFSTEHEN = "SFX_09_aufstehen";
    private const string FAVORITECUBESOUND = "SFX_Lieblingswuerfel";

    private static readonly int idle = Animator.StringToHash("Idle");
    private static readonly int appear = Animator.StringToHash("Appear");
    private static readonly int hidden = Animator.StringToHash("Hidden");

    [HideInInspector]
    public bool globalDebug = true;
    public NativeBridge nativeBridge;

    /// <summary>
    /// GameManager script for handling global application functions
    /// </summary>
    public LightFlickerer lightFlicker;

    public GameObject buzzer;

    public Animator favoriteCube;
    public MeshRenderer favoriteCubeShadow;

    public bool micStopsScene;
    public bool cameraInitialized = false;

    [HeaderAttribute("WoozleAnimator")]
    public Animator woozleAnimator;

    [HeaderAttribute("Set ApplicationMode for advanced debug")]
    [SerializeField] public ApplicationMode applicationMode = ApplicationMode.Demo;

    public int screenWidth = 1920;
    public int screenHeight = 1080;

    public CameraView cameraView = CameraView.Topic;

    public static event Action<int, int> OnSetGlobalResolution;
    public Camera cam;
    [SerializeField]
    public GameObject _testCanvas;

    public bool _showDevCanvas = true;
    public RoomChanging roomChanging;
    public GameObject dustswiper;
    public bool favoriteCubeShown = false;

    public bool skippedOnboarding = true;
    public Text m_debug;

    public static GameManager instance = null;

    private void Awake()
    {
        // The first instance wins; later copies destroy themselves and stop here.
        if (instance == null) instance = this;
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        Resources.UnloadUnusedAssets();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SceneManager.sceneLoaded += OnSceneLoaded;
        // The screen size is restored from what SetExplosionParameter saved, with 1920 by 1080 as
        // the default before anything is saved.
        screenWidth = PlayerPrefs.GetInt("screenWidth", 1920);
        screenHeight = PlayerPrefs.GetInt("screenHeight", 1080);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (Application.isEditor) Debug.Log("UnitySceneLoaded: " + scene.name);
        // A failure to message the host is ignored, so it doesn't affect scene loading.
        try
        {
            UnityMessageManager.Instance.SendMessageToRN("UnitySceneLoaded");
        }
        catch (Exception)
        {
        }
    }

    private void Start()
    {
        InitElements();

        if (applicationMode == ApplicationMode.Demo)
        {
            lightFlicker._uiImage.enabled = false;
            woozleAnimator.SetFloat("Speedmultiplier", 1);
        }
        else if (applicationMode == ApplicationMode.Build)
        {
            lightFlicker._uiImage.enabled = true;
            // Build mode covers the view with an opaque black image.
            lightFlicker._uiImage.color = new Color32(0, 0, 0, 255);
        }
        else if (applicationMode == ApplicationMode.Onboarding)
        {
            Onboarding();
        }
        else if (applicationMode == ApplicationMode.Starting)
        {
            Starting();
        }
    }

    private void SetResolution(int width,int heigth)
    {
        screenWidth = width;
        screenHeight = heigth;
    }

    private void InitElements()
    {

        if (_testCanvas == null)
        {
            if (Application.isEditor) Debug.LogError("Cannot find cutscenes gameobject!");
        }
        else if (_showDevCanvas == true)
        {
            _testCanvas.SetActive(true);
            if (Application.isEditor) Debug.Log("Test Canvas set active");
        }
        else
        {
            _testCanvas.SetActive(false);
            if (Application.isEditor) Debug.Log("Test Canvas set inactive");
        }
    }

    #region Onboarding

    [ContextMenu("Start Onboarding")]
    public void Onboarding()
    {
        // Onboarding turns off swiping and random cutscenes and sets skippedOnboarding to false.
        // That flag later makes AutomaticCutscenePlayer load Navigational cutscenes and makes the
        // favorite cube play its sound.
        TouchManager.instance.SwipeEnabled = false;
        
        if (Application.isEditor) Debug.Log("Start Onboarding");
        micStopsScene = false;
        skippedOnboarding = false;

        buzzer = Instantiate(Resources.Load("Prefabs/BuzzerObject", typeof(GameObject)) as GameObject);
        buzzer.name = "BuzzerGO";
        CutsceneResourceManager.instance.AutomaticRandomCutscene = false;
        StartCoroutine(DelayedOnboarding());
        
    }

    private IEnumerator DelayedOnboarding()
    {
        // The screen size is published after 1 s, then the coroutine waits until cameraInitialized
        // is true. It then starts the flicker and the motherboard animation, sets Woozle's speed 3
        // s later, and loads Onboarding_1 2 s after that.
        yield return new WaitForSeconds(1);
        SetExplosionParameter();
        // The loop checks once per frame and waits with no time limit for as long as
        // cameraInitialized stays false.
        while (!cameraInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        lightFlicker.StartFlickerOnboarding(ONBOARDINGFLICKER);
        GameObject.Find("Motherboard").GetComponent<Animator>().SetTrigger("onboarding");
        yield return new WaitForSeconds(3);
        woozleAnimator.SetFloat("Speedmultiplier", 1);
        yield return new WaitForSeconds(2);

        CutsceneResourceManager.instance.LoadCutsceneFromResource("Onboarding_1");
        yield return new WaitForSeconds(1);
    }

    private void SetExplosionParameter()
    {
        // The live screen size is broadcast to OnSetGlobalResolution listeners and saved to
        // PlayerPrefs, so Awake restores it on the next launch.
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        OnSetGlobalResolution(screenWidth,screenHeight);

        PlayerPrefs.SetInt("screenWidth",screenWidth);
        PlayerPrefs.SetInt("screenHeight", screenHeight);
    }

    [ContextMenu("New Onboarding")]
    public void Onboarding6()
    {
        // This variant skips the buzzer, the flicker and the camera wait: it hides the overlay and
        // loads Onboarding_6 after 1 s.
        TouchManager.instance.SwipeEnabled = false;
        lightFlicker._uiImage.enabled = false;
        micStopsScene = false;
        skippedOnboarding = false;
        CutsceneResourceManager.instance.AutomaticRandomCutscene = false;
        woozleAnimator.SetFloat("Speedmultiplier", 1);
        StartCoroutine(DelayedOnboarding6());
    }

    private IEnumerator DelayedOnboarding6()
    {
        yield return new WaitForSeconds(1);
        CutsceneResourceManager.instance.LoadCutsceneFromResource("Onboarding_6");
        GameObject.Find("Motherboard").GetComponent<Animator>().enabled = false;
    }
    #endregion Onboarding

    [ContextMenu("Start Starting")]
    public void Starting()
    {
        micStopsScene = true;
        CutsceneResourceManager.instance.AutomaticRandomCutscene = true;
        lightFlicker._uiImage.enabled = false;
        StartCoroutine(DelayedStarting());
    }

    private IEnumerator DelayedStarting()
    {
        // The screen size is published at 1 s and the stand-up sound plays at 1.2 s. At 2.2 s the
        // motherboard animator is disabled and the host is told that starting has finished.
        yield return new WaitForSeconds(1);
        SetExplosionParameter();
        woozleAnimator.SetFloat("Speedmultiplier", 1);
        yield return new WaitForSeconds(0.2f);
        // This call leaves roomAudio's volume at 0.5 for later sounds on that source.
        AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, AUFSTEHEN,0.5f);
        yield return new WaitForSeconds(1);
        GameObject.Find("Motherboard").GetComponent<Animator>().enabled = false;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN("Starting finished");
            Debug.Log("Starting finished");
        }
        catch (Exception)
        {
        }
    }

    public void LogMessage(string message, string stackTrace, LogType type)
    {
        // Matches Unity's log callback signature but shows only the latest message, dropping the
        // stack trace and log type.
        m_debug.text = message;
    }

    public void StopUnityView()
    {
        // A time scale of 0 freezes Time.deltaTime and scaled waits such as WaitForSeconds. The
        // fades, the random cutscene timer and these start-up coroutines therefore stall, while
        // AnimTimeTracker's unscaled time keeps running.
        Time.timeScale = 0;
    }

    public void ResumeUnityView()
    {
        Time.timeScale = 1;
    }

    #region Cutscene Control

    [ContextMenu("HideBuzzer")]
    public void DestroyBuzzer()
    {
        // The buzzer is only deactivated, not destroyed, and it exists only after Onboarding has
        // created it.
        buzzer.SetActive(false);
        UnityMessageManager.Instance.SendMessageToRN("Buzzer hidden");
    }

    [ContextMenu("Show Fav Cube")]
    public void ShowFavoriteCube()
    {
        // The flag makes repeat calls do nothing. No code in this class sets it back to false, and
        // ClearScene leaves it set.
        if (!favoriteCubeShown)
        {
            Debug.Log("ShowFavoriteCube");
            favoriteCubeShown = true;
            StartCoroutine(FavoriteCubeAppearing());
        }
        
    }

    private IEnumerator FavoriteCubeAppearing()
    {
        // The sound plays during onboarding or when TopicCubeManager's initFav is set. It plays at
        // full volume, which also leaves roomAudio at 1.
        if (!skippedOnboarding || TopicCubeManager.instance.initFav)
        {
            AudioManager.instance.PlayAudio(AudioManager.instance.roomAudio, FAVORITECUBESOUND, 1f);
        }

        // The Appear trigger follows the sound by half a second; then firstInit is set and the
        // device vibrates.
        yield return new WaitForSeconds(0.5f);
        favoriteCube.SetTrigger(appear);
        TopicCubeManager.instance.firstInit = true;
        Vibrate();
    }

    public void Vibrate()
    {
        // Devices without vibration support skip the vibration silently.
        if (SystemInfo.supportsVibration)
        {
            Handheld.Vibrate();
        }
    }

    #endregion CutsceneControl

    [ContextMenu("ClearScene")]
    public void ClearScene()
    {
        TopicCubeManager.instance.ResetCubes();
        // Playing the Hidden state on layer 0 from normalized time 0 switches the cube at once
        // instead of through a transition.
        favoriteCube.Play(hidden,0,0);
    }
}
