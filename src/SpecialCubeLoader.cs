using UnityEngine;

public class SpecialCubeLoader : MonoBehaviour
{
    public int currentShuffle;

    // Use this for initialization
    void Start()
    {
    }

    void Awake()
    {
        currentShuffle = PlayerPrefs.GetInt("shuffle", 0); //Get saved shuffles
    }

    // Update is called once per frame
    void Update()
    {
    }

    [ContextMenu("Increase Shuffle")]
    public void IncreasShuffle()
    {
        // Counter runs 0,1,2,3; the call after 3 shows the special and resets to 0, so every
        // fourth call.
        if (currentShuffle < 3)
        {
            currentShuffle++;
        }
        else
        {
            Debug.Log("Show special");
            currentShuffle = 0;
        }

        // Saved on every call so the count survives restarts.
        PlayerPrefs.SetInt("shuffle", currentShuffle);
    }
}
