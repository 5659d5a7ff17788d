/*
 * Holds display diagnostics in public fields. FPS measures the frame rate over each `frequency`
 * seconds into the fps text. DelayedRefresh copies GameManager's screen size, and the stored dpi
 * preference (default 100), after ten seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MobileUtilsScript : MonoBehaviour
{
    private int FramesPerSec;
    private float frequency = 1f;

    public string fps;

    public int screenwidth;
    public int screenheigth;
    public float dpi;

    void Awake()
    {
    }

    IEnumerator DelayedRefresh()
    {
        yield return new WaitForSeconds(10f);
        screenwidth = GameManager.instance.screenWidth;
        screenheigth = GameManager.instance.screenHeight;
        dpi = PlayerPrefs.GetInt("dpi", 100);


    }

    IEnumerator FPS()
    {
        while (true)
        {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;

            // Frames divided by the real seconds elapsed: 58 frames over 1.02 s gives 56.86, shown
            // as "FPS: 57".
            fps = $"FPS: {Mathf.RoundToInt(frameCount / timeSpan)}";
        }

    }
}
