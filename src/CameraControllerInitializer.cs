/*
 * Chooses between a tablet and a smartphone layout: it loads the matching
 * RuntimeAnimatorController from Resources onto the dolly animator and moves the tubes and the two
 * cable objects to preset positions. Awake applies any device stored under the Device PlayerPrefs
 * key at once and subscribes to GameManager.OnSetGlobalResolution. When that event fires, the
 * screen diagonal in inches is estimated from the reported size and Screen.dpi, and the choice is
 * made again, detecting and saving the device if none was stored. cameraInitalized and
 * GameManager.cameraInitialized are set immediately for a stored device, after 5 s otherwise, and
 * whenever InitializeCamera runs.
 */
using System;
using System.Collections;
using UnityEngine;

public class CameraControllerInitializer : MonoBehaviour
{
    [SerializeField] public Animator dollyAnimator;
    public GameObject tubes;
    public GameObject cablesTopic;
    public GameObject cablesChat;

    /// <summary>
    /// World position for the tubes in each layout; the cable vectors below are local positions
    /// under their parents.
    /// </summary>
    public Vector3 tubesSmartphone = new Vector3(-0.326f, 2.434f, 0.573f);
    public Vector3 tubesTablet = new Vector3(-0.326f, 2.634f, 0.573f);

    public Vector3 cablesTopicSmartphone = new Vector3(-0.9f, 0, 0.430f);
    public Vector3 cablesChatSmartphone = new Vector3(0, 0, 0);
    public Vector3 cablesTopicTablet = new Vector3(-2.22f, 2.434f, 0.573f);
    public Vector3 cablesChatTablet = new Vector3(-0.93f, 0.5f, -0.10f);

    public bool cameraInitalized;
    int screenWidth = 1920;
    int screenHeigth = 1080;
    public int dpi = 200;
    #region GameplayValues

    private const string PATH_TABLET = "Animation/CameraControllerTablet";
    private const string PATH_SMARTPHONE = "Animation/CameraControllerSmartphone";
    private const string DEVICE = "Device";
    private const string TABLET = "Tablet";
    private const string SMARTPHONE = "Smartphone";
    private bool fallback = false;
    
    #endregion
    
    /// <summary>
    /// Stored screen size defaults to 1920x1080 when no earlier value exists, and the fallback
    /// layout is applied so the scene has one before any resolution event arrives.
    /// </summary>
    private void Awake()
    {
        GameManager.OnSetGlobalResolution += SetDeviceCameraController;
        screenWidth = PlayerPrefs.GetInt("screenWidth", 1920);
        screenHeigth = PlayerPrefs.GetInt("screenHeight", 1080);
        InitializeCameraFallback();
    }

