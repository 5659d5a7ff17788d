using UnityEngine;

/// <summary>
/// Has no behaviour; it can sit on an object as a marker component.
/// </summary>
public class CubeRefresh : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
