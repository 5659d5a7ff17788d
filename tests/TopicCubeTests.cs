/*
 * Drives the topic cubes through NativeBridge commands and simulated touches, advancing the engine
 * clock with Wait so that each assertion falls at a chosen moment of an animation. Each Topic icon
 * is a PNG whose height depends on its id, so when a plane's image bytes equal a stored icon file,
 * that plane shows that topic. Planes and cubes are indexed 0 to 3 in the order the tube list
 * gives its topics. Most tests start from ShowCubes, and several record a reply, log or counter
 * value first so that only what follows is checked.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TopicCubeTests : SceneTest
{
    /// <summary>Loads six topics and puts t1, t2 (new), t3 and t4 on the cubes, which are then in place.</summary>
    void ShowCubes()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4"), Topic("t5"), Topic("t6"));
        // t2 is flagged new, so cube 1 is the one expected to be highlighted.
        Send("NativeBridge SetNextTopicsTube " + List(Topic("t1"), Topic("t2", isNew: true), Topic("t3"), Topic("t4")));
        // The first-tube test finds the favorite cube appearing after 0.1 + 0.6 + 0.4 + 2.6 = 3.7
        // s, so 4 s covers the whole entry sequence.
        Wait(4f);
    }

    static TopicCubeManager Cubes => TopicCubeManager.instance;
    static Texture2D PlaneTexture(int plane) => (Texture2D)Cubes._topicPlanesRenderer[plane].material.mainTexture;
    /// <summary>
    /// The bytes are compared against the files under the icons folder, not against the source
    /// PNGs.
    /// </summary>
    byte[] PlaneIcon(int plane) => PlaneTexture(plane).imageBytes;
    static Color CubeColor(int cube) => Cubes._topicCubes[cube].GetComponent<Renderer>().material.GetColor(Shader.PropertyToID("Color_9BA67207"));
    /// <summary>
    /// A cube counts as highlighted when its child named Highlight has its MeshRenderer enabled.
    /// </summary>
    static bool Highlighted(int cube) => Cubes._topicCubes[cube].transform.Find("Highlight").GetComponent<MeshRenderer>().enabled;

    [Fact]
    public void FirstTubeBuildsTheCubesWhichAppearWithTheirIconsThenTheFavoriteCube()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4"));
        var favorite = GameObject.Find("FavoriteCube").GetComponent<Animator>();

        Send("NativeBridge SetNextTopicsTube " + List(Topic("t1"), Topic("t2", isNew: true), Topic("t3"), Topic("t4")));
        // At 0.1 s the tube is visible and the cubes are parented under the manager, but cube 0 is
        // still hidden.
        Wait(0.1f);
        Assert.True(GameObject.Find("Tube_1").GetComponent<MeshRenderer>().enabled);
        Assert.Equal(Cubes.transform, Cubes.incomingCubes.transform.parent);
        Assert.False(Cubes._topicCubes[0].GetComponent<MeshRenderer>().enabled);

        // By 0.7 s every plane carries its topic's stored icon, and only the new topic's cube is
        // highlighted and tinted highlightColor.
        Wait(0.6f);
        Assert.Equal(new[] { "t1", "t2", "t3", "t4" }.Select(id => File.ReadAllBytes(Icon(id))), Enumerable.Range(0, 4).Select(PlaneIcon));
        Assert.True(Highlighted(1));
        Assert.False(Highlighted(0));
        Assert.Equal((Color)Cubes.highlightColor, CubeColor(1));

        // By 1.1 s all cubes are visible and the cube group has been told to Appear, while the
        // favorite cube has not.
        Wait(0.4f);
        Assert.All(Cubes._topicCubes, c => Assert.True(c.GetComponent<MeshRenderer>().enabled));
        Assert.Contains("Appear", Cubes.incomingCubes.GetComponent<Animator>().triggers);
        Assert.DoesNotContain("Appear", favorite.triggers);

        Wait(2.6f);
        Assert.Contains("Appear", favorite.triggers);
    }

    [Fact]
    public void LaterTubesThrowTheCubesAndBringTheNewIconsSkippingUnknownTopics()
    {
        ShowCubes();
        // The log count is taken here so that the check for exceptions only looks at lines written
        // after the throw.
        int logged = Logs.Count;

        // "unknown" gets a source PNG but was never loaded, so it is not in the topic list; the
        // test expects it to be dropped and the other three to move onto planes 0 to 2.
        Send("NativeBridge SetNextTopicsTube " + List(Topic("unknown"), Topic("t5"), Topic("t6", isNew: true), Topic("t1")));
        // The throwing cutscene is already active when Send returns, before any time passes.
        Assert.Equal("Transition_Throwing", CutsceneResourceManager.instance.activeCutscene.name);
        Wait(1.1f);
        Assert.Contains("Disappear", Cubes.incomingCubes.GetComponent<Animator>().triggers);
        Wait(0.5f);

        Assert.Equal(new[] { "t5", "t6", "t1" }.Select(id => File.ReadAllBytes(Icon(id))), Enumerable.Range(0, 3).Select(PlaneIcon));
        Assert.DoesNotContain(Logs.Skip(logged), l => l.Contains("Exception"));
        // t6 is new and lands at index 1, so cube 1 is highlighted and cube 2, which holds t1, is
        // not.
        Assert.True(Highlighted(1));
        Assert.False(Highlighted(2));
    }

    [Fact]
    public void ShuffleChangesThePlanesOneAfterAnother()
    {
        ShowCubes();
        // The vibration count is read first so the shuffle must add to it.
        int vibrations = Handheld.vibrations;

        Send("NativeBridge SetNextTopicsShuffle " + List(Topic("t5"), Topic("t6"), Topic("t1"), Topic("t2")));
        // Cube 0 has played its particles once at 0.2 s and cube 3 not yet, while plane 0 still
        // shows t1.
        Wait(0.2f);
        Assert.Equal(1, Cubes._topicCubes[0].GetComponent<CubeAnimationHelper>().Particles.plays);
        Assert.Equal(0, Cubes._topicCubes[3].GetComponent<CubeAnimationHelper>().Particles.plays);
        Assert.Equal(File.ReadAllBytes(Icon("t1")), PlaneIcon(0));
        // At 0.4 s plane 0 has switched to t5 and plane 3 still shows t4; only by 1.0 s does plane
        // 3 show t2, so the planes change one after another.
        Wait(0.2f);
        Assert.Equal(File.ReadAllBytes(Icon("t5")), PlaneIcon(0));
        Assert.Equal(File.ReadAllBytes(Icon("t4")), PlaneIcon(3));
        Wait(0.6f);

        Assert.Equal(File.ReadAllBytes(Icon("t2")), PlaneIcon(3));
        Assert.Contains("New topics loaded", Logs);
        Assert.True(Handheld.vibrations > vibrations);
    }

    [Fact]
    public void VideoChangesThePlanesAtOnce()
    {
        ShowCubes();

        Send("NativeBridge SetNextTopicsVideo " + List(Topic("t5"), Topic("t6"), Topic("t1"), Topic("t2")));

        // No Wait comes before this check: the video command sets every plane while it runs.
        Assert.Equal(new[] { "t5", "t6", "t1", "t2" }.Select(id => File.ReadAllBytes(Icon(id))), Enumerable.Range(0, 4).Select(PlaneIcon));
    }

    [Fact]
    public void TopicSelectedTapsItsCubeAndRepliesAfterTheTap()
    {
        ShowCubes();

        Send("NativeBridge TopicSelected t2");
        // The tap trigger is set while Send runs, before the clock moves.
        Assert.Contains("TapCube2", Cubes.incomingCubes.GetComponent<Animator>().triggers);
        Wait(0.6f);
        // At 0.6 s the highlight is gone but no reply has been sent; it arrives by 0.8 s.
        Assert.DoesNotContain("t2 topic selected", Replies);
        Assert.False(Highlighted(1));
        Wait(0.2f);
        Assert.Equal("t2 topic selected", Replies.Last());

        // A plain "message" line with a topic id selects that topic like TopicSelected does.
        Send("message t3");
        Wait(0.8f);
        Assert.Equal("t3 topic selected", Replies.Last());
        Assert.StartsWith("{", Scene.Topics.jsonAllTopics);

        // An id that is not in the list gets its reply at once, with no wait.
        Send("NativeBridge TopicSelected t9");
        Assert.Equal("t9 topic not found", Replies.Last());
    }

    [Fact]
    public void ATapOnACubeChoosesItsTopic()
    {
        ShowCubes();

        // Screen point (480, 400) lands on the cube holding t3; CubeRules uses the same point and
        // expects no reply when the touch ends 120 px lower.
        Send("touch began 480 400", "touch ended 480 400");
        Wait(1f);

        Assert.Equal("t3 topic selected", Replies.Last());
    }

    [Fact]
    public void TheFavoriteCubeIsReportedByCommandOrTapAndTheLastTopicOnRequest()
    {
        ShowCubes();
        Send("NativeBridge TopicSelected t4");
        Wait(1f);

        Send("NativeBridge FavoriteCubeSelected");
        // The favorite reply is not there at 0.25 s and is there by 0.35 s.
        Wait(0.25f);
        Assert.NotEqual("FavoriteCube selected", Replies.Last());
        Wait(0.1f);
        Assert.Equal("FavoriteCube selected", Replies.Last());

        // A tap at (1700, 800) reports the favorite cube a second time.
        Send("touch began 1700 800", "touch ended 1700 800");
        Wait(0.5f);
        Assert.Equal(2, Replies.Count(r => r == "FavoriteCube selected"));

        // The reply comes back at once and names t4, the topic selected earlier in this test.
        Send("NativeBridge GetLastSelectedTopic");
        Assert.Equal("t4", Replies.Last());
    }

    [Fact]
    public void TubesWithoutJsonReplyThatItCouldNotBeHandled()
    {
        ShowCubes();
        int replies = Replies.Count;
        // Each of the three list commands sent without JSON gets the same reply, and the topic
        // selection that follows still works.
        Send("NativeBridge SetNextTopicsTube", "NativeBridge SetNextTopicsShuffle", "NativeBridge SetNextTopicsVideo", "NativeBridge TopicSelected t1");
        Wait(1f);
        Assert.Equal(new[] { "Json couldn't be handled", "Json couldn't be handled", "Json couldn't be handled", "t1 topic selected" }, RepliesSince(replies));
        // currentShuffle stays 0, so the failed commands did not advance it.
        Assert.Equal(0, Scene.Topics.currentShuffle);
    }

    [Fact]
    public void SpecialCubesActThenTurnBackToTheirTopic()
    {
        // Each pass builds a new scene with ShowCubes and ends with Dispose, which deletes the
        // data folder and restores the log sink, so the next pass writes its icons again.
        foreach (string special in new[] { "explosion", "singen", "spielen", "uberraschung", "witz" })
        {
            ShowCubes();
            // At 3 the next video round is expected to show a special cube; CubeRules shows
            // showSpecial turning true on every fourth increase.
            Scene.Topics.currentShuffle = 3;
            int kind = System.Array.IndexOf(new[] { "explosion", "singen", "spielen", "uberraschung", "witz" }, special);
            // The search finds a seed whose first two draws pick cube index 2 from Range(0, 4) and
            // this special's index from Range(0, 5); this depends on the scene drawing those two
            // values in that order.
            int seed = Enumerable.Range(0, 10000).First(s =>
            {
                UnityEngine.Random.InitState(s);
                return UnityEngine.Random.Range(0, 4) == 2 && UnityEngine.Random.Range(0, 5) == kind;
            });
            UnityEngine.Random.InitState(seed);
            Send("NativeBridge SetNextTopicsVideo " + List(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4")));
            // Plane 2, which belongs to t3, shows the special texture from Resources instead of
            // t3's icon.
            Assert.Equal(Resources.Load<Texture2D>("Textures/" + special), PlaneTexture(2));

            Send("NativeBridge TopicSelected t3");
            Wait(1.5f);

            switch (special)
            {
                case "explosion":
                    Assert.Equal("Action_Explosion", CutsceneResourceManager.instance.activeCutscene.name);
                    break;
                case "singen":
                    Assert.Contains("SongRandom", Replies);
                    break;
                case "witz":
                    Assert.Contains("JokeRandom", Replies);
                    break;
                case "spielen":
                    Assert.Contains("Camera moves to room: Game", Replies);
                    break;
                case "uberraschung":
                    Assert.Equal("t3 topic selected", Replies.Last());
                    break;
            }
            // For every special except uberraschung, the plane returns to t3's icon and no
            // ordinary selection reply is sent; uberraschung ends in the usual selection reply
            // instead.
            if (special != "uberraschung") Assert.Equal(File.ReadAllBytes(Icon("t3")), PlaneIcon(2));
            if (special != "uberraschung") Assert.DoesNotContain("t3 topic selected", Replies);
            // The touched-special flag has to be cleared again after the action has run.
            Assert.False(Scene.Bridge.boxClick.specialCubeTouched);
            Dispose();
        }
    }

    [Fact]
    public void CubeRules()
    {
        ShowCubes();
        // The names follow the topic order: C1_Cube_4 holds t1, C1_Cube_3 holds t2, C1_Cube_1
        // holds t3 and C1_Cube_2 holds t4.
        string[] names = { "C1_Cube_4", "C1_Cube_3", "C1_Cube_1", "C1_Cube_2" };
        for (int index = 0; index < 4; index++)
        {
            Vector3 at = GameObject.Find(names[index]).transform.position;
            Send($"touch began {at.x} {at.y}", $"touch ended {at.x} {at.y}");
            Wait(1f);
            Assert.Equal($"t{index + 1} topic selected", Replies.Last());
        }

        int replies = Replies.Count;
        // The touch moves 120 px between begin and end, so it is not a tap: no reply comes, and
        // the touch state shows no started topic.
        Send("touch began 480 400", "touch ended 480 520");
        Wait(1f);
        Assert.Equal(replies, Replies.Count);
        Assert.Equal(5, Scene.Bridge.boxClick.touchedCube);
        Assert.False(Scene.Bridge.boxClick.startTopic);

        // Starting from 0, eight increases are expected to give showSpecial true only on the 4th
        // and 8th.
        Scene.Topics.currentShuffle = 0;
        var shown = Enumerable.Range(0, 8).Select(_ =>
        {
            Scene.Topics.IncreasShuffle();
            return Scene.Topics.showSpecial;
        });
        Assert.Equal(new[] { false, false, false, true, false, false, false, true }, shown.ToArray());
        Assert.Equal(0, PlayerPrefs.GetInt("shuffle"));
    }
}