    /// <summary>
    /// Unsubscribes so GameManager's static event does not keep calling a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        GameManager.OnSetGlobalResolution -= SetDeviceCameraController;
    }
  
    /// <summary>
    /// Clears every PlayerPrefs key, including the stored device and screen size, so the next run
    /// detects the device again.
    /// </summary>
    [ContextMenu("DeleteKeys")]
    public void DeleteKeys()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Takes the reported pixel size, estimates the diagonal, reports size and Screen.dpi back
    /// through SendMessageToRN, then applies the layout again.
    /// </summary>
    private void SetDeviceCameraController(int width, int heigth)
    {
        screenWidth = width;
        screenHeigth = heigth;
        var diagonalInches = DeviceDiagonalSizeInInchesAndroid(screenWidth, screenHeigth);
        UnityMessageManager.Instance.SendMessageToRN("Set Camera Controller: width " + screenWidth.ToString() + " heigth " + screenHeigth.ToString() + " ppi " + Screen.dpi.ToString());
        InitializeCamera(diagonalInches);
    }
    
    /// <summary>
    /// Runs from Awake with no screen information. A stored Tablet or Smartphone value is applied
    /// and marks the camera initialised; anything else gets the smartphone layout provisionally and
    /// leaves initialisation to FallbackRoutine. fallback is set on every path and nothing here
    /// clears it, so InitializeCamera enters its detection branch whenever no device is stored.
    /// </summary>
    private void InitializeCameraFallback()
    {
        var device = PlayerPrefs.GetString(DEVICE, "Device not defined");

        if (string.Equals(device, TABLET))
        {
            dollyAnimator.runtimeAnimatorController =
                (RuntimeAnimatorController) Resources.Load(PATH_TABLET, typeof(RuntimeAnimatorController));
            tubes.transform.position = tubesTablet;
            // A missing cable object throws here; the exception is swallowed so the animator and
            // tube changes still stand.
            try
            {
                cablesChat.transform.localPosition = cablesChatTablet;
                cablesTopic.transform.localPosition = cablesTopicTablet;
            }
            catch (Exception e)
            {
                    
            }
            cameraInitalized = true;
            GameManager.instance.cameraInitialized = true;
            
        }
        else if (string.Equals(device, SMARTPHONE))
        {
            dollyAnimator.runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load(PATH_SMARTPHONE, typeof(RuntimeAnimatorController));
            tubes.transform.position = tubesSmartphone;
            try
            {
                cablesChat.transform.localPosition = cablesChatSmartphone;
                cablesTopic.transform.localPosition = cablesTopicSmartphone;
            }
            catch (Exception e)
            {
                    
            }
            
            cameraInitalized = true;
            GameManager.instance.cameraInitialized = true;
        }
        else
        {
            dollyAnimator.runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load(PATH_SMARTPHONE, typeof(RuntimeAnimatorController));
            tubes.transform.position = tubesSmartphone;
            try
            {
                cablesChat.transform.localPosition = cablesChatSmartphone;
                cablesTopic.transform.localPosition = cablesTopicSmartphone;
            }
            catch (Exception e)
            {
                
            }
        }

        fallback = true;
        StartCoroutine(FallbackRoutine());

    }

    /// <summary>
    /// Gives the resolution event 5 s to arrive before declaring the camera initialised with the
    /// provisional layout; if InitializeCamera already ran, this only sets the flags again.
    /// </summary>
    private IEnumerator FallbackRoutine()
    {
        yield return new WaitForSeconds(5f);
        cameraInitalized = true;
        GameManager.instance.cameraInitialized = true;
    }
    
    /// <summary>
    /// A stored device wins over the measured size. Otherwise, on a device, a diagonal above 6.5 in
    /// selects tablet and one below selects smartphone, and the choice is saved; exactly 6.5
    /// matches neither and changes nothing. In the editor the game view height decides instead:
    /// 1440 or more gives tablet and 1200 or less gives smartphone. Heights from 1201 to 1439 are
    /// left unchanged, and nothing is saved.
    /// </summary>
    private void InitializeCamera(float diagonalInches)
    {
        var device = PlayerPrefs.GetString(DEVICE, "Device not defined");

        if (string.Equals(device, TABLET))
        {
            dollyAnimator.runtimeAnimatorController =
                (RuntimeAnimatorController) Resources.Load(PATH_TABLET, typeof(RuntimeAnimatorController));
            tubes.transform.position = tubesTablet;
            try
            {
                cablesChat.transform.localPosition = cablesChatTablet;
                cablesTopic.transform.localPosition = cablesTopicTablet;
            }
            catch (Exception e)
            {
                
            }
            
        }
        else if (string.Equals(device, SMARTPHONE))
        {
            dollyAnimator.runtimeAnimatorController =
                (RuntimeAnimatorController) Resources.Load(PATH_SMARTPHONE, typeof(RuntimeAnimatorController));
            tubes.transform.position = tubesSmartphone;
            try
            {
                cablesChat.transform.localPosition = cablesChatSmartphone;
                cablesTopic.transform.localPosition = cablesTopicSmartphone;
            }
            catch (Exception e)
            {
                
            }
            
        }
        else if(!cameraInitalized || fallback)
        {
            if (!Application.isEditor &&  diagonalInches > 6.50f)
            {
                dollyAnimator.runtimeAnimatorController =
                    (RuntimeAnimatorController) Resources.Load(PATH_TABLET, typeof(RuntimeAnimatorController));
                tubes.transform.position = tubesTablet;
                try
                {
                    cablesChat.transform.localPosition = cablesChatTablet;
                    cablesTopic.transform.localPosition = cablesTopicTablet;
                }
                catch (Exception e)
                {                   
                }
                PlayerPrefs.SetString(DEVICE, TABLET);
            }
            else if (!Application.isEditor && diagonalInches < 6.50f)
            {
                dollyAnimator.runtimeAnimatorController =
                    (RuntimeAnimatorController) Resources.Load(PATH_SMARTPHONE, typeof(RuntimeAnimatorController));
                tubes.transform.position = tubesSmartphone;
                try
                {
                    cablesChat.transform.localPosition = cablesChatSmartphone;
                    cablesTopic.transform.localPosition = cablesTopicSmartphone;
                }
                catch (Exception e)
                {
                    
                }
                PlayerPrefs.SetString(DEVICE, SMARTPHONE);
            }

            else if (Application.isEditor && Screen.height >= 1440)
            {
                dollyAnimator.runtimeAnimatorController =
                    (RuntimeAnimatorController) Resources.Load(PATH_TABLET, typeof(RuntimeAnimatorController));
                tubes.transform.position = tubesTablet;
                try
                {
                    cablesChat.transform.localPosition = cablesChatTablet;
                    cablesTopic.transform.localPosition = cablesTopicTablet;
                }
                catch (Exception e)
                {
                    
                }
            }
            else if (Application.isEditor && Screen.height <= 1200)
            {
                dollyAnimator.runtimeAnimatorController =
                    (RuntimeAnimatorController) Resources.Load(PATH_SMARTPHONE, typeof(RuntimeAnimatorController));
                tubes.transform.position = tubesSmartphone;
                try
                {
                    cablesChat.transform.localPosition = cablesChatSmartphone;
                    cablesTopic.transform.localPosition = cablesTopicSmartphone;
                }
                catch (Exception e)
                {
                    
                }
            }
        }

        cameraInitalized = true;
        GameManager.instance.cameraInitialized = true;
    }

    /// <summary>
    /// Same estimate as the Android version, but from the current Screen.width and Screen.height.
    /// </summary>
    public static float DeviceDiagonalSizeInInchesIOS()
    {
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
		
        return diagonalInches;
    }

    /// <summary>
    /// Integer pixels divided by the float Screen.dpi give inches. For 1080 by 2340 at 400 dpi that
    /// is 2.7 and 5.85 in, and sqrt(7.29 + 34.22) ≈ 6.44, below 6.5, so the device counts as a
    /// smartphone. A dpi of 0 makes the diagonal infinite, which counts as a tablet.
    /// </summary>
    public static float DeviceDiagonalSizeInInchesAndroid(int x, int y)
    {
        float screenWidth = x / Screen.dpi;
        float screenHeight = y / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
		
        return diagonalInches;
    }
}
