/*
 * Plays the main, win or lose explosion effect and prepares the images used by the effects and by
 * the later dust-swipe overlay. A game explosion puts a screen image on thirdLayerMat, either
 * captured locally or received as base64 from the host app. It then shows the canvas, plays the
 * effect chosen by a state string and hides the canvas after that effect's length. SaveScreenshot
 * renders the camera into a texture, hands it to the dust swiper object and activates it. Awake
 * and the resolution event rescale the explosions and their text to the screen's aspect ratio, and
 * cutscene stops hide a flare still waiting for its timed hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Slate;


public class Explosion : MonoBehaviour
{
    public GameObject flare;
    public GameObject explosion;
    /// <summary>
    /// Scaled together by CalculateScale; every entry after the first needs a child named Text.
    /// </summary>
    public List<GameObject> allExplosions;
    public CameraShake cameraShake;

    private VFXExplosionColorHelper explosionController;
    /// <summary>
    /// Last screenshot from SaveLocalScreenshot; DustSwiper destroys it and sets it to null on
    /// disable.
    /// </summary>
    public Texture2D texture;

    public GameObject canvas;

    /// <summary>
    /// State string used by the GameExplosion context menu and compared with "win" and "loose".
    /// </summary>
    public string debugState;


    private static readonly int explosionTrigger = Animator.StringToHash("Explosion");
    public Material thirdLayerMat;

    private float newScreenX;
    private float newScreenY;

    /// <summary>
    /// Set whenever an effect plays; DustSwiper.ExplosionSwitch reads it to find the matching
    /// effect.
    /// </summary>
    public ExplosionType explosionType;

    /// <summary>
    /// Handle of the pending four-second hide started by ShowFlare; null when none is pending.
    /// </summary>
    private Coroutine flareFallback;

    public VFXExplosionColorHelper mainExplosion;
    public VFXExplosionColorHelper winExplosion;
    public VFXExplosionColorHelper loseExplosion;

    [HideInInspector]
    public Animator explosionAnimator;

    private const string WIN = "win";
    private const string LOOSE = "loose";
    public enum ExplosionType
    {
        Main,
        Win,
        Loose,
    }

    public Camera cam;
    /// <summary>
    /// Defaults, replaced in Awake by the stored screenWidth and screenHeight preferences.
    /// </summary>
    private int screenWidth = 1920;
    private int screenHeigth = 1080;
    public Vector3 initialExplosionScale;
    private Vector3 initialExplosionTextScale;

    private const string MOVE_CAMERA = "MoveCamera";
    private const string EXPLOSION_INIT = "ExplosionInitialized";
    private const string ABOUT_TO_EXPLODE = "AboutToExplode";

    private void Awake()
    {
        // Paired with the unsubscriptions in OnDestroy, so the static events stop calling this
        // object once it is destroyed.
        Cutscene.OnCutsceneStopped += PlaySceneFinished;
        GameManager.OnSetGlobalResolution += SetResolutionScale;
        screenWidth = PlayerPrefs.GetInt("screenWidth", 1920);
        screenHeigth = PlayerPrefs.GetInt("screenHeight", 1080);
        // Captured before CalculateScale runs, so every later rescale starts from the original
        // size rather than an already scaled one.
        initialExplosionScale = explosion.transform.lossyScale;
        initialExplosionTextScale = new Vector3(1, 1, 1);
       
        CalculateScale(screenWidth, screenHeigth);
        UpdateScreenValues(screenWidth, screenHeigth);
    }

    private void OnDestroy()
    {
        Cutscene.OnCutsceneStopped -= PlaySceneFinished;
        GameManager.OnSetGlobalResolution -= SetResolutionScale;
    }


    private void SetResolutionScale(int width, int heigth)
    {
        screenWidth = width;
        screenHeigth = heigth;
        CalculateScale(screenWidth, screenHeigth);
        UpdateScreenValues(screenWidth, screenHeigth);

    }

    /// <summary>
    /// scaleFactor compares the aspect ratio to 16:9. For 2400x1080 it is 2.22 / 1.78 = 1.25, so
    /// each explosion gets 1.25 times the initial scale and the text gets 2 - 1.25 = 0.75. At or
    /// below 16:9 the explosions keep their current scale and the text uses scaleFactor itself, for
    /// example 0.75 at 4:3.
    /// </summary>
    private void CalculateScale(int width, int height)
    {
        float expectedraito = 16f / 9f;
        float raito = (float)width / height;
        float scaleFactor = raito / expectedraito;
        float textScalefactor = scaleFactor;
        if (scaleFactor > 1)
        {
            float actualx = initialExplosionScale.x * scaleFactor;
            float actualy = initialExplosionScale.y * scaleFactor;
            float actualz = initialExplosionScale.z * scaleFactor;
            Vector3 actualScale = transform.localScale;
            actualScale.Set(actualx, actualy, actualz);

            foreach(var exp in allExplosions)
            {
                exp.transform.localScale = actualScale;
            }
           

            textScalefactor = 2 - scaleFactor;
        }
        for (int i = 1; i < allExplosions.Count; i++)
        {
            // Starts at index 1, so the first explosion's text is never scaled; a missing Text
            // child makes Find return null and .gameObject throw.
            GameObject text = allExplosions[i].transform.Find("Text").gameObject;
            float actualx = initialExplosionTextScale.x * textScalefactor;
            float actualy = initialExplosionTextScale.y * textScalefactor;
            float actualz = initialExplosionTextScale.z * textScalefactor;
            Vector3 actualTextScale = new Vector3(actualx, actualy, actualz);
            text.transform.localScale = actualTextScale;
        }
    }


    void UpdateScreenValues(int width, int heigth)
    {
        newScreenX = width;
        newScreenY = heigth;
    }


    [ContextMenu("GameExplosion")]
    public void GameExplosion()
    {
        // Swiping stays off while the explosion plays.
        TouchManager.instance.SwipeEnabled = false;
        Texture2D screenTexture = SaveLocalScreenshot();
        Byte[] bytes = screenTexture.EncodeToPNG();
        // The PNG goes through base64 and back, which yields the same bytes for LoadImage to
        // decode.
        string base64 = Convert.ToBase64String(bytes);

        byte[] newBytes = Convert.FromBase64String(base64);

        // LoadImage replaces the 1x1 size with the image's own size.
        Texture2D newTexture = new Texture2D(1, 1, TextureFormat.ETC2_RGBA1, false);
        newTexture.LoadImage(newBytes);
        thirdLayerMat.mainTexture = newTexture;

        // debugState picks the effect, so any value other than "win" or "loose" plays the main
        // one.
        StartCoroutine(DelayedExplosion(debugState));
    }


    /// <summary>
    /// The canvas is shown 0.5 seconds before the effect and hidden 0.2 seconds after its length
    /// ends; for "loose" that is 0.5 + 3.2 + 0.2 = 3.9 seconds in all.
    /// </summary>
    public IEnumerator DelayedExplosion(string state)
    {
        canvas.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        DynamiteGameExplosion(state);
        float time = GetExplosionLength(state);
        yield return new WaitForSeconds(time + 0.2f);

        canvas.SetActive(false);
    }


    public void RNGameExplosion(string b64_string, string state)
    {
        TouchManager.instance.SwipeEnabled = false;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(EXPLOSION_INIT);
            UnityMessageManager.Instance.SendMessageToRN(ABOUT_TO_EXPLODE);
            Debug.Log(EXPLOSION_INIT);
            Debug.Log(ABOUT_TO_EXPLODE);
        }
        catch
        {
        }
        // b64_string must be valid base64, otherwise FromBase64String throws before the texture is
        // replaced.
        byte[] newBytes = Convert.FromBase64String(b64_string);

        Texture2D newTexture = new Texture2D(1, 1, TextureFormat.ETC2_RGBA1, false);
        newTexture.LoadImage(newBytes);
        // The image of an explosion that is still showing is freed before it is replaced.
        Destroy(thirdLayerMat.mainTexture);
        thirdLayerMat.mainTexture = newTexture;

        if (!Application.isEditor)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN("Texture set. Disable UI now.");
            }
            catch
            {
            }
        }

        StartCoroutine(DelayedExplosion(state));
    }

    [ContextMenu("Playexplosion")]
    public void DynamiteExplosion()
    {
        TouchManager.instance.SwipeEnabled = false;


        if (!Application.isEditor)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(ABOUT_TO_EXPLODE);
            }
            catch
            {
            }
        }

        try
        {
            // Only in Topic view, and only when incoming cubes exist, do the cubes get the
            // explosion trigger; errors here are swallowed so the effect still plays.
            if (GameManager.instance.cameraView == GameManager.CameraView.Topic && TopicCubeManager.instance.incomingCubes != null)
            {
                TopicCubeManager.instance.incomingCubes.GetComponent<Animator>().SetTrigger(explosionTrigger);
            }
        }
        catch
        {
        }

        // Set before playing, so DustSwiper later picks the main effect.
        explosionType = ExplosionType.Main;
        mainExplosion.PlayExplosion();
    }

    /// <summary>
    /// Any unknown state, including null, falls back to one second.
    /// </summary>
    private float GetExplosionLength(string state)
    {
        if (string.Equals(state, WIN))
        {
            return 1f;
        }
        else if (string.Equals(state, LOOSE))
        {
            return 3.2f;
        }

        return 1f;
    }

    public void DynamiteGameExplosion(string state)
    {
        TouchManager.instance.SwipeEnabled = false;
        if (string.Equals(state, WIN))
        {        
            explosionType = ExplosionType.Win;
            winExplosion.PlayExplosion();
        }
        else if (string.Equals(state, LOOSE))
        {        
            explosionType = ExplosionType.Loose;
            loseExplosion.PlayExplosion();
        }
        else
        {
            explosionType = ExplosionType.Main;
            mainExplosion.PlayExplosion();
        }
    }

    [ContextMenu("Screenshot")]
    public void TakeScreenshot()
    {
        StartCoroutine(SaveScreenshot());
    }

    public IEnumerator SaveScreenshot()
    {

        // Uses the size last set by Awake or the resolution event, not the live screen size.
        int texturewidth = (int)newScreenX;
        int textureHeigth = (int)newScreenY;
        if(Application.isEditor)
        {
            Debug.Log("Screenshotsize: " + texturewidth.ToString() + " " + textureHeigth.ToString());
        }

        Texture2D screenShot = new Texture2D(texturewidth,textureHeigth, TextureFormat.RGB24, false);
        RenderTexture rt = new RenderTexture(texturewidth, textureHeigth, 24);
        // Rendering into rt and making it active lets ReadPixels copy the camera image; Apply then
        // uploads the pixels.
        cam.targetTexture = rt;
        cam.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, texturewidth, textureHeigth), 0, 0);
        screenShot.Apply();

        // The texture is handed over before the dust swiper object is activated.
        GameManager.instance.dustswiper.GetComponent<SetDustSwiperTexture>().SetNewtexture(screenShot);

        GameManager.instance.dustswiper.SetActive(true);

        // The camera goes back to the screen and the active target is cleared before rt is
        // destroyed.
        cam.targetTexture = null;
        RenderTexture.active = null;
        try
        {
            Destroy(rt);
            Destroy(cam.targetTexture);
        }
        catch
        {
            Debug.Log("issues destroying rendertexture for explosion");
        }

        yield return null;
    }



    public void ShowFlare()
    {
        flare.SetActive(true);
        // Kept so HideFlare can cancel the timed hide.
        flareFallback = StartCoroutine(FallbackHideFlare());
    }

    private IEnumerator FallbackHideFlare()
    {
        yield return new WaitForSeconds(4f);
        flare.SetActive(false);
        flareFallback = null;
    }

    public void HideFlare()
    {
        flare.SetActive(false);
        if (flareFallback != null)
        {
            StopCoroutine(flareFallback);
            flareFallback = null;
        }
    }

    /// <summary>
    /// Hides the flare only while its timed hide is still pending.
    /// </summary>
    void PlaySceneFinished(Cutscene name)
    {
        if (flareFallback != null)
        {
            HideFlare();
        }
    }

    public void HideExplosion()
    {
        mainExplosion.SetIdle();
    }


    /// <summary>
    /// Same capture as SaveScreenshot, but returned directly and also stored in texture; the render
    /// texture is destroyed right after reading.
    /// </summary>
    public Texture2D SaveLocalScreenshot()
    {        
        Texture2D screenShot = new Texture2D((int)newScreenX, (int)newScreenY, TextureFormat.RGB24, false);
        RenderTexture rt = new RenderTexture((int)newScreenX, (int)newScreenY, 8);
        cam.targetTexture = rt;
        cam.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, newScreenX, newScreenY), 0, 0);
        screenShot.Apply();
        texture = screenShot;
        cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        
        return screenShot;
    }
}
