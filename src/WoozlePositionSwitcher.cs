using UnityEngine;

/// <summary>
/// Puts the character at the position held for the room the camera moves to.
/// </summary>
public class WoozlePositionSwitcher : MonoBehaviour
{
    public Transform woozle;
    public Vector3 topicPosition;
    public Vector3 gamePosition;
    public Vector3 chatPosition;

    private const string TOPIC = "topic";
    private const string GAME = "game";
    private const string CHAT = "chat";

    public void WoozleTransition(string view)
    {
        switch (view)
        {
            case TOPIC:
                woozle.localPosition = topicPosition;
                break;
            case GAME:
                woozle.localPosition = gamePosition;
                break;
            case CHAT:
                woozle.localPosition = chatPosition;
                break;
        }
    }
}
