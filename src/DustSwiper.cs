/*
 * Runs a swipe-to-clean overlay that appears after an explosion. While enabled it draws a line for
 * each press-and-drag, fades the dust texture out once enough swiping or enough idle time has
 * passed, and plays hint cutscenes when the player does nothing. OnEnable picks the explosion
 * object that matches Explosion.explosionType and starts the idle timer, Update gathers pointer
 * points, and LateUpdate hands them to the current line. FadeOutDustTexture ends by deactivating
 * the object. OnDisable then destroys the lines and the explosion and dust textures, and announces
 * the end through EndDustSwipe and a message to the host app.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using Slate;
using UnityEngine.Events;

public class DustSwiper : MonoBehaviour
{

    /// <summary>
    /// Template cloned for every new stroke; Start only logs an error when it is unassigned.
    /// </summary>
    public GameObject _lineRendererGO;
    public GameObject _DustSwipeTexture;

    /// <summary>
    /// Every stroke clone made since the last enable; OnDisable destroys them all and clears the
    /// list.
    /// </summary>
    public List<GameObject> _usedLineRenderers;
    /// <summary>
    /// Screen-space pointer positions of the stroke being drawn; cleared whenever a new press
    /// starts.
    /// </summary>
    public List<Vector3> _points;
    
    /// <summary>
    /// Set by ExplosionSwitch from explosionScript, so it stays null until that has run.
    /// </summary>
    private GameObject explosion;
    public GameObject mainExplosion;
    public GameObject winExplosion;
    public GameObject loseExplosion;
    public Explosion explosionScript;

    LineRenderer _currentLineRenderer;

    public Material dustSwipeRenderer;

    [SerializeField]
    public Texture2D defaultTexture;

    const string MOUSE_X = "Mouse X";
    const string MOUSE_Y = "Mouse Y";
    private bool _mouseDown;

 
    /// <summary>
    /// Seconds of pointer movement while pressed, summed over all strokes; passing fadeTimer starts
    /// the fade.
    /// </summary>
    public float timer;
    public bool fadeCR;
    public float fadeTimer = 4f;

    private bool automaticCutsceneActive;

    /// <summary>
    /// Global shader property written by the fade, so every material that reads _Fade follows it.
    /// </summary>
    private static readonly int alpha_Value = Shader.PropertyToID("_Fade");
    public float alphaAmount = 1f;

    /// <summary>
    /// Idle seconds before the overlay fades by itself; ResetTimer restores it to 12.
    /// </summary>
    public float startAutoFade = 12f;

    /// <summary>
    /// Seconds counted by Timer while timerRunning; drives both the hints and the auto-fade.
    /// </summary>
    [Header("Random CutsceneTrigger")]
    public float timeSinceExplosion;
    public bool timerRunning;
    /// <summary>
    /// Becomes true at the first pointer movement or once a hint has played, and blocks any further
    /// hint until ResetTimer clears it.
    /// </summary>
    private bool playAudiohint;

    /// <summary>
    /// Not cleared anywhere in this class, so only the first hint after the component loads is sure
    /// to be a Clean_Screen cutscene.
    /// </summary>
    private bool firstHint;

    /// <summary>
    /// Static, so listeners hear the end of any instance's swipe; invoked near the end of
    /// OnDisable.
    /// </summary>
    public static UnityEvent EndDustSwipe = new UnityEvent();

    private const string MOVE_CAMERA = "MoveCamera";

    private void OnEnable()
    {
        Debug.Log("Dust Swiper activated");
        // Clears the counters and the hint flag left by the previous run before StartTimer turns
        // timing on again.
        ResetTimer();
        ExplosionSwitch();
        _DustSwipeTexture.SetActive(true);
        // Makes the dust fully opaque again, because a previous fade left _Fade at 0.
        Shader.SetGlobalFloat(alpha_Value, 1f);
        alphaAmount = 1f;
        CutsceneResourceManager.instance.CutsceneRunning = true;
        // Relies on ExplosionSwitch above having set explosion.
        explosion.GetComponent<VFXExplosionColorHelper>().SetIdle();
        StartTimer();
        if (GameManager.instance.cameraView == GameManager.CameraView.Play)
        {
            UnityMessageManager.Instance.SendMessageToRN(MOVE_CAMERA);
        }
       
    }

    void Start()
    {        

        _usedLineRenderers = new List<GameObject>();
        _points = new List<Vector3>();

       

        if (_lineRendererGO == null)
        {
            Debug.LogError("Dust Swiper: missing line renderer gameobject!");
        }

        Input.simulateMouseWithTouches = true;
        Input.multiTouchEnabled = true;

    }

    // Update is called once per frame
    void Update()
    {
        // A new press clones a fresh line and restarts the point list; the _mouseDown guard keeps
        // it to one stroke per press.
        if (Input.GetMouseButtonDown(0) && !_mouseDown)
        {
            GameObject lineR = Instantiate(_lineRendererGO, transform);
            _usedLineRenderers.Add(lineR);
            lineR.SetActive(true);
            _currentLineRenderer = lineR.GetComponent<LineRenderer>();

            _points.Clear();
            _points.Add(Input.mousePosition);
            _mouseDown = true;
        }

        if (_mouseDown == true)
        {
            // Points are added only on frames with pointer movement, so holding still adds none
            // and does not advance timer.
            if (Input.GetAxis(MOUSE_X) != 0
                || Input.GetAxis(MOUSE_Y) != 0)
            {
                _points.Add(Input.mousePosition);
                // For example, with fadeTimer at 4, about four seconds of actual dragging trigger
                // the fade, however many strokes that takes.
                timer += Time.deltaTime;

                // Any movement counts as activity and suppresses the idle hints.
                if(!playAudiohint)
                {
                    playAudiohint = true;
                }

            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _mouseDown = false;
        }

        if (timerRunning)
        {
            Timer();
            // fadeCR stops the coroutine from being started again every frame while it runs.
            if (timer > fadeTimer
            && fadeCR == false)
            {
                //Fade
                StartCoroutine(FadeOutDustTexture());
            }
        }
    }

    private void LateUpdate()
    {
        // Only the newest line is rewritten; earlier strokes keep the points they had when the
        // next press began.
        if (_currentLineRenderer != null)
        {
            _currentLineRenderer.positionCount = _points.Count;
            _currentLineRenderer.SetPositions(_points.ToArray());
        }
    }

    /// <summary>
    /// Reads the type set by the last explosion played, so it must run after Explosion has set
    /// explosionType.
    /// </summary>
    public void ExplosionSwitch()
    {
        if (explosionScript.explosionType == Explosion.ExplosionType.Main)
        {
            explosion = explosionScript.mainExplosion.gameObject;
        }

        else if (explosionScript.explosionType == Explosion.ExplosionType.Win)
        {
            explosion = explosionScript.winExplosion.gameObject;
        }

        else if (explosionScript.explosionType == Explosion.ExplosionType.Loose)
        {
            explosion = explosionScript.loseExplosion.gameObject;
        }
    }

    [ContextMenu("Startfade")]
    public void StartFade()
    {
        // Fades and stops the idle timer, so no hint or second auto-fade follows.
        StartCoroutine(FadeOutDustTexture());
        StopTimer();
    }

    IEnumerator FadeOutDustTexture()
    {
        fadeCR = true;

        float t = 0f;
        Debug.Log("Start Fade");
        // Lerp clamps t to 1, so once t reaches one second alphaAmount is exactly 0 and the loop
        // exits; the fade lasts about one second.
        while (alphaAmount != 0)
        {
            alphaAmount = Mathf.Lerp(1f, 0f, t);
            t += Time.deltaTime;

            Shader.SetGlobalFloat(alpha_Value, alphaAmount);

            yield return new WaitForEndOfFrame();
        }

        Shader.SetGlobalFloat(alpha_Value, 0f);
        _DustSwipeTexture.SetActive(false);
        // In Turn view the game UI returns only after the running cutscene ends; this waits frame
        // by frame and needs activeCutscene to be set.
        if (GameManager.instance.cameraView == GameManager.CameraView.Turn)
        {
            while (CutsceneResourceManager.instance.activeCutscene.isActive)
            {
                yield return new WaitForEndOfFrame();
            }

            try
            {
                UnityMessageManager.Instance.SendMessageToRN("ShowGameUI");
            }
            catch
            {

            }


            if (Application.isEditor)
            {
                Debug.Log("ShowGameUI");
            }
        }
       

           
        
        // Deactivating triggers OnDisable, which does the cleanup and clears fadeCR.
        gameObject.SetActive(false);
        yield return null;
    }

    public void StopTimer()
    {
        timerRunning = false;
        timeSinceExplosion = 0;
    }

    public void StartTimer()
    {
        timerRunning = true;
    }

    /// <summary>
    /// Called every frame while timerRunning. After 7 idle seconds with no pointer movement it
    /// vibrates and loads one hint cutscene, using the _2 variant in Turn view and _1 otherwise;
    /// once past startAutoFade it stops the timer and fades.
    /// </summary>
    public void Timer()
    {
        timeSinceExplosion += Time.deltaTime;

        if (timeSinceExplosion > 7 && !playAudiohint)
        {
            playAudiohint = true;
             GameManager.instance.Vibrate();
            if(!firstHint)
            {
                firstHint = true;
                if(GameManager.instance.cameraView != GameManager.CameraView.Turn)
                {
                    CutsceneResourceManager.instance.LoadCutsceneFromResource("Clean_Screen_1");
                }
                else
                {
                    CutsceneResourceManager.instance.LoadCutsceneFromResource("Clean_Screen_2");
                }
                // Restarting from 0 gives the player a full 12 seconds after the first hint before
                // the auto-fade.
                timeSinceExplosion = 0;

            }
            else
            {
                
                // Random.Range with int bounds excludes 10, so coin is 0 to 9 and the values 0 to
                // 5 give the knock cutscene, six chances in ten.
                int coin = Random.Range(0, 10);
                //knock knock Player 6/10
                if(coin < 6)
                {
                    if(GameManager.instance.cameraView != GameManager.CameraView.Turn)
                    {
                        CutsceneResourceManager.instance.LoadCutsceneFromResource("Knock_Knock_1");
                    }
                    else
                    {
                        CutsceneResourceManager.instance.LoadCutsceneFromResource("Knock_Knock_2");
                    }
                }
                else
                {
                    if(GameManager.instance.cameraView != GameManager.CameraView.Turn)
                    {
                        CutsceneResourceManager.instance.LoadCutsceneFromResource("Clean_Screen_1");
                    }
                    else
                    {
                        CutsceneResourceManager.instance.LoadCutsceneFromResource("Clean_Screen_2");
                    }
                
                    // Restarting at 4 leaves 8 seconds until the 12-second auto-fade; the knock
                    // branch keeps the count, so the fade follows about 5 seconds after that hint.
                    timeSinceExplosion = 4;
                }
            }
           
           
                      
        }

        if(timeSinceExplosion > startAutoFade)
        {
            // ResetTimer turns timerRunning off, so Timer is not called again until the next
            // OnEnable.
            ResetTimer();
            if(fadeCR == false)
            {
                fadeCR = true;
                StartCoroutine(FadeOutDustTexture());
            }
        }
    }

    private void ResetTimer()
    {
        timerRunning = false;
        timeSinceExplosion = 0;
        startAutoFade = 12f;
        playAudiohint = false;
    }

    /// <summary>
    /// Runs whenever the overlay is turned off, including at the end of the fade.
    /// </summary>
    void OnDisable()
    {
        foreach(GameObject g in _usedLineRenderers)
        {
            try
            {
                Destroy(g);
            }
            catch
            {

            }
            
        }
        _usedLineRenderers.Clear();
        _points.Clear();
        timer = 0f;
        
        // Random cutscenes are allowed again only in the Topic and Chat views.
        if((GameManager.instance.cameraView == GameManager.CameraView.Topic) || (GameManager.instance.cameraView == GameManager.CameraView.Chat))
        {
            CutsceneResourceManager.instance.AutomaticRandomCutscene = true;   
        }

        CutsceneResourceManager.instance.CutsceneRunning = false;

        //Clean Textures
        try
        {
            // Destroys the screenshot kept in Explosion.texture, the image on thirdLayerMat and
            // the two dust textures, clearing each slot; an exception at any step skips the
            // remaining ones and is only logged.
            Destroy(explosionScript.thirdLayerMat.mainTexture);
            explosionScript.thirdLayerMat.mainTexture = null;
            Destroy(explosionScript.texture);
            explosionScript.texture = null;

            Destroy(GetComponent<SetDustSwiperTexture>().dustSwipeMaterial.GetTexture("_dusttexture"));
            GetComponent<SetDustSwiperTexture>().dustSwipeMaterial.SetTexture("_dusttexture", null);

            Destroy(GetComponent<SetDustSwiperTexture>().dustSwipeMaterial.GetTexture("_DustSwipeTexture"));
            GetComponent<SetDustSwiperTexture>().dustSwipeMaterial.SetTexture("_DustSwipeTexture", null);
        }
        catch
        {
            Debug.Log("issues destroying rendertexture for explosion");
        }

        // Unloads assets that are no longer referenced after the cleanup above.
        Resources.UnloadUnusedAssets();

        // Cleared so the next enable can fade again.
        fadeCR = false;
        EndDustSwipe.Invoke();
        try
        {
             UnityMessageManager.Instance.SendMessageToRN("DustSwipe finished");
        }
        catch
        {
        }
        Debug.Log("Dustswipe finished");
    }
}
