/*
 * Moves _mainCamera's position toward the camera at index _targetCamera in _targetcameras, easing
 * with SmoothStep over _transitionTime seconds. Update clamps the index to 0..2 and captures the
 * start time and position when a move begins. Once the full time has passed it marks the move
 * finished and updates _currentCamera. Only position changes; rotation is untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraBlend : MonoBehaviour
{
    public List<Camera> _targetcameras;
    public Camera _mainCamera;
    public float _transitionTime = 3f; //Sekunden
    private int _currentCamera;
    private Vector3 _originalPos;
    public int _targetCamera;
    public bool _finished;
    private float _startTime;

    private TransitionFinished OnTransitionFinished = null;

    private void Awake()
    {
        if (_mainCamera == null)
        {
            Debug.LogError("CameraBlend: no main camera!");
        }
    }

    private void Start()
    {
        _finished = true;
    }

    private void Update()
    {
        if (_targetCamera < 0)
        {
            _targetCamera = 0;
            
        }

        if (_targetCamera > 2)
        {
            _targetCamera = 2;
        }
        
        // An unfinished move also runs on when its target is set back to the current camera, so
        // it always ends.
        if (_currentCamera != _targetCamera || !_finished)
        {
            if (_finished)
            {
                _startTime = Time.time;
                _finished = false;
                _originalPos = _mainCamera.transform.position;
            }

            // Elapsed fraction, capped at 1: with _transitionTime 3 and 1.5 s gone it is 0.5,
            // SmoothStep keeps 0.5, and the camera is halfway. Changing _targetCamera mid-move
            // keeps the same start point and time, so the path turns toward the new target.
            float lerp = (Time.time - _startTime) / _transitionTime;
            if (lerp > 1.0f)
            {
                lerp = 1.0f;
            }

            var position = Vector3.Lerp(_originalPos, _targetcameras[_targetCamera].transform.position,
                Mathf.SmoothStep(0f, 1f, lerp));
            _mainCamera.transform.position = position;
            if (lerp >= 1)
            {
                _finished = true;
                _currentCamera = _targetCamera;
            }
        }
    }

    private delegate void TransitionFinished();
}
