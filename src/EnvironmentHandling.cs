/*
 * Shows the topic room or the game room background to match GameManager's camera view, with the
 * extra shadows shown only in the topic room layout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnvironmentHandling : MonoBehaviour
{
    public GameObject topicRoomBackground;
    public GameObject gameRoomBackground;
    public GameObject additionalShadows;

    private bool shadows = true;

    // Start is called before the first frame update
    void Start()
    {
   
    }

    [ContextMenu("SetEnvironment")]
    public void SetEnvironmentElements()
    {
        // Topic and Chat get the topic room with shadows, and Turn and Play get the game room
        // without; any other view leaves the objects unchanged.
        if(GameManager.instance.cameraView == GameManager.CameraView.Topic)
        {
            SetElements(true, false, true);
        }
        else if(GameManager.instance.cameraView == GameManager.CameraView.Chat)
        {
            SetElements(true, false, true);
        }
        else if(GameManager.instance.cameraView == GameManager.CameraView.Turn)
        {
            SetElements(false, true, false);
        }
        else if(GameManager.instance.cameraView == GameManager.CameraView.Play)
        {
            SetElements(false, true, false);
        }
    }

    /// <summary>
    /// Switches to the topic room layout 0.1 seconds after starting.
    /// </summary>
    IEnumerator HideGameRoom()
    {
        yield return new WaitForSeconds(0.1f);

        SetElements(true, false, true);
    }

    /// <summary>
    /// The shadows parameter hides the field of the same name, so only the argument is used here.
    /// </summary>
    public void SetElements(bool topic, bool game, bool shadows)
    {
        topicRoomBackground.SetActive(topic);
        gameRoomBackground.SetActive(game);
        additionalShadows.SetActive(shadows);
    }
}
