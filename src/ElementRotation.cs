/*
 * Spins its object around its local Y axis every frame, with Right turning in the negative
 * direction.
 */
using UnityEngine;

public class ElementRotation : MonoBehaviour
{
    public enum RotationAxis
    {
        Left,
        Right
    }

    public RotationAxis rotationAxis;

    [Range(0f, 100f)]
    public float speedValue = 30f;

    [HideInInspector]
    public float transitionSpeedUp = 1f;

    private void Start()
    {
    }

    private void Update()
    {
        // Degrees for this frame; for example, speed 30 and speed-up 1 at 60 fps give 0.5 degrees.
        float degrees = Time.deltaTime * speedValue * transitionSpeedUp;
        if (rotationAxis == RotationAxis.Right)
        {
            transform.Rotate(new Vector3(0f, -degrees));
        }
        else
        {
            transform.Rotate(new Vector3(0f, degrees));
        }
    }
}
