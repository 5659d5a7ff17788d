/*
 * Tracks progress through a timed animation in unscaled time, so it keeps running while
 * Time.timeScale is 0. U is the elapsed fraction clamped to 0..1; for example, a duration of 2
 * with 0.5 s elapsed gives 0.25.
 */
using UnityEngine;
public class AnimTimeTracker
{
    public float T0;
    public float T1;

    public AnimTimeTracker(float duration)
    {
        T0 = Time.unscaledTime;
        T1 = duration+T0;
    }

    public float T
    {
        get
        {
            return Time.unscaledTime;
        }
    }

    public float TransitionTime
    {
        get
        {
            return (Time.unscaledTime - T0);
        }
    }

    public float Duration
    {
        get
        {
            return T1 - T0;
        }
    }

    public float U
    {
        get
        {
            return Mathf.Clamp01((Time.unscaledTime - T0) / (T1 - T0));
        }
    }

}
