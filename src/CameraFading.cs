/*
 * Fades a UI Image overlay between transparent and opaque in overlayColor over fadeLength seconds.
 * A fade-in resumes the Unity view through GameManager, then fades the overlay from alpha 1 to 0.
 * A fade-out goes from 0 to 1 and stops the Unity view once the screen is fully covered. The
 * overlay colour is set directly or from an r/g/b string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraFading : MonoBehaviour
{
    public Texture2D overlayTexture;
    public Image overlayImage;
    public float fadeLength = 2f;
    public Color overlayColor = new Color(1,1,1);
    public LightFlickerer lightFlicker;
    public Color32 backgroundColorValue = new Color32(219, 219, 219, 255);
    private static readonly int backgroundColor = Shader.PropertyToID("Color_9BA67207");

    private bool fadeCR = false;
    private float alphaAmount = 1f;
    private float tmpFadeLength = 0;

    void Start()
    {
    }

    private void Awake()
    {
        overlayImage.enabled = false;
    }

    private void Update()
    {
    }

    [ContextMenu("FadeIn")]
    public void StartFadeIn()
    {
        StartCoroutine(FadeTexture(true));
    }

    [ContextMenu("FadeOut")]
    public void StartFadeOut()
    {
        StartCoroutine(FadeTexture(false));
    }

    public void SetOverlayTexture(Texture2D texture)
    {
        overlayTexture = texture;
    }

    public void SetOverlayColor(Color color)
    {
        overlayColor = color;
    }

    /// <summary>
    /// Expects three slash-separated floats such as 0.5/0.5/0.5. A part that fails to parse becomes
    /// 0, and fewer than three parts throws IndexOutOfRangeException.
    /// </summary>
    public void SetOverlayColor(string color)
    {
        var values = color.Split('/');
        float.TryParse(values[0].Trim(), out float r);
        float.TryParse(values[1].Trim(), out float g);
        float.TryParse(values[2].Trim(), out float b);

        overlayColor = new Color(r, g, b);
    }

    [ContextMenu("Debug Native Bridge Set Color")]
    public void DebugTest()
    {
        GameObject.Find("NativeBridge").GetComponent<NativeBridge>().SetFadeColor("0.5/0.5/0.5");
    }

   

    private IEnumerator FadeTexture(bool fadeIn)
    {
        overlayImage.enabled = true;
        fadeCR = true;
        float t = 0.0f;
        float minLerp;
        float maxLerp;
        if (fadeIn)
        {
            GameManager.instance.ResumeUnityView();
            alphaAmount = 1f;
            minLerp = 1f;
            maxLerp = 0f;
        }
        else
        {
            alphaAmount = 0f;
            minLerp = 0f;
            maxLerp = 1f;
        }

        // Mathf.Lerp clamps t to 1, so once t passes 1, alphaAmount equals maxLerp exactly and the
        // loop ends. With fadeLength 2 at 60 fps, t grows by about 0.0083 per frame, which takes
        // about 120 frames.
        while (alphaAmount != maxLerp)
        {
            alphaAmount = Mathf.Lerp(minLerp, maxLerp, t);
            t +=  Time.deltaTime * (1 / fadeLength);
            overlayImage.color = new Color(overlayColor.r,overlayColor.g,overlayColor.b, alphaAmount);
            yield return new WaitForEndOfFrame();
        }
        fadeCR = false;

        // After a fade-out the overlay stays enabled and opaque over the stopped view; after a
        // fade-in it stays enabled at alpha 0.
        if (!fadeIn)
        {
            overlayImage.enabled = true;
            GameManager.instance.StopUnityView();
        }
        
        yield return null;
    }

    public void Starting6Light()
    {
    }

    public void Starting7Light()
    {
    }

    /// <summary>
    /// Saves fadeLength before forcing 4 s for FadeLight, which restores the saved value when it
    /// finishes.
    /// </summary>
    private IEnumerator Starting7CR()
    {
        yield return new WaitForSeconds(3f);
        tmpFadeLength = fadeLength;
        fadeLength = 4;
        StartCoroutine(FadeLight());
    GameObject.Find("Motherboard").GetComponent<Animator>().SetFloat("Speedmultiplier",1f);
        
    }

    private IEnumerator FadeLight()
    {
        fadeCR = true;
        float t = 0.0f;
        alphaAmount = .8f;
        float minLerp = .8f; 
        float maxLerp = 0f;
        
        while (alphaAmount != maxLerp)
        {
            alphaAmount = Mathf.Lerp(minLerp, maxLerp, t);
            t += Time.deltaTime * (1 / fadeLength);
            overlayImage.color = new Color(overlayColor.r,overlayColor.g,overlayColor.b, alphaAmount);
            Debug.Log(alphaAmount);
            yield return new WaitForEndOfFrame();
        }
        fadeCR = false;
        fadeLength = tmpFadeLength;
        yield return null;
    }
}
