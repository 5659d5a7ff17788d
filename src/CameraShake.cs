/*
 * Shakes the camera by re-rotating it each frame around the local rotation captured at the start,
 * with the dolly Animator disabled. After _shakeLength seconds, a coroutine eases _shakeAmount to
 * 0. It then re-enables the dolly and restores _shakeAmount from the value saved in Start; the
 * explosion variants also activate GameManager's dustswiper.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [Range(0, 100)]
    public float _shakeAmount;
    private  float _tmpShakeAmount;
    public float currentShakeAmount;
    public float _shakeLength = 1f;
    public bool _isShaking;
    private Quaternion _startRotation;
    private Vector3 _startPosition;
    
    public Animator dollyAnimator;
   
    void Start()
    {
        if (dollyAnimator == null)
        {
            dollyAnimator = GameObject.Find("Dolly_Animation").GetComponent<Animator>();
        }
        _tmpShakeAmount = _shakeAmount;
    }

    private void Update()
    {
        if (_isShaking)
        {
            ShakeCamera();
        }
    }

    private void ShakeCamera()
    {
        // insideUnitSphere scaled by _shakeAmount gives Euler angles of at most _shakeAmount
        // degrees per axis, drawn fresh each frame. Each offset is applied to _startRotation, so
        // offsets do not accumulate.
        transform.localRotation = _startRotation * Quaternion.Euler (UnityEngine.Random.insideUnitSphere * _shakeAmount);
        
        
    }

    public void StartCameraShake()
    {
        dollyAnimator.enabled = false;
        _isShaking = true;
        _startPosition = transform.localPosition;
        _startRotation = transform.localRotation;
        StartCoroutine(StopShaking(_shakeLength));
    }

    IEnumerator StopShaking(float length)
    {
        yield return new WaitForSeconds(length);
        float t = 0.0f;

        currentShakeAmount = _shakeAmount;

        // t runs at twice real time, so the ease from full strength to 0 takes 0.5 s; Lerp reaches
        // exactly 0 once t hits 1, which ends the loop.
        while (_shakeAmount != 0)
        {
           
            _shakeAmount = Mathf.Lerp(currentShakeAmount, 0, t);
            t += Time.deltaTime * 2;
            yield return new WaitForEndOfFrame();
        }
       
        _isShaking = false;
        dollyAnimator.enabled = true;
        StartDustScreen();
        _shakeAmount = _tmpShakeAmount;
        Debug.Log("Stopping Shaking");
        yield return null;
    }

    void StartDustScreen()
    {
        GameManager.instance.dustswiper.SetActive(true);
    }

    /// <summary>
    /// Same as StartCameraShake, but takes the hold length from the caller and keeps it in
    /// _shakeLength for later shakes.
    /// </summary>
    public void InitExplosionSettings(float shakelength)
    {
        _shakeLength = shakelength;
        dollyAnimator.enabled = false;
        _isShaking = true;
        _startPosition = transform.localPosition;
        _startRotation = transform.localRotation;
        StartCoroutine(StopShaking(_shakeLength));
    }

    [ContextMenu("Start Camera Shake without explosion")]
    public void ShakeWithoutExplosion()
    {
        _shakeLength = 1f;
        dollyAnimator.enabled = false;
        _isShaking = true;
        _startPosition = transform.localPosition;
        _startRotation = transform.localRotation;
        GameManager.instance.Vibrate();
        StartCoroutine(StopShakingWithoutDust(_shakeLength));
    }
    
    private IEnumerator StopShakingWithoutDust(float length)
    {
        yield return new WaitForSeconds(length);
        float t = 0.0f;

        currentShakeAmount = _shakeAmount;

        while (_shakeAmount != 0)
        {
           
            _shakeAmount = Mathf.Lerp(currentShakeAmount, 0, t);
            // Here t grows at real time, so the ease-out takes 1 s.
            t += Time.deltaTime ;
            yield return new WaitForEndOfFrame();
        }
       
        _isShaking = false;
        dollyAnimator.enabled = true;
        _shakeAmount = _tmpShakeAmount;
        Debug.Log("Stopping Shaking");
        yield return null;
    }
}
