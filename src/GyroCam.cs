/*
 * Switches the camera between its Animator and the device gyroscope, turning one on and the other
 * off. DelayedGyro turns the gyroscope on and sets gyroInit, which ResetGyro and SetGyro require
 * before they act. EnableGyro and DisableGyro only flip useGyro and the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GyroCam : MonoBehaviour
{
    private Animator camAnimator;

    [Header("Intensitiy of Gyro Influence where 0 is strong and 10 is very low/almost none")]
    [Range(0, 10)]
    public float gyroIntensity;
    private float gyroInfluence;
    public bool useGyro = false;
    public bool gyroInit = false;

    private float _initialYAngle = 0f;

    private Transform _rawGyroRotation;

    private float _appliedGyroYAngle = 0f;

    private float x;
    private float y;

    // Start is called before the first frame update
    void Start()
    {
        // EnableGyro and DisableGyro use the animator before any gyro set-up has run.
        camAnimator = GetComponent<Animator>();
    }

    private IEnumerator DelayedGyro()
    {
        Input.gyro.enabled = true;
        camAnimator = GetComponent<Animator>();
        // For example, an intensity of 2 gives an influence of 10.
        gyroInfluence = gyroIntensity * 5f;
        gyroInit = true;
        Debug.Log("Gyro setup");

        yield return null;
    }

    public void InitGyro()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    [ContextMenu("ResetGyro")]
    public void ResetGyro()
    {
        // Does nothing until DelayedGyro has run.
        if (gyroInit)
            StartCoroutine(GyroReset());
    }

    public void SetGyro(bool value)
    {
        // Calls made before setup are ignored.
        if (gyroInit)
        {
            Input.gyro.enabled = value;
            camAnimator.enabled = !value;
        }
    }

    /// <summary>
    /// Gives the animator half a second with the gyroscope off before control returns to the
    /// gyroscope.
    /// </summary>
    private IEnumerator GyroReset()
    {
        Input.gyro.enabled = false;
        camAnimator.enabled = true;
        yield return new WaitForSeconds(0.5f);
        camAnimator.enabled = false;
        Input.gyro.enabled = true;
    }

    [ContextMenu("Enable Gyro")]
    public void EnableGyro()
    {
        camAnimator.enabled = false;
        useGyro = true;
    }

    [ContextMenu("Disable Gyro")]
    public void DisableGyro()
    {
        useGyro = false;
        // Leaves the gyroscope itself as it was; only the flag and the animator change.
        camAnimator.enabled = true;
    }
}
