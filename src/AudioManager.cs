/*
 * Plays sound effects and ambience through three audio sources, as one instance kept across scene
 * loads. Clips are loaded by name from Resources under Audio/EffectSounds/. The PlayAudio
 * overloads return the clip length in seconds, or 0 when no clip is found, so callers can time
 * their next steps. The fades are coroutines that step the volume by Time.deltaTime each frame, so
 * they stall while the time scale is 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    private const string WOOZLE = "Woozle";
    private const string ROOM = "Room";
    private const string ATMO = "Atmo";
    private const string PATH = "Audio/EffectSounds/";

    private const string EXPLOSION1 = "SFX_05_bunte_explosion_farbspritzer_V01";
    private const string EXPLOSION2 = "SFX_05_bunte_explosion_farbspritzer_V02";


    public static AudioManager instance = null;
    public AudioSource woozleAudio, roomAudio, atmoAudio;
    public AudioClip tapCube, roomTransition, atmoTopic;
    public AudioMixer woozleMixer;

    private void Awake()
    {
        // A second instance destroys its own GameObject, so instance keeps pointing at the first
        // one.
        if (instance == null) instance = this;
        else if (instance != this)
            Destroy(gameObject);

        DontDestroyOnLoad(gameObject);
        InitElements();

    }

    private void InitElements()
    {
        // If any one source is unassigned, all three are looked up again by scene object name,
        // which replaces any that were already assigned.
        if (roomAudio == null || woozleAudio == null || atmoAudio == null)
        {
            roomAudio = GameObject.Find("Room_AudioSource").GetComponent<AudioSource>();
            woozleAudio = GameObject.Find("Woozle_AudioSource").GetComponent<AudioSource>();
            atmoAudio = GameObject.Find("Atmo_AudioSource").GetComponent<AudioSource>();
            if (roomAudio == null || woozleAudio == null || atmoAudio == null)
            {

                Debug.Log("AudioSource has no reference: RoomAudio " + roomAudio + " || WoozleAudio " + woozleAudio +
                          " || AtmoAudio " + atmoAudio);
            }
        }
    }


    public float PlayAudio(string sourceName, string fileName)
    {
        AudioClip clip = Resources.Load(PATH + fileName, typeof(AudioClip)) as AudioClip;
        if (clip != null)
        {
            // The woozle source ignores a new clip while one is playing, yet the length is still
            // returned. The other two sources use PlayOneShot, so their clips can overlap. An
            // unknown source name plays nothing but still returns the length.
            if (string.Equals(sourceName, WOOZLE))
            {
                if (!woozleAudio.isPlaying)
                {
                    woozleAudio.clip = clip;
                    woozleAudio.Play();
                }
            }
            else if (string.Equals(sourceName, ROOM))
            {
                roomAudio.PlayOneShot(clip);
            }
            else if (string.Equals(sourceName, ATMO))
            {
                atmoAudio.PlayOneShot(clip);
            }

            return clip.length;
        }

        return 0;
    }

    public float PlayAudio(AudioSource audioSource, string fileName)
    {
        AudioClip clip = Resources.Load(PATH + fileName, typeof(AudioClip)) as AudioClip;
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
            return clip.length;
        }

        return 0;
    }

    public float PlayAudio(AudioSource audioSource, string fileName, float volume)
    {
        AudioClip clip = Resources.Load(PATH + fileName, typeof(AudioClip)) as AudioClip;
        if (clip != null)
        {
            // The volume stays on the source after the clip ends, so later plays on that source
            // use this level.
            audioSource.volume = volume;
            audioSource.PlayOneShot(clip);
            return clip.length;
        }

        return 0;
    }

    public void StartFade(AudioSource audio, float length)
    {
        // Plays the source's current clip and at once starts fading it out over length seconds.
        audio.Play();
        StartCoroutine(FadeOut(audio, length));
    }

    public void StartFadeIn(AudioSource audio, float length)
    {
        StartCoroutine(FadeIn(audio, length));
    }

    public void PlayExplosionSound()
    {
        // The integer Random.Range excludes its maximum, so rand is 0 or 1 and each explosion clip
        // is picked about half the time.
        int rand = Random.Range(0, 2);

        try
        {
            if (rand == 0)
            {
                PlayAudio(roomAudio, EXPLOSION1);
            }
            else if (rand == 1)
            {
                PlayAudio(roomAudio, EXPLOSION2);
            }

            GameManager.instance.Vibrate();
        }
        catch (System.Exception e)
        {
            UnityMessageManager.Instance.SendMessageToRN(e + "Couldnt load explosion audio");
        }
    }


    public void TouchCube()
    {
        roomAudio.clip = tapCube;
        roomAudio.Play();
    }

    public void RoomTransition()
    {
        roomAudio.clip = roomTransition;
        roomAudio.volume = 0.5f;
        roomAudio.Play();
    }

    public void StartAtmo()
    {
        // Volume and looping are set even when playback doesn't start. Playback starts only if a
        // clip is assigned and the source isn't already playing.
        atmoAudio.volume = 0;
        atmoAudio.loop = true;

        if (atmoAudio.clip != null && !atmoAudio.isPlaying)
            try
            {
                atmoAudio.Play();
                StartCoroutine(FadeIn(atmoAudio, 3));
            }
            catch (System.Exception e)
            {
                UnityMessageManager.Instance.SendMessageToRN(e + " Couldnt load atmo audio");
            }
    }

    public void StopAtmo()
    {
        StartCoroutine(FadeOut(atmoAudio, 1.5f));
    }

    /// <summary>
    /// Raises the volume by 1/FadeTime per second up to 0.4, so the fade takes 0.4 × FadeTime
    /// seconds; StartAtmo's FadeTime of 3 takes about 1.2 s. The last line snaps any overshoot back
    /// to 0.4.
    /// </summary>
    public static IEnumerator FadeIn(AudioSource audioSource, float FadeTime)
    {
        audioSource.volume = 0f;
        while (audioSource.volume < 0.4f)
        {
            audioSource.volume += Time.deltaTime / FadeTime;

            yield return null;
        }

        audioSource.volume = 0.4f;
    }

    public static IEnumerator FadeOut(AudioSource audioSource, float FadeTime)
    {
        var startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
            // Scaling each step by startVolume makes the fade take FadeTime seconds from any
            // starting level. A source already at 0 skips the loop and stops at once.
            audioSource.volume -= startVolume * Time.deltaTime / FadeTime;

            yield return null;
        }

        audioSource.Stop();
        // Restoring the starting volume after Stop leaves the source audible for its next Play.
        audioSource.volume = startVolume;
    }
}
