/*
 * Darkens a UI image with a black overlay that flickers at random, and separately varies a TV
 * light's intensity. While _flicker is set, Update recomputes the overlay alpha every frame as a
 * moving average of random samples. On the first frame of a run it plays a sound, and the sound's
 * length decides when StopFlickeringBySound ends the effect and hides the image. The background is
 * toggled once when a run starts and once when it ends. TV flicker shares the same sample queue
 * and running sum, with a window of 2 while the TV light is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LightFlickerer : MonoBehaviour {
    public bool _flicker;
    public Image _uiImage;

    private bool _running;
    /// <summary>
    /// Latest averaged value: the overlay alpha in Flickering, the light intensity in TVFlickering.
    /// </summary>
    private float _darkAmount = 0.2f;
    [Header("Darkness Raange")]
    public float _minDarkAmount = 0.7f;
    public float _maxDarkAmount = 0.96f;
    [Tooltip("How much to smooth out the randomness"), Range(1, 50)]
    public int smoothing = 5;
    private string flickerSound;
    public GameObject tvLight;
    private float minLightTime = 0.2f;
    private float maxLightTime = 0.4f;
    private float minBlackoutTime = 0.1f;
    private float maxBlackoutTime = 0.2f;
    [Header("TV Range")]
    public float _minTV = 1f;
    public float _maxTV = 2f;

    Queue<float> smoothQueue;
    /// <summary>
    /// smoothQueue holds the recent samples and lastSum their total, so each frame's average needs
    /// one add and a few subtracts instead of summing the whole queue.
    /// </summary>
    float lastSum = 0;
    int tmpSmooth;
    void Start() {
        if (_uiImage == null) {
            Debug.LogError("LightFlickerer: uiImage == null !");
        }
        // The argument only sets the initial capacity; the window length is enforced by the
        // trimming loops.
        smoothQueue = new Queue<float>(smoothing);
    }


    private float clipLength;
    private bool audioCoroutine;
    public BackgroundFlicker backgroundFlicker;
    private void Update() {
        if (_flicker) {
            _running = true;
            Flickering();
            // StartCoroutine runs StopFlickeringBySound up to its first yield at once, and that
            // step sets audioCoroutine. The sound and the toggle therefore start only on the first
            // flicker frame of a run.
            if (!audioCoroutine) {
                clipLength = AudioManager.instance.PlayAudio("Room", flickerSound);
                StartCoroutine(StopFlickeringBySound(clipLength));
                backgroundFlicker.ToogleBackground();
            }
        }

        if (_tvFlicker) {
            TVFlickering();
        }
    }

    [ContextMenu("Start Flickering")]
    public void StartFlickerOnboarding(string audioFile) {
        _flicker = true; _uiImage.enabled = true;
        flickerSound = audioFile;
    }

    [ContextMenu("Start Flickering")]
    public void StartFlickering() {
        _flicker = true; _uiImage.enabled = true;
        flickerSound = "SFX_01_elektrische_geraeusche_onboarding1";
    }

    IEnumerator Flicker() {
        _uiImage.color = new Color(0, 0, 0, _darkAmount);

        float w = Random.Range(minBlackoutTime, maxBlackoutTime);
        yield return new WaitForSeconds(w);

        _uiImage.color = new Color(0, 0, 0, 0);

        if (_flicker) {
            w = Random.Range(minLightTime, maxLightTime);
            yield return new WaitForSeconds(w);
            StartCoroutine(Flicker());
        } else {
            _running = false;
        }
    }

    IEnumerator StopFlickeringBySound(float clipLength) {
        audioCoroutine = true;
        // Waits for the length AudioManager.PlayAudio returned, so the effect lasts as long as the
        // clip.
        yield return new WaitForSeconds(clipLength);
        _running = false;
        _flicker = false;
        audioCoroutine = false;
        _uiImage.color = new Color(0, 0, 0, 0);
        _uiImage.enabled = false;
        // Second toggle of the run, pairing the one Update made when the sound started.
        backgroundFlicker.ToogleBackground();
    }

    void Flickering() {
        // A while rather than an if, so a window shrunk by StartTVLight (for example from 5 to 2)
        // drops several old samples at once. Example with smoothing 2: queue [0.8, 0.9], sum 1.7;
        // trimming removes 0.8 (sum 0.9), the new 0.7 makes the sum 1.6 over two samples, giving
        // alpha 0.8.
        while (smoothQueue.Count >= smoothing) {
            lastSum -= smoothQueue.Dequeue();
        }
        float newVal = Random.Range(_minDarkAmount, _maxDarkAmount);
        smoothQueue.Enqueue(newVal);
        lastSum += newVal;
        _darkAmount = lastSum / smoothQueue.Count;
        _uiImage.color = new Color(0, 0, 0, _darkAmount);
    }

    [ContextMenu("TV")]
    public void StartTVLight() {
        tvLight.SetActive(true);
        _tvFlicker = true;
        // Saves the previous window for StopTVLight. Calling this twice before stopping saves 2,
        // and StopTVLight then restores 2.
        tmpSmooth = smoothing;
        smoothing = 2;
    }

    [ContextMenu("TV")]
    public void StopTVLight() {
        tvLight.SetActive(false);
        _tvFlicker = false;
        smoothing = tmpSmooth;
    }

    private bool _tvFlicker;
    void TVFlickering() {
        while (smoothQueue.Count >= smoothing) {
            lastSum -= smoothQueue.Dequeue();
        }
        float newVal = Random.Range(_minTV, _maxTV);
        smoothQueue.Enqueue(newVal);
        lastSum += newVal;
        _darkAmount = lastSum / smoothQueue.Count;
        // GetComponent runs every frame, so tvLight must carry a Light component or each Update
        // throws here.
        tvLight.GetComponent<Light>().intensity = _darkAmount;
    }

    IEnumerator TVFlicker() {
        float w = Random.Range(minBlackoutTime, maxBlackoutTime);
        yield return new WaitForSeconds(w);

        if (_tvFlicker) {
            w = Random.Range(minLightTime, maxLightTime);
            yield return new WaitForSeconds(w);
            StartCoroutine(TVFlicker());
        } else {
            _running = false;
        }
    }
}
