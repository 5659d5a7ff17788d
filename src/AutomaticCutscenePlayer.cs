/*
 * Starts a random cutscene after a random idle interval while the timer runs. Update adds the
 * frame time to timeSinceCutscene. Once that passes nextRandomCutscene, the timer draws a new
 * interval and asks CutsceneResourceManager for a cutscene chosen by camera view and onboarding
 * state. Intervals are 10 to 12 s in the Topic view and 15 to 20 s in the Chat view, and other
 * views keep the previous interval.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AutomaticCutscenePlayer : MonoBehaviour
{
    private const string AUTOMATIC_RANDOM_CHAT = "AutomaticRandomChat";
    private const string AUTOMATIC_RANDOM_TOPIC = "AutomaticRandomTopic";
    
    private float minRangeTopic = 10;
    private float maxRangeTopic = 12;

    private float minRangeChat = 15;
    private float maxRangeChat = 20;

    [HeaderAttribute("Random CutsceneTrigger")]
    public float timeSinceCutscene;
    public float nextRandomCutscene = 10;
    public bool timerRunning;
    private bool unload = true;

    private void Update()
    {
        if (timerRunning)
        {
            Timer();
        }
    }

    public void StopTimer()
    {
        // Stopping also sets the elapsed time to zero and draws a fresh interval, so a later start
        // counts from zero.
        timerRunning = false;
        timeSinceCutscene = 0;

        if (GameManager.instance.cameraView == GameManager.CameraView.Topic)
        {
            nextRandomCutscene = Random.Range(minRangeTopic, maxRangeTopic);
        }
        else if (GameManager.instance.cameraView == GameManager.CameraView.Chat)
        {
            nextRandomCutscene = Random.Range(minRangeChat, maxRangeChat);
        }
    }

    public void StartTimer()
    {
        ResetTimer();
        timerRunning = true;
    }

    public void Timer()
    {
        // Time.deltaTime is 0 while the time scale is 0, so the timer doesn't advance while the
        // view is paused.
        timeSinceCutscene += Time.deltaTime;

        // Example: in the Topic view with an interval of 11.3, the cutscene loads on the first
        // frame after 11.3 s have elapsed.
        if (timeSinceCutscene > nextRandomCutscene)
        {
            ResetTimer();
            LoadNextRandomCutscene();
        }
    }

    public void LoadNextRandomCutscene()
    {
        if (GameManager.instance.cameraView == GameManager.CameraView.Chat)
        {
            CutsceneResourceManager.instance.LoadAutomaticRandomCutscene(AUTOMATIC_RANDOM_CHAT);
        }
        else if(GameManager.instance.skippedOnboarding)
        {
            CutsceneResourceManager.instance.LoadAutomaticRandomCutscene(AUTOMATIC_RANDOM_TOPIC);
        }
        else
        {
            CutsceneResourceManager.instance.LoadRandomCutscene("Navigational");
        }
    }

    private void ResetTimer()
    {
        timeSinceCutscene = 0;

        if (GameManager.instance.cameraView == GameManager.CameraView.Topic)
        {
            nextRandomCutscene = Random.Range(minRangeTopic, maxRangeTopic);
        }
        else if (GameManager.instance.cameraView == GameManager.CameraView.Chat)
        {
            nextRandomCutscene = Random.Range(minRangeChat, maxRangeChat);
        }
    }
}
