/*
 * Swings this object's local z rotation between random angles. Each move picks a target between
 * minRotation and maxRotation and blends from the current angle with LerpAngle over moveTime
 * seconds. The frame after the move ends, a new target is picked.
 */
using UnityEngine;

public class NeedleRandomMovement : MonoBehaviour
{
    public float minRotation;
    public float maxRotation;
    public float moveTime = 0.1f;
    float startTime;
    float journeyLength;
    bool tick;
    float targetRotation;
    float originRotaton;

    // Use this for initialization
    void Start()
    {
        startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // tick is false between moves, so this captures a new start time, origin angle and target.
        if (!tick)
        {
            tick = true;
            targetRotation = Random.Range(minRotation, maxRotation);
            startTime = Time.time;
            originRotaton = this.transform.localRotation.eulerAngles.z;
        }

        if (tick)
        {
            float distCovered = (Time.time - startTime);
            // With moveTime 0.1, 0.05 s after the start gives 0.5, i.e. halfway. The first frame
            // past 1 skips the rotation and ends the move, so the next move starts from wherever
            // the needle last stood.
            float fracJourney = distCovered / moveTime;

            if (fracJourney <= 1)
            {
                Vector3 newEulerAngels = new Vector3(0, 0, Mathf.LerpAngle(originRotaton, targetRotation, fracJourney));
                this.transform.localRotation = Quaternion.Euler(newEulerAngels);
            }
            else
            {
                tick = false;
            }
        }
    }
}
