/*
 * Checks cutscene playback through the bridge commands: single scenes, random picks from named
 * lists, sequences, stopping, automatic follow-up cutscenes, loading from asset bundles on disk,
 * mic interruption and timed overlay elements. Each test reads the resource manager's active
 * cutscene and the ordered replies, and the exact reply strings, letter case included, are what
 * the assertions hold to. Filler cutscenes last about three seconds, and most waits are set around
 * that. The last test covers the return codes of list loading and the guards that refuse a second
 * sequence while one plays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CutsceneTests : SceneTest
{
    /// <summary>
    /// The cutscene the resource manager currently holds, which may already be stopped, so tests
    /// check isActive separately.
    /// </summary>
    static Slate.Cutscene Active => CutsceneResourceManager.instance.activeCutscene;

    [Fact]
    public void PlaySceneRepliesAtTheCutscenesEnd()
    {
        StartScene();
        Send("NativeBridge PlayScene Filler_01");
        // PlayScene starts the cutscene before any frame runs.
        Assert.True(Active.isActive);
        Assert.Equal("Filler_01", Active.name);
        // Filler_01 ends between 2.9 and 3.1 s; before that the only reply is the one sent at
        // scene start.
        Wait(2.9f);
        Assert.Single(Replies);
        Wait(0.2f);
        Assert.Equal("PlayClipFinishedFiller_01", Replies.Last());
    }

    [Fact]
    public void PlaySceneOfAnUnknownIdRepliesNotFoundAndFinished()
    {
        StartScene();
        Send("NativeBridge PlayScene Missing_1");
        // An unknown id answers at once with both replies, and the second one is matched exactly
        // as written.
        Assert.Equal(new[] { "Cutscene not found", "PlayClipfinishedMissing_1" }, RepliesSince(1));
    }

    [Fact]
    public void PlayRandomScenePlaysOneOfItsListNeverTheSameTwiceInARow()
    {
        StartScene();
        var played = new List<string>();
        // Eight draws from a three-entry list give seven adjacent pairs to check for repeats.
        for (int i = 0; i < 8; i++)
        {
            Send("NativeBridge PlayRandomScene Filler");
            Wait(0.2f);
            played.Add(Active.name);
        }
        Assert.All(played, p => Assert.Contains(p, new[] { "Filler_01", "Filler_02", "Filler_03" }));
        // Zip pairs each pick with the one after it.
        Assert.All(played.Zip(played.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));

        Send("NativeBridge PlayRandomScene Quiz_Animals");
        Wait(0.2f);
        // A list name containing an underscore resolves to its own list, here the animals quiz.
        Assert.StartsWith("Quiz_Animals_0", Active.name);
    }

    [Fact]
    public void StopSceneAndStopAllScenesStopThePlayingCutsceneAtOnce()
    {
        StartScene();
        Send("NativeBridge PlayScene Filler_01");
        Wait(1f);
        // One second into a three-second cutscene, stopping sends the finished reply at once.
        Send("NativeBridge StopScene");
        Assert.False(Active.isActive);
        Assert.Equal("PlayClipFinishedFiller_01", Replies.Last());

        Send("NativeBridge PlayScene Filler_02");
        Wait(1f);
        Send("NativeBridge StopAllScenes");
        Assert.False(Active.isActive);
        Assert.Equal("PlayClipFinishedFiller_02", Replies.Last());
    }

    [Fact]
    public void PlaySequencePlaysInOrderAndSkipsAMissingCutscene()
    {
        StartScene();
        Send("NativeBridge PlaySequence [Filler_01, Missing_1, Filler_02]");
        // 8 s covers both fillers; the missing id yields not-found, its finished reply and a skip
        // notice, and the sequence then goes on.
        Wait(8f);

        Assert.Equal(new[] { "PlayClipFinishedFiller_01", "Cutscene not found", "PlayClipfinishedMissing_1", "Skipped Missing_1", "PlayClipFinishedFiller_02" }, RepliesSince(1));
        Assert.False(CutsceneResourceManager.instance.cutsceneSequencePlayer.isPlaying);
    }

    [Fact]
    public void StopAllScenesDuringASequenceStopsIt()
    {
        StartScene();
        Send("NativeBridge PlaySequence [Filler_01, Filler_02]");
        Wait(1f);
        Send("NativeBridge StopAllScenes");
        // Stopping during the first filler ends both the filler and the sequence, and the 4 s wait
        // shows Filler_02 never starts.
        Wait(4f);

        Assert.Equal(new[] { "PlayClipFinishedFiller_01", "Sequence stopped" }, RepliesSince(1));
    }

    [Fact]
    public void ASequenceAskedForDuringARoomTransitionWaitsForIt()
    {
        StartScene();
        // The 5 s wait lets the camera become ready, since GoToRoom holds off until then.
        Wait(5f);
        Send("NativeBridge GoToRoom chat", "NativeBridge PlaySequence [Filler_01]");
        // While the transition runs the sequence has not started and Idle remains; after "Stop
        // Room Transition" the queued Filler_01 plays.
        Wait(0.5f);
        Assert.Equal("Idle", Active.name);
        Wait(1f);

        Assert.Equal("Stop Room Transition", Replies.Last());
        Assert.Equal("Filler_01", Active.name);
        Assert.True(Active.isActive);
    }

    [Fact]
    public void AutotriggerPlaysARandomCutsceneAfterEachCutsceneUntilTurnedOff()
    {
        StartScene();
        Send("NativeBridge SetAutotriggerAnimation true");
        Assert.Equal("SetAutotriggerAnimationtrue", Replies.Last());
        Send("NativeBridge PlayScene Filler_03");
        // Filler_03 ends about 3.1 s in and is still the active one at 13 s, while by 15.2 s a
        // different filler plays, so the follow-up starts 10 to 12 s after the end.
        Wait(3.1f + 9.9f);
        Assert.Equal("Filler_03", Active.name);
        Wait(2.2f);
        Assert.Contains(Active.name, new[] { "Filler_01", "Filler_02" });
        Assert.True(Active.isActive);

        // An unrecognised value is echoed back but leaves the automatic flag on; here only "false"
        // turns it off.
        Send("NativeBridge SetAutotriggerAnimation maybe");
        Assert.Equal("SetAutotriggerAnimationmaybe", Replies.Last());
        Assert.True(CutsceneResourceManager.instance.AutomaticRandomCutscene);
        Send("NativeBridge SetAutotriggerAnimation false");
        string last = Active.name;
        // With the flag off, 20 s pass and the last cutscene is still held, inactive.
        Wait(20f);
        Assert.Equal(last, Active.name);
        Assert.False(Active.isActive);
    }

    [Fact]
    public void InTheChatRoomTheAutomaticCutsceneComesFrom15To20SecondsLater()
    {
        StartScene();
        Wait(5f);
        Send("NativeBridge GoToRoom chat");
        Wait(2f);
        Send("NativeBridge SetAutotriggerAnimation true", "NativeBridge PlayScene Filler_01");
        // In the chat room the delay is longer: Filler_01 is still active 18 s after the command,
        // and by 23.2 s a Chat_Random cutscene from the chat list has replaced it.
        Wait(3.1f + 14.9f);
        Assert.Equal("Filler_01", Active.name);
        Wait(5.2f);
        Assert.StartsWith("Chat_Random_0", Active.name);
    }

    [Fact]
    public void CutscenesComeFromAssetBundles()
    {
        // Bundle files go under DataDir with lower-case folder and file names, and each file's
        // text is the resource path of the cutscene it holds.
        Directory.CreateDirectory(Path.Combine(DataDir, "cutscenes", "filler"));
        File.WriteAllText(Path.Combine(DataDir, "cutscenes", "filler", "filler_01"), "Cutscenes/Filler/Filler_01\n");
        Directory.CreateDirectory(Path.Combine(DataDir, "cutscenes", "quiz", "animals"));
        File.WriteAllText(Path.Combine(DataDir, "cutscenes", "quiz", "animals", "quiz_animals_02"), "Cutscenes/Quiz/Animals/Quiz_Animals_02\n");
        // The random lists are registered before start, so the lists text asset comes from this
        // XML.
        StartScene(_ => Resources.Register("Topics/RandomList", new TextAsset { text = "<randomlists><list name='Cutscenes/Filler'><cutscene>Filler_01</cutscene></list>"
            + "<list name='Cutscenes/Quiz/Animals'><cutscene>Quiz_Animals_01</cutscene><cutscene>Quiz_Animals_02</cutscene></list></randomlists>" }), "AssetBundle");

        Send("LoadAssetBundles LoadRandomAssetBundleCutscene Cutscenes/Filler");
        Wait(0.2f);
        Assert.Equal("Filler_01", Active.name);
        Send("NativeBridge PlayScene Filler_01");
        Wait(0.2f);
        Assert.Equal("Filler_01", Active.name);
        Assert.True(Active.isActive);
        Assert.Equal("filler_01", LoadAssetBundles.instance.currentlyLoadedAssetBundle.name);

        // Filler_02 has no bundle file; the sequence reports Filler_01 as skipped, while Filler_01
        // stays active and playing.
        Send("NativeBridge PlaySequence [Filler_02, Filler_01]");
        Wait(1f);
        Assert.Contains("Skipped Filler_01", Replies);
        Assert.Equal("Filler_01", Active.name);
        Assert.True(Active.isActive);

        // Of the two entries in the animals list, only Quiz_Animals_02 has a bundle file, and it
        // is the one expected.
        Send("LoadAssetBundles LoadRandomAssetBundleCutscene Cutscenes/Quiz/Animals");
        Wait(0.2f);
        Assert.Equal("Quiz_Animals_02", Active.name);
    }

    [Fact]
    public void OnceTheMicStopsScenesListeningStopsAndRewindsThePlayingCutscene()
    {
        StartScene();
        Send("NativeBridge PlayScene Filler_01");
        Wait(1f);
        // The first StartListenToMic leaves the cutscene running; after ReleaseMic the next one
        // stops it, rewinds it to 0 and sends three replies in this order.
        Send("NativeBridge StartListenToMic");
        Assert.True(Active.isActive);
        Assert.Equal("ListenToMicStarted", Replies.Last());

        Send("NativeBridge ReleaseMic", "NativeBridge StartListenToMic");
        Assert.False(Active.isActive);
        Assert.Equal(0f, Active.currentTime);
        Assert.Equal(new[] { "Mic stops cutscene now", "PlayClipFinishedFiller_01", "ListenToMicStarted" }, Replies.Skip(Replies.Count - 3));

        Send("NativeBridge StopListenToMic");
        Assert.Equal("ListenToMicFinished", Replies.Last());
    }

    [Fact]
    public void SpiderwebsFadeInAndOutAndGoWhenACutsceneStops()
    {
        StartScene();
        // The spiderwebs fade in over about four seconds (alpha near half at 2 s, full at 4.1 s),
        // fade out between 11.6 and 12.6 s, and are destroyed by 12.6 s.
        Send("AdditionalCutsceneElements ShowSpiderwebs");
        GameObject webs = GameObject.Find("Spiderwebs(Clone)");
        Material web = webs.transform.Find("Spiderweb_1").GetComponent<Renderer>().material;
        Wait(2f);
        Assert.InRange(web.GetColor("_Color").a, 0.4f, 0.6f);
        Wait(2.1f);
        Assert.Equal(1f, web.GetColor("_Color").a);
        Wait(7.5f);
        Assert.InRange(web.GetColor("_Color").a, 0.01f, 0.99f);
        Wait(1f);
        Assert.False(webs);

        // When shown with a cutscene, the webs are destroyed within 0.1 s of StopScene, long
        // before their own timeout.
        Send("AdditionalCutsceneElements ShowSpiderwebs", "NativeBridge PlayScene Filler_01");
        webs = GameObject.Find("Spiderwebs(Clone)");
        Wait(1f);
        Send("NativeBridge StopScene");
        Wait(0.1f);
        Assert.False(webs);
    }

    [Fact]
    public void CutsceneRules()
    {
        StartScene();
        // A second object named Cutscenes gets a manager, and one frame lets it start before its
        // lists component is fetched.
        new GameObject("Cutscenes").AddComponent<CutsceneResourceManager>();
        Engine.Frame();
        var lists = GameObject.Find("Cutscenes").GetComponent<RandomCutsceneLists>();
        // LoadXMLList returns the entry count: 3 for the filler list and 3 again when the same
        // name is reloaded, 2 for the animals list, and -1 for an unknown name; a failed load
        // still lets a later load return 2.
        Assert.Equal(3, lists.LoadXMLList("Cutscenes/Filler"));
        Assert.Equal("Cutscenes/Filler", lists.currentlyLoaded);
        Assert.Equal(3, lists.LoadXMLList("Cutscenes/Filler"));
        Assert.Equal(2, lists.LoadXMLList("Cutscenes/Quiz/Animals"));
        Assert.Equal(new[] { "Quiz_Animals_01", "Quiz_Animals_02" }, lists.randomList.cutscene);
        Assert.Equal(-1, lists.LoadXMLList("Cutscenes/Nothing"));
        Assert.Equal(2, lists.LoadXMLList("Cutscenes/Quiz/Animals"));

        var sequence = CutsceneResourceManager.instance.cutsceneSequencePlayer;
        sequence.PlaySequence("[Filler_01, Filler_02]");
        Wait(0.2f);
        // Play on a running sequence only replies that it is already playing.
        sequence.Play();
        Assert.Equal("Sequence is already playing", Replies.Last());
        Assert.Equal("Filler_01", Active.name);
        while (Active.isActive) Engine.Frame();
        // Once Filler_01 has ended and the sequence has moved on, a new PlaySequence is refused
        // and Filler_02 plays.
        Send("NativeBridge PlaySequence [Knock_Knock_1, Knock_Knock_2]");
        Wait(0.2f);
        Assert.Equal("Sequence is already playing", Replies.Last());
        Assert.Equal("Filler_02", Active.name);

        // StopAllScenes clears the running sequence, so the next one is accepted; it ends by
        // skipping Missing_2 and is then no longer playing.
        Send("NativeBridge StopAllScenes", "NativeBridge PlaySequence [Filler_01, Missing_2]");
        Wait(4f);
        Assert.Equal("Skipped Missing_2", Replies.Last());
        Assert.False(sequence.isPlaying);
    }
}
