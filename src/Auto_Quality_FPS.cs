/*
 * Chooses a graphics tier at startup and applies it to Unity's quality level and the lightweight
 * render pipeline asset. Awake reads a saved tier from the PlayerPrefs key qualitylevel, where the
 * default of 5 means none has been saved. A saved tier is reapplied; otherwise a tier is derived
 * from graphics memory and processor count. Each tier sets the quality level, MSAA sample count
 * and render scale, and the lower tiers also remove scene objects; the tier is then saved so later
 * launches reuse it.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.LightweightPipeline;

public class Auto_Quality_FPS : MonoBehaviour
{
    public LightweightPipelineAsset renderPipelineAsset;

    private bool deviceIsIphoneXSMax;
    private bool deviceIsIphoneXR;
    private bool deviceIsIphoneXS;
    private bool deviceIsIphoneX;
    private bool deviceIsIphone8Plus;
    private bool deviceIsIphone8;
    private bool deviceIsIphone7Plus;
    private bool deviceIsIphone7;
    private bool deviceIsIPhone6SPlus;
    private bool deviceIsIPhoneSE1Gen;
    private bool deviceIsiPadPro3Gen;
    private bool deviceIsiPadPro10Inch2Gen;
    private bool deviceIsiPadPro2Gen;
    private bool deviceIsiPadPro10Inch1Gen;
    private bool deviceIsiPadPro1Gen;
    private int newResolutionX;
    private int newResolutionY;


    private int width = 1920;
    private int height = 1080;

    void Awake()
    {
        // A saved value of 4, or any other value outside 0 to 3 except 5, matches no case in the
        // loader, so nothing is applied or saved.
        var qualityLevel = PlayerPrefs.GetInt("qualitylevel", 5);
        if (qualityLevel != 5)
        {
            LoadSettingsAndroid(qualityLevel);
        }
        else
        {
            SetQualitySettingsAndroid();
        }
    }

    private void SetQualitySettingsIOS()
    {
        // A device with no flag set falls through to tier 0, the lowest tier.
        if (deviceIsIphoneX || deviceIsIphone8Plus || deviceIsiPadPro10Inch2Gen || deviceIsiPadPro2Gen)
        {
            LoadSettingsIOS(3);
        }
        else if (deviceIsIphone8 || deviceIsIphone7Plus || deviceIsIphone7 || deviceIsiPadPro10Inch1Gen ||
                 deviceIsiPadPro1Gen)
        {
            LoadSettingsIOS(2);
        }
        else if (deviceIsIPhone6SPlus || deviceIsIPhoneSE1Gen)
        {
            LoadSettingsIOS(1);
        }
        else
        {
            LoadSettingsIOS(0);
        }
    }

    private void LoadSettingsIOS(int value)
    {
        // When no pipeline asset is assigned in the Inspector, one is loaded from Resources
        // instead.
        if (renderPipelineAsset == null)
        {
            renderPipelineAsset =
                Resources.Load("Rendering/LightweightAsset_WoozleGoozle_Android_2AA",
                    typeof(LightweightPipelineAsset)) as LightweightPipelineAsset;
        }

        switch (value)
        {
            case 0:
                // Tier 0 also stops the gear rotation and removes both cable objects. This needs a
                // Dolly_Animation object with a RoomChanging component in the scene.
                QualitySettings.SetQualityLevel(0);
                renderPipelineAsset.msaaSampleCount = 0;
                GameObject.Find("Dolly_Animation").GetComponent<RoomChanging>().DisableGearRotation();
                Destroy(GameObject.Find("ChatCables"));
                Destroy(GameObject.Find("TopicCables"));
                // The iOS tier 0 renders at 0.8 scale, while the Android tier 0 uses 0.75.
                renderPipelineAsset.renderScale = 0.8f;
                // Exceptions here are ignored, so a failure to remove the shadow object doesn't
                // stop the tier from being saved.
                try
                {
                    Destroy(GameObject.Find("AdditionalShadowElements"));
                }
                catch (System.Exception)
                {
                }

                PlayerPrefs.SetInt("qualitylevel", 0);
                break;
            case 1:
                QualitySettings.SetQualityLevel(1);
                renderPipelineAsset.msaaSampleCount = 0;
                renderPipelineAsset.renderScale = 0.8f;
                try
                {
                    Destroy(GameObject.Find("AdditionalShadowElements"));
                }
                catch (System.Exception)
                {
                }

                PlayerPrefs.SetInt("qualitylevel", 1);
                break;
            case 2:
                QualitySettings.SetQualityLevel(2);
                renderPipelineAsset.msaaSampleCount = 2;
                renderPipelineAsset.renderScale = 1f;
                PlayerPrefs.SetInt("qualitylevel", 2);
                break;
            case 3:
                // Tier 3 applies the same settings as tier 2 and differs only in the number it
                // saves.
                QualitySettings.SetQualityLevel(2);
                renderPipelineAsset.msaaSampleCount = 2;
                renderPipelineAsset.renderScale = 1f;
                PlayerPrefs.SetInt("qualitylevel", 3);
                break;
        }
    }

    private void SetQualitySettingsAndroid()
    {
        // Memory is in MB. Low memory with a high core count gets tier 1, as does up to 2048 MB.
        if (SystemInfo.graphicsMemorySize <= 512 && SystemInfo.processorCount <= 4)
        {
            // Example: 512 MB with 4 processors gives tier 0, 1024 MB gives tier 1, and 3072 MB
            // gives tier 2.
            LoadSettingsAndroid(0);
        }
        else if (SystemInfo.graphicsMemorySize <= 2048)
        {
            LoadSettingsAndroid(1);
        }
        else
        {
            LoadSettingsAndroid(2);
        }
    }

    private void LoadSettingsAndroid(int value)
    {
        if (renderPipelineAsset == null)
        {
            renderPipelineAsset =
                Resources.Load("Rendering/LightweightAsset_WoozleGoozle_Android_2AA",
                    typeof(LightweightPipelineAsset)) as LightweightPipelineAsset;
        }

        switch (value)
        {
            // The objects removed by tiers 0 and 1 are not recreated by tiers 2 and 3, so
            // switching to a higher tier later in the same scene doesn't bring them back.
            case 0:
                QualitySettings.SetQualityLevel(0);
                renderPipelineAsset.msaaSampleCount = 0;
                GameObject.Find("Dolly_Animation").GetComponent<RoomChanging>().DisableGearRotation();
                Destroy(GameObject.Find("ChatCables"));
                Destroy(GameObject.Find("TopicCables"));
                renderPipelineAsset.renderScale = 0.75f;
                try
                {
                    Destroy(GameObject.Find("AdditionalShadowElements"));
                }
                catch (System.Exception)
                {
                }

                PlayerPrefs.SetInt("qualitylevel", 0);
                break;
            case 1:
                QualitySettings.SetQualityLevel(1);
                renderPipelineAsset.msaaSampleCount = 0;
                renderPipelineAsset.renderScale = 0.8f;
                try
                {
                    Destroy(GameObject.Find("AdditionalShadowElements"));
                }
                catch (System.Exception)
                {
                }

                PlayerPrefs.SetInt("qualitylevel", 1);
                break;
            case 2:
                QualitySettings.SetQualityLevel(2);
                renderPipelineAsset.msaaSampleCount = 2;
                renderPipelineAsset.renderScale = 1f;
                PlayerPrefs.SetInt("qualitylevel", 2);
                break;
            case 3:
                QualitySettings.SetQualityLevel(2);
                renderPipelineAsset.msaaSampleCount = 2;
                renderPipelineAsset.renderScale = 1f;
                PlayerPrefs.SetInt("qualitylevel", 3);
                break;
        }
    }
}
