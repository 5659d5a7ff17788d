/*
 * Shows spider webs over a cutscene and then fades them out. ShowSpiderwebs spawns the web prefab
 * and takes a material instance from each of its two renderers. It then starts SpiderwebCR, which
 * runs FadeSpiderweb to fade the webs in and later out. The webs are destroyed when the fade-out
 * ends, when HideSpiderwebs is called, or when a cutscene stops while the sequence is still
 * running.
 */
using Slate;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdditionalCutsceneElements : MonoBehaviour
{
    private static readonly int alpha = Shader.PropertyToID("_Color");
    private GameObject spiderwebs;
    private float alphaAmount = 1;
    private bool fadeCR;
    public float fadeLength = 3;

    private Material web1;
    private Material web2;

    /// <summary>
    /// Holds the running web sequence and goes back to null when the sequence ends or is stopped.
    /// PlaySceneFinished uses it to tell whether the webs are still showing.
    /// </summary>
    private Coroutine spiderwebCRFallback = null;

    // Start is called before the first frame update
    private void Start()
    {
    }

    private void Awake()
    {
        // The cutscene stop event is static, so this subscription is paired with the removal in
        // OnDestroy; without that removal the event would keep calling into a destroyed component.
        Cutscene.OnCutsceneStopped += PlaySceneFinished;
    }

    private void OnDestroy()
    {
        Cutscene.OnCutsceneStopped -= PlaySceneFinished;
    }

    private void Update()
    {
    }

    [ContextMenu("Show spiderwebs")]
    public void ShowSpiderwebs()
    {
        spiderwebs = Instantiate(Resources.Load("Prefabs/Spiderwebs", typeof(GameObject)) as GameObject);
        // The materials instanced for the previous web are freed before new ones are made.
        Destroy(web1);
        Destroy(web2);
        // Reading Renderer.material gives each web its own material instance, so the fades here
        // don't change the shared asset.
        web1 = spiderwebs.transform.Find("Spiderweb_1").gameObject.GetComponent<Renderer>().material;
        web2 = spiderwebs.transform.Find("Spiderweb_2").gameObject.GetComponent<Renderer>().material;
        spiderwebCRFallback = StartCoroutine(SpiderwebCR());
    }

    /// <summary>
    /// Fades the webs in over 4 seconds and holds them until 11 seconds after the start, because
    /// the fade runs alongside the wait. It then fades them out over 1 second, and that fade-out
    /// destroys the webs when it finishes.
    /// </summary>
    private IEnumerator SpiderwebCR()
    {
        fadeLength = 4;
        StartCoroutine(FadeSpiderweb(true));
        yield return new WaitForSeconds(11);
        // FadeSpiderweb reads fadeLength every frame, so the value is changed only after the 4
        // second fade-in has ended.
        fadeLength = 1;
        StartCoroutine(FadeSpiderweb(false));

        spiderwebCRFallback = null;
    }

    [ContextMenu("Hide spiderwebs")]
    public void HideSpiderwebs()
    {
        try
        {
            // Unity's null check is false for an object that is already destroyed, so webs already
            // removed by the fade-out are skipped here.
            if (spiderwebs != null) Destroy(spiderwebs.gameObject);
        }
        catch (Exception)
        {
        }

        if (spiderwebCRFallback != null)
        {
            // Stopping the outer sequence cancels its pending fade-out. A fade that has already
            // started keeps running, because it is a coroutine of its own.
            StopCoroutine(spiderwebCRFallback);
            spiderwebCRFallback = null;
        }
    }

    private IEnumerator FadeSpiderweb(bool fadeIn)
    {
        fadeCR = true;
        var t = 0f;
        float minLerp, maxLerp;

        if (fadeIn)
        {
            alphaAmount = 0;
            minLerp = 0;
            maxLerp = 1;
        }
        else
        {
            alphaAmount = 1;
            minLerp = 1;
            maxLerp = 0;
        }

        // Mathf.Lerp clamps t to 0..1, so once t reaches 1 alphaAmount equals maxLerp exactly and
        // the loop ends.
        while (alphaAmount != maxLerp)
        {
            alphaAmount = Mathf.Lerp(minLerp, maxLerp, t);

            // Example: with fadeLength 4 at 60 frames per second, t grows by about 0.0042 per
            // frame and reaches 1 after about 240 frames, or 4 seconds.
            t += Time.deltaTime * (1 / fadeLength);
            web1.SetColor(alpha, new Color(255, 255, 255, alphaAmount));
            web2.SetColor(alpha, new Color(255, 255, 255, alphaAmount));

            yield return new WaitForEndOfFrame();
        }

        fadeCR = false;

        if (!fadeIn) Destroy(spiderwebs.gameObject);

        yield return null;
    }

    private void PlaySceneFinished(Cutscene name)
    {
        // Any cutscene that stops hides the webs, but only while the web sequence is still
        // running.
        if (spiderwebCRFallback != null) HideSpiderwebs();
    }
}
