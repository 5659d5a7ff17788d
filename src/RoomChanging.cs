/*
 * Moves the camera between the Game, Topic, Chat and Play views by setting parameters on the
 * camera Animator, and reports each step to the host. The view in GameManager.instance.cameraView
 * is shared state: it decides which moves are allowed and is updated as soon as a move starts.
 * roomCanChange locks out further moves. MoveRoom clears it through StartRoomTransition, and only
 * EndRoomMessage sets it back, started from EndRoomTransition, which this class does not call
 * itself. NativeBridge also polls this lock before starting a cutscene sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomChanging : MonoBehaviour
{
    public Animator _cameraAnimator;
    /// <summary>
    /// Hashing the parameter names once lets the animator calls skip a string lookup each time.
    /// </summary>
    private static readonly int roomID = Animator.StringToHash("RoomID");
    private static readonly int gameToChat = Animator.StringToHash("GameToChat");
    private static readonly int chatToGame = Animator.StringToHash("ChatToGame");
    private static readonly int playGame = Animator.StringToHash("PlayGame");
    private static readonly int backToGame = Animator.StringToHash("BackToGame");
    private static readonly int playToTopic = Animator.StringToHash("PlayToTopics");
    public WoozlePositionSwitcher woozlePositionSwitcher;
    public List<ElementRotation> rotatingElements;
    private const string TOPIC = "topic";
    private const string GAME = "game";
    private const string CHAT = "chat";
    private const string PLAY = "playGame";
    private const string CAMERA_MOVES = "Camera moves to room: ";
    private const string STOP_TRANSITION = "Stop Room Transition";
    private const string START_TRANSITION = "Start Room Transition";
    private const string GAME_TRANSITION = "PlayClipFinishedTransition_OnGamePlay";
    public MeshRenderer gameroombackground;
    public TopicsManager topicsManager;
    public float rotationSpeed = 20;
    /// <summary>
    /// Cleared by StartRoomTransition, and restored only after EndRoomTransition's waiting is done.
    /// </summary>
    public bool roomCanChange = true;

    // Use this for initialization
    void Awake()
    {
        InitElements();
    }

    void InitElements()
    {
        if (_cameraAnimator == null)
        {
            _cameraAnimator = this.GetComponent<Animator>();
        }
    }

    public void GoToRoom(string id)
    {
        // A locked request is dropped. Before the camera is initialized, the request is retried
        // later through DelayedCameraMove. Unknown ids match no case and do nothing.
        if (roomCanChange && GameManager.instance.cameraInitialized)
        {
            switch (id)
            {
                case TOPIC:
                    if (GameManager.instance.cameraView != GameManager.CameraView.Topic)
                    {
                        // Room index 1 is Topic; elsewhere 0 is Game, 2 is Chat, and 5 is used
                        // together with a trigger for moves between Game and Chat.
                        MoveRoom(1, id, GameManager.CameraView.Topic, true);
                    }
                    break;
                case CHAT:
                    if (GameManager.instance.cameraView != GameManager.CameraView.Chat)
                    {
                        if (GameManager.instance.cameraView == GameManager.CameraView.Topic)
                        {
                            MoveRoom(2, id, GameManager.CameraView.Chat, true);
                        }
                        else if (GameManager.instance.cameraView == GameManager.CameraView.Game)
                        {
                            _cameraAnimator.SetTrigger(gameToChat);
                            MoveRoom(5, id, GameManager.CameraView.Chat, true);
                        }
                    }
                    break;
                case GAME:
                    if (GameManager.instance.cameraView == GameManager.CameraView.Chat)
                    {
                        _cameraAnimator.SetTrigger(chatToGame);
                        MoveRoom(5, id, GameManager.CameraView.Game, false);
                    }
                    else if (GameManager.instance.cameraView == GameManager.CameraView.Topic)
                    {
                        MoveRoom(0, id, GameManager.CameraView.Game, false);
                    }
                    else if (GameManager.instance.cameraView == GameManager.CameraView.Play)
                    {
                        // Moving from Play back to Game uses only an animator trigger, with no
                        // MoveRoom call, so roomCanChange is not cleared and no transition sound
                        // plays.
                        _cameraAnimator.SetTrigger(backToGame);
                        GameManager.instance.cameraView = GameManager.CameraView.Game;
                        StartCoroutine(DelayedTransitionMessageGame(1.0f, id));
                    }
                    break;
                case PLAY:
                    if (roomCanChange && GameManager.instance.cameraView == GameManager.CameraView.Game)
                    {
                        // Game to Play is likewise trigger-only; that move has no room index.
                        _cameraAnimator.SetTrigger(playGame);
                        GameManager.instance.cameraView = GameManager.CameraView.Play;
                        StartCoroutine(DelayedTransitionMessagePlay(1.0f, id));
                    }
                    break;
            }
        }
        else if (roomCanChange && !GameManager.instance.cameraInitialized)
        {
            StartCoroutine(DelayedCameraMove(id));
        }
    }

    /// <summary>
    /// Once the camera is ready, GoToRoom runs again and re-checks roomCanChange at that moment, so
    /// the request can still be dropped.
    /// </summary>
    IEnumerator DelayedCameraMove(string id)
    {
        while (!GameManager.instance.cameraInitialized)
        {
            Debug.Log("Wait");
            yield return new WaitForEndOfFrame();
        }
        GoToRoom(id);
        yield return null;
    }

    /// <summary>
    /// Reports the start of the move, waits the given time, resets the gears when the id is
    /// "playGame", then reports that the clip finished.
    /// </summary>
    IEnumerator DelayedTransitionMessagePlay(float time, string id)
    {
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(CAMERA_MOVES + id);
            Debug.Log(CAMERA_MOVES + id);
        }
        catch (System.Exception)
        {
        }
        yield return new WaitForSeconds(time);
        if (string.Equals(id, PLAY))
        {
            ResetGearRotation();
        }
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(GAME_TRANSITION);
            Debug.Log(GAME_TRANSITION);
        }
        catch (System.Exception)
        {
        }
    }

    IEnumerator DelayedTransitionMessageGame(float time, string id)
    {
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(CAMERA_MOVES + id);
            Debug.Log(CAMERA_MOVES + id);
        }
        catch (System.Exception)
        {
        }
        yield return new WaitForSeconds(time);
        try
        {
            UnityMessageManager.Instance.SendMessageToRN("PlayClipFinishedTransition_OnGame");
            Debug.Log("PlayClipFinishedTransition_OnGame");
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// The game room background is enabled when Game is the target, so it is visible during the
    /// move.
    /// </summary>
    public void StartRoomTransition(string targetRoom)
    {
        roomCanChange = false;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(START_TRANSITION);
            Debug.Log(START_TRANSITION);
        }
        catch (System.Exception)
        {
        }
        AudioManager.instance.RoomTransition();
        if (string.Equals(targetRoom, GAME))
        {
            gameroombackground.enabled = true;
        }

        // A special cube that is showing is reverted at the start of every room move.
        if (topicsManager.showSpecial)
        {
            topicsManager.RevertSpecialCube();
        }
    }

    public void EndRoomTransition()
    {
        StartCoroutine(EndRoomMessage());
        // By the time this runs, MoveRoom has already set the new view, so the background is
        // hidden only after arriving in Topic.
        if (string.Equals(GameManager.instance.cameraView.ToString(), "Topic"))
        {
            gameroombackground.enabled = false;
        }
    }

    /// <summary>
    /// The lock is released only after any active cutscene ends plus a further 0.25 s.
    /// </summary>
    IEnumerator EndRoomMessage()
    {
        while (CutsceneResourceManager.instance.activeCutscene.isActive)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.25f);
        roomCanChange = true;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(STOP_TRANSITION);
            Debug.Log(STOP_TRANSITION);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Left goes Chat to Topic and Topic to Game; Game and Play have no left room.
    /// </summary>
    public void GoToLeftRoom()
    {
        if (roomCanChange)
        {
            switch (GameManager.instance.cameraView)
            {
                case GameManager.CameraView.Game:
                    break;
                case GameManager.CameraView.Topic:
                    MoveRoom(0, GAME, GameManager.CameraView.Game, false);
                    break;
                case GameManager.CameraView.Chat:
                    MoveRoom(1, TOPIC, GameManager.CameraView.Topic, true);
                    break;
                case GameManager.CameraView.Play:
                    break;
            }
        }
    }

    /// <summary>
    /// Right goes Game to Topic and Topic to Chat; Chat and Play have no right room.
    /// </summary>
    public void GoToRightRoom()
    {
        if (roomCanChange)
        {
            switch (GameManager.instance.cameraView)
            {
                case GameManager.CameraView.Chat:
                    Debug.Log("No right room");
                    break;
                case GameManager.CameraView.Topic:
                    MoveRoom(2, CHAT, GameManager.CameraView.Chat, true);
                    break;
                case GameManager.CameraView.Game:
                    MoveRoom(1, TOPIC, GameManager.CameraView.Topic, true);
                    break;
                case GameManager.CameraView.Play:
                    break;
            }
        }
    }

    /// <summary>
    /// The room is locked before the animator parameter changes. cameraView is updated before the
    /// message, so the host receives the new view, e.g. "Camera moves to room: Chat". Random
    /// cutscenes are enabled only when randomCutscene is true, which the callers pass for Topic and
    /// Chat.
    /// </summary>
    public void MoveRoom(int room, string view, GameManager.CameraView camView, bool randomCutscene)
    {
        StartRoomTransition(view);
        _cameraAnimator.SetInteger(roomID, room);
        woozlePositionSwitcher.WoozleTransition(view);
        GameManager.instance.cameraView = camView;
        StartCoroutine(ChangeGearRotationSpeed());
        CutsceneResourceManager.instance.AutomaticRandomCutscene = randomCutscene;
        try
        {
            UnityMessageManager.Instance.SendMessageToRN(CAMERA_MOVES + GameManager.instance.cameraView);
        }
        catch (System.Exception)
        {
        }
    }

    public void ResetGearRotation()
    {
        foreach (ElementRotation rotatingElement in rotatingElements)
        {
            // The component is disabled while its angles are set and re-enabled afterwards, so a
            // fresh rotation starts from the upright 90-degree pose.
            rotatingElement.enabled = false;
            rotatingElement.transform.eulerAngles = new Vector3(90, 0, 0);
            rotatingElement.enabled = true;
        }
    }

    /// <summary>
    /// Gears spin at rotationSpeed (20 by default) for one second, then return to a speed-up of
    /// 1.0. Overlapping moves can end a previous speed-up early.
    /// </summary>
    IEnumerator ChangeGearRotationSpeed()
    {
        foreach (ElementRotation rotatingElement in rotatingElements)
        {
            rotatingElement.transitionSpeedUp = rotationSpeed;
        }
        yield return new WaitForSeconds(1.0f);
        foreach (ElementRotation rotatingElement in rotatingElements)
        {
            rotatingElement.transitionSpeedUp = 1.0f;
        }
    }

    /// <summary>
    /// Stops every gear's rotation; nothing in this class re-enables them except ResetGearRotation.
    /// </summary>
    [ContextMenu("Disable Gear")]
    public void DisableGearRotation()
    {
        foreach (ElementRotation rotatingElement in rotatingElements)
        {
            rotatingElement.enabled = false;
        }
    }

}
