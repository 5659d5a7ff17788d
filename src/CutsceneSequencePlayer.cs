/*
 * Plays a list of cutscene names one after another. PlaySequence cleans a string such as
 * "['Chat_A_1', 'Quiz_B_2']" and splits it on commas. Play then starts at index 0, and MoveNext
 * schedules ContinueNext, which after 0.1 seconds raises PlayCutscene (handled by
 * CutsceneResourceManager) and advances currentIndex. Each Slate cutscene stop, and each skip
 * event from the manager, moves the sequence to its next entry until none remain, and then Stop
 * clears isPlaying. StopSequence aborts through the StopActiveSequence event.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Events;
using Slate;
public class CutsceneSequencePlayer : MonoBehaviour
{
    public List<string> sequence;
    public string message;
    public int currentIndex;
    public bool isPlaying;
    public NativeBridge nativeBridge;

    const string SEQUENCE_STARTED = "Sequence started";
    const string SEQUENCE_FINISHED = "Sequence finished";
    const string SEQUENCE_STOPPED = "Sequence stopped";
    const string NO_CUTSCENE = "No Cutscenes provided";
    const string SEQUENCE_PLAYING = "Sequence is already playing";


    public static event Action<string> PlayCutscene;
    public static event Action StopActiveSequence;

    private void Awake()
    {

        Cutscene.OnCutsceneStopped += PlaySceneFinished;
        // CutsceneResourceManager.instance must already exist when this Awake runs.
        CutsceneResourceManager.instance.skipSequenceScene.AddListener(SkipCutscene);

    }

    private void Start()
    {   
        if (nativeBridge == null)
        {
            nativeBridge = GameObject.Find("NativeBridge").GetComponent<NativeBridge>();
        }
    }
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            // Pressing A plays whatever sequence string is held in the message field.
            PlaySequence(message);
     }

    }

    public void PlaySequence(string sequenceID)
    {

        if (!isPlaying)
        {
            sequence.Clear();
            currentIndex = 0;
        }
        //Split string
        string[] charsToRemove = new string[] { "[", "]", "{", "}", " ", "'" };
        // Every listed character is removed everywhere, including spaces inside names. For
        // example, "[ 'A_1' , 'B_2' ]" becomes "A_1,B_2", which splits into two entries.
        foreach (var c in charsToRemove)
        {
            sequenceID = sequenceID.Replace(c, string.Empty);
        }

        // A running sequence keeps its list; Play then refuses the new one.
        if (!isPlaying)
        {
            // An empty string still splits into one empty entry, so the list is never empty after
            // this.
            sequence = sequenceID.Split(',').ToList();
        }

        Play();
    }

    public void Play()
    {
        if (sequence.Count == 0)
        {
            Debug.LogError(NO_CUTSCENE);
            return;
        }

        //unity message
        if (isPlaying)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(SEQUENCE_PLAYING);
                Debug.Log(SEQUENCE_PLAYING);
            }
            catch (Exception)
            {
            }
            return;
        }

            Debug.Log(SEQUENCE_STARTED);
            isPlaying = true;
            currentIndex = 0;
            MoveNext();


    }
    void SkipCutscene()
    {
        if(isPlaying==true)
        ContinueSequence();
    }
    void MoveNext()
    {        

        if (currentIndex >= sequence.Count)
        {
            Stop();
            return;
        }


        // When the sequence is not playing and entries remain, nothing is scheduled.
        if (isPlaying && currentIndex < sequence.Count)
        {
            StartCoroutine(ContinueNext());
            return;
        }


    }
        

    public void Stop()
    {
        isPlaying = false;
        currentIndex = 0;
        try
        {
            Debug.Log(SEQUENCE_FINISHED);
        }
        catch (Exception)
        {
        }
    }

    public void PlaySceneFinished(Cutscene scene)
    {
       
        if (isPlaying && currentIndex < sequence.Count)
        {
            // currentIndex already points past the clip that just ended, because ContinueNext
            // increments it right after raising PlayCutscene.
            MoveNext();

        }
        else if (isPlaying && currentIndex >= sequence.Count)
        {
            Stop();
        }

    }
    IEnumerator ContinueNext()
    {
        yield return new WaitForSeconds(0.1f);
        if (sequence.Count != 0 && currentIndex < sequence.Count)
        {
            // The event runs its handlers before returning, so the manager starts loading before
            // the index advances.
            PlayCutscene(sequence[currentIndex]);
        }
        else
        {
            // Nothing is left to play (a skip of the last entry gets here), so the sequence ends.
            Stop();
            yield break;
        }
        currentIndex++;
    }
    public void ContinueSequence()
    {
        try
        {
            // After the last entry the index equals the count, and the throw is swallowed here
            // before MoveNext ends the sequence.
            UnityMessageManager.Instance.SendMessageToRN("Skipped " + sequence[currentIndex]);
            Debug.Log("Skipped " + sequence[currentIndex]);

        }
        catch (Exception)
        {

        }
        MoveNext();
        
    }

    [ContextMenu("StopSequence")]
    public void StopSequence()
    {
        isPlaying = false;
        // CutsceneResourceManager handles this event with StopActiveCutscene, so the running clip
        // stops too.
        StopActiveSequence();
        sequence.Clear();
        if (!UnityEngine.Application.isEditor)
        {
            try
            {
                UnityMessageManager.Instance.SendMessageToRN(SEQUENCE_STOPPED);
            }
            catch (Exception)
            {
            }
        }
        else if (UnityEngine.Application.isEditor)
        {
            Debug.Log(SEQUENCE_STOPPED);
        }
    }
}
