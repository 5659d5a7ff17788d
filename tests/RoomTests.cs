/*
 * Checks room navigation and view handling: room commands and swipes, camera set-up per device,
 * fades that pause time, halting and resuming the view, and ambient motion. Room changes run
 * through the dolly animator, whose RoomID and triggers the tests read. They are refused while a
 * cutscene plays and held back until the camera is ready about five seconds after start. The last
 * test tabulates the left and right neighbours of each view on a smartphone set-up.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomTests : SceneTest
{
    Animator Dolly => Scene.Dolly.GetComponent<Animator>();
    static GameManager.CameraView View => GameManager.instance.cameraView;

    void MoveTo(string room)
    {
        Send("NativeBridge GoToRoom " + room);
        // 1.5 s covers one room transition, so one move finishes before the next begins.
        Wait(1.5f);
    }

    [Fact]
    public void GoToRoomWaitsForTheCameraThenMovesAndUnlocksOnceNoCutscenePlays()
    {
        StartScene();
        var gear = Scene.Rooms.rotatingElements[0];
        // Sent right after start, the move waits: at 4.8 s only the start-up reply exists, and by
        // 5.1 s the transition has begun.
        Send("NativeBridge GoToRoom chat");
        Wait(4.8f);
        Assert.Single(Replies);

        Wait(0.3f);
        Assert.Equal(new[] { "Start Room Transition", "Camera moves to room: Chat" }, RepliesSince(1));
        // Chat is RoomID 2 and game is 5, and during the move the gears speed up to the rooms'
        // rotationSpeed.
        Assert.Equal(2, Dolly.GetInteger("RoomID"));
        Assert.Equal(new Vector3(10, 0, 0), GameObject.Find("WoozleGoozle").transform.localPosition);
        Assert.Equal(Scene.Rooms.rotationSpeed, gear.transitionSpeedUp);

        // A cutscene started before GoToRoom topic keeps the camera in chat with roomCanChange
        // false and the gears back at 1; the transition-stop reply comes right after the
        // cutscene's finished reply.
        Send("NativeBridge PlayScene Filler_01", "NativeBridge GoToRoom topic");
        Wait(1.5f);
        Assert.Equal(1f, gear.transitionSpeedUp);
        Assert.Equal(GameManager.CameraView.Chat, View);
        Assert.False(Scene.Rooms.roomCanChange);
        Wait(1.8f);
        Assert.Equal(new[] { "PlayClipFinishedFiller_01", "Stop Room Transition" }, Replies.Skip(Replies.Count - 2));

        MoveTo("game");
        // The ChatToGame trigger shows the move to game starts from chat, so the refused topic
        // request never moved the camera.
        Assert.Contains("ChatToGame", Dolly.triggers);
        Assert.Equal(5, Dolly.GetInteger("RoomID"));
        MoveTo("chat");
        Assert.Contains("GameToChat", Dolly.triggers);
        // The camera reply is second to last because another reply follows it within the wait.
        Assert.Equal("Camera moves to room: Chat", Replies[Replies.Count - 2]);
    }

    [Fact]
    public void PlayGameFromTheGameRoomAndBack()
    {
        StartScene();
        Wait(5f);
        MoveTo("game");

        // playGame replies at once and its transition cutscene finishes within 1.1 s; going back
        // to game plays Transition_OnGame and sets the view to Game.
        Send("NativeBridge GoToRoom playGame");
        Assert.Equal("Camera moves to room: playGame", Replies.Last());
        Assert.Contains("PlayGame", Dolly.triggers);
        Wait(1.1f);
        Assert.Equal("PlayClipFinishedTransition_OnGamePlay", Replies.Last());

        Send("NativeBridge GoToRoom game");
        Assert.Equal("Camera moves to room: game", Replies.Last());
        Wait(1.1f);
        Assert.Equal("PlayClipFinishedTransition_OnGame", Replies.Last());
        Assert.Equal(GameManager.CameraView.Game, View);
    }

    [Fact]
    public void SwipesMoveBetweenRoomsUnlessSwipingIsOff()
    {
        StartScene();
        Wait(5f);
        // A leftward finger movement (x from 1500 to 1100) goes to Chat, and the rightward swipes
        // below step Chat, Topic, Game.
        Send("touch began 1500 950", "touch moved 1200 950", "touch ended 1100 950");
        Wait(1.5f);
        Assert.Equal(GameManager.CameraView.Chat, View);

        // With swiping off, the same gesture leaves the view unchanged.
        Send("NativeBridge SetSwipeInteractivity false", "touch began 500 950", "touch ended 1000 950");
        Wait(1.5f);
        Assert.Equal(GameManager.CameraView.Chat, View);

        Send("NativeBridge SetSwipeInteractivity true", "touch began 500 950", "touch ended 1000 950");
        Wait(1.5f);
        Assert.Equal(GameManager.CameraView.Topic, View);
        Send("touch began 500 950", "touch ended 1000 950");
        Wait(1.5f);
        Assert.Equal(GameManager.CameraView.Game, View);
    }

    [Fact]
    public void SettingTheResolutionSetsUpTheTabletCamera()
    {
        StartScene();
        var controller = GameObject.Find("CameraControllerInitializer").GetComponent<CameraControllerInitializer>();

        // Starting with the default device sets up the tablet layout at 1920 by 1080 and 200 ppi,
        // places tubes and cables at the tablet positions, loads the tablet controller and stores
        // Tablet.
        Send("NativeBridge Starting");
        Wait(1.1f);

        Assert.Contains("Set Camera Controller: width 1920 heigth 1080 ppi 200", Replies);
        Assert.Equal(controller.tubesTablet, GameObject.Find("Tubes").transform.position);
        Assert.Equal(controller.cablesTopicTablet, GameObject.Find("TopicCables").transform.localPosition);
        Assert.Equal(controller.cablesChatTablet, GameObject.Find("ChatCables").transform.localPosition);
        Assert.Same(Resources.Load("Animation/CameraControllerTablet"), Dolly.runtimeAnimatorController);
        Assert.Equal("Tablet", PlayerPrefs.GetString("Device"));
        Assert.True(GameManager.instance.cameraInitialized);

        // With the initializer destroyed, a second Starting does not set the camera up again, so
        // only one such reply exists.
        Object.Destroy(controller.gameObject);
        Send("NativeBridge Starting");
        Wait(1.1f);
        Assert.Single(Replies, r => r.StartsWith("Set Camera Controller"));
    }

    [Fact]
    public void FadesCoverAndPauseTheViewThenResumeAndUncoverItEachTimeOverTheFadeLength()
    {
        StartScene();
        Image overlay = GameObject.Find("FadeOverlay").GetComponent<Image>();
        // The fade colour is passed as slash-separated RGB.
        Send("NativeBridge SetFadeColor 0.5/0.5/0.5");

        // Two rounds check that fades still work after a full cycle.
        for (int round = 0; round < 2; round++)
        {
            Send("NativeBridge CameraFadeOut");
            // Fading out takes about 2 s, with alpha near half at 1 s and full colour at 2.1 s;
            // time runs during the fade and is paused (timeScale 0) once the view is covered.
            Wait(1f);
            Assert.InRange(overlay.color.a, 0.4f, 0.6f);
            Assert.Equal(1f, Time.timeScale);
            Wait(1.1f);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), overlay.color);
            Assert.Equal(0f, Time.timeScale);

            // Fading in restores time at once, then uncovers the view over the same length down to
            // alpha 0.
            Send("NativeBridge CameraFadeIn");
            Assert.Equal(1f, Time.timeScale);
            Wait(1f);
            Assert.InRange(overlay.color.a, 0.4f, 0.6f);
            Wait(1.1f);
            Assert.Equal(0f, overlay.color.a);
        }
    }

    [Fact]
    public void StopUnityViewHaltsCutscenesAndTimedStepsUntilResumed()
    {
        StartScene();
        Send("NativeBridge PlayScene Filler_01", "NativeBridge Starting");
        Wait(0.5f);
        // Halted at 0.5 s, nothing new is replied over 5 s, the Starting steps don't advance and
        // the cutscene stays at 0.5 s.
        Send("NativeBridge StopUnityView");
        Wait(5f);
        Assert.Equal(new[] { "UnitySceneLoaded", "Application started in Starting Mode" }, Replies);
        Assert.Equal(0.5f, CutsceneResourceManager.instance.activeCutscene.currentTime, 2);

        // After resuming, the cutscene's remaining time of about 2.5 s runs out within 2.6 s, and
        // the Starting sequence also completes.
        Send("NativeBridge ResumeUnityView");
        Wait(2.6f);
        Assert.Equal("PlayClipFinishedFiller_01", Replies.Last());
        Assert.Contains("Starting finished", Replies);
    }

    [Fact]
    public void TheSceneMovesByItselfAndShowsTheBackgroundOfTheView()
    {
        StartScene();
        Transform gear = Scene.Rooms.rotatingElements[0].transform, needle = GameObject.Find("Needle").transform;
        Quaternion gearBefore = gear.localRotation, needleBefore = needle.localRotation;
        // With no command sent, the first rotating element and the needle have both turned after
        // 0.5 s.
        Wait(0.5f);
        Assert.NotEqual(gearBefore.eulerAngles, gear.localRotation.eulerAngles);
        Assert.NotEqual(needleBefore.eulerAngles, needle.localRotation.eulerAngles);

        var environment = GameObject.Find("EnvironmentHandling").GetComponent<EnvironmentHandling>();
        // The default view shows the topic background; the Play view shows the game background,
        // hides the topic background and turns extra shadows off.
        Send("EnvironmentHandling SetEnvironmentElements");
        Assert.True(environment.topicRoomBackground.activeSelf);
        Assert.False(environment.gameRoomBackground.activeSelf);
        GameManager.instance.cameraView = GameManager.CameraView.Play;
        Send("EnvironmentHandling SetEnvironmentElements");
        Assert.False(environment.topicRoomBackground.activeSelf);
        Assert.True(environment.gameRoomBackground.activeSelf);
        Assert.False(environment.additionalShadows.activeSelf);
    }

    [Fact]
    public void RoomRules()
    {
        // With the device preset to Smartphone, the camera is already initialized at start;
        // Starting then applies the smartphone positions and controller and keeps the preference.
        StartScene(scene => PlayerPrefs.SetString("Device", "Smartphone"));
        var controller = GameObject.Find("CameraControllerInitializer").GetComponent<CameraControllerInitializer>();
        Assert.True(GameManager.instance.cameraInitialized);
        Send("NativeBridge Starting");
        Wait(1.1f);
        Assert.Equal(controller.tubesSmartphone, GameObject.Find("Tubes").transform.position);
        Assert.Same(Resources.Load("Animation/CameraControllerSmartphone"), Dolly.runtimeAnimatorController);
        Assert.Equal("Smartphone", PlayerPrefs.GetString("Device"));

        var rooms = Scene.Rooms;
        // Each row is (starting view, view after going left, view after going right): Game cannot
        // go further left, Chat cannot go further right, and Play stays put both ways.
        var expected = new (GameManager.CameraView from, GameManager.CameraView left, GameManager.CameraView right)[]
        {
            (GameManager.CameraView.Game, GameManager.CameraView.Game, GameManager.CameraView.Topic),
            (GameManager.CameraView.Topic, GameManager.CameraView.Game, GameManager.CameraView.Chat),
            (GameManager.CameraView.Chat, GameManager.CameraView.Topic, GameManager.CameraView.Chat),
            (GameManager.CameraView.Play, GameManager.CameraView.Play, GameManager.CameraView.Play),
        };
        foreach (var (from, left, right) in expected)
        {
            // The view is reset before each call so both directions start from the same room, and
            // each move gets 1.5 s to finish before the next.
            GameManager.instance.cameraView = from;
            rooms.GoToLeftRoom();
            Assert.Equal(left, View);
            Wait(1.5f);
            GameManager.instance.cameraView = from;
            rooms.GoToRightRoom();
            Assert.Equal(right, View);
            Wait(1.5f);
        }
    }
}
