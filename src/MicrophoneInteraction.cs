/*
 * Brackets microphone listening. Starting stops the active cutscene with a rewind when
 * GameManager's micStopsScene flag is set, marks the cutscene manager as running, and announces
 * the start through UnityMessageManager. Stopping clears the flag and announces the end.
 */
using UnityEngine;

public class MicrophoneInteraction : MonoBehaviour
{
    private const string LISTEN_STARTED = "ListenToMicStarted";
    private const string LISTEN_FINISHED = "ListenToMicFinished";
    private static readonly int FINISH_LISTEN = Animator.StringToHash("FinishListening");

    [ContextMenu("ListenToMic")]
    public void StartListenToMic()
    {
        if (GameManager.instance.micStopsScene)
        { 
            // The stop mode is set before Stop so that this call uses Rewind.
            CutsceneResourceManager.instance.activeCutscene.defaultStopMode = Slate.Cutscene.StopMode.Rewind;
            CutsceneResourceManager.instance.activeCutscene.Stop();
        }
          
        CutsceneResourceManager.instance.CutsceneRunning = true;

        if (Application.isEditor)
        {
            Debug.Log(LISTEN_STARTED);
        }

        UnityMessageManager.Instance.SendMessageToRN(LISTEN_STARTED);
    }

    [ContextMenu("StopListen")]
    public void StopListenToMic()
    {
        CutsceneResourceManager.instance.CutsceneRunning = false;
        if (Application.isEditor)
        {
            Debug.Log(LISTEN_FINISHED);
        }
        UnityMessageManager.Instance.SendMessageToRN(LISTEN_FINISHED);
    }  
}
