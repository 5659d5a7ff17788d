/*
 * Drives the scene through its start-up modes and ambient effects, then checks timing windows,
 * replies, flags and the sounds that were played. Each test starts a fresh scene, sends text
 * commands, advances time with Wait and reads the reply list, component state or the clip names an
 * AudioSource recorded. Timed assertions bracket an event between two waits, so a changed delay or
 * fade length fails one of the bounds. The last test pins edge rules: quality tiers at hardware
 * boundaries, a buzzer touch before the buzzer is enabled, and flicker smoothing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Rendering.LightweightPipeline;
using UnityEngine.UI;
using Xunit;

public class AppStartTests : SceneTest
{
    /// <summary>
    /// Gives the AudioSource on a named scene object; the tests read its playedClips to see which
    /// sound effects fired.
    /// </summary>
    static AudioSource Source(string name) => GameObject.Find(name).GetComponent<AudioSource>();

    [Fact]
    public void StartingSetsTheResolutionFinishesAndTurnsOnAutomaticCutscenesAndTheMic()
    {
        StartScene();
        Send("NativeBridge Starting");
        Assert.Equal("Application started in Starting Mode", Replies.Last());
        // The resolution step lands between 0.9 and 1.1 seconds after the Starting command, and
        // waiting 0.9 then 0.2 brackets it.
        Wait(0.9f);
        Assert.DoesNotContain(Replies, r => r.StartsWith("Set Camera Controller"));
        Wait(0.2f);
        Assert.StartsWith("Set Camera Controller", Replies.Last());
        // By 2.3 seconds in all, the sequence has replied that it finished and has switched on
        // automatic random cutscenes and mic interruption.
        Wait(1.2f);

        Assert.Equal("Starting finished", Replies.Last());
        Assert.True(CutsceneResourceManager.instance.AutomaticRandomCutscene);
        Assert.True(GameManager.instance.micStopsScene);
        Assert.Contains("SFX_09_aufstehen", Source("Room_AudioSource").playedClips);
    }

    [Fact]
    public void OnboardingShowsTheBuzzerFlickersAndPlaysItsFirstCutscene()
    {
        StartScene();
        // The image and the shader material are captured before the command, so later reads see
        // the objects the flicker drives.
        Image flicker = GameObject.Find("FlickerImage").GetComponent<Image>();
        Material background = GameObject.Find("LightFlickerer").GetComponent<BackgroundFlicker>().shaderMaterial;

        Send("NativeBridge Onboarding");
        Assert.Equal("Application started in Onboarding Mode", Replies.Last());
        // Onboarding turns room swiping off and creates the buzzer object at once, before any
        // wait.
        Assert.False(TouchManager.instance.SwipeEnabled);
        Assert.NotNull(GameObject.Find("BuzzerGO"));
        // At 1.2 s the flicker is on with alpha between 0.7 and 0.96 and the background shader
        // property is 1; by 3.2 s both are off again.
        Wait(1.2f);
        Assert.True(flicker.enabled);
        Assert.InRange(flicker.color.a, 0.7f, 0.96f);
        Assert.Equal(1f, background.GetFloat("Vector1_520F2356"));
        Assert.Contains("SFX_01_elektrische_geraeusche_onboarding1", Source("Room_AudioSource").playedClips);
        Wait(2f);
        Assert.False(flicker.enabled);
        Assert.Equal(0f, background.GetFloat("Vector1_520F2356"));

        // Onboarding_1 is active at 6.1 s, and at 9.2 s its finished reply has arrived.
        Wait(2.9f);
        Assert.Equal("Onboarding_1", CutsceneResourceManager.instance.activeCutscene.name);
        Wait(3.1f);
        Assert.Equal("PlayClipFinishedOnboarding_1", Replies.Last());
    }

    [Fact]
    public void Onboarding6PlaysItsCutsceneOneSecondLater()
    {
        StartScene();
        Send("NativeBridge Onboarding6");
        // Idle holds until between 0.9 and 1.1 seconds, then Onboarding_6 takes over, with swiping
        // still off.
        Wait(0.9f);
        Assert.Equal("Idle", CutsceneResourceManager.instance.activeCutscene.name);
        Wait(0.2f);
        Assert.Equal("Onboarding_6", CutsceneResourceManager.instance.activeCutscene.name);
        Assert.False(TouchManager.instance.SwipeEnabled);
    }

    [Fact]
    public void TheEnabledBuzzerIsPressedByATouchAndHiddenOnRequest()
    {
        StartScene();
        // All four commands go in one call, so the buzzer is enabled before the touch at (960,
        // 700) and the press counts; the last test sends the same touch without EnableBuzzer.
        Send("NativeBridge Onboarding", "BuzzerGO EnableBuzzer", "touch began 960 700", "touch ended 960 700");
        Wait(0.1f);
        Animator buzzer = GameObject.Find("BuzzerGO").GetComponent<Animator>();

        // Triggers are recorded in order, so the press must come before the release.
        Assert.Equal(new[] { "Buzzerpressed", "Buzzerreleased" }, buzzer.triggers);
        Assert.Equal("Buzzer pressed", Replies.Last());
        Assert.Contains("SFX_Buzzer", Source("Room_AudioSource").playedClips);

        Send("NativeBridge HideBuzzer");
        Assert.Equal("Buzzer hidden", Replies.Last());
        Assert.Null(GameObject.Find("BuzzerGO"));
    }

    [Fact]
    public void TutorialResetRemovesTheCubesAndHidesTheFavoriteCube()
    {
        StartScene();
        // Four topics are loaded and sent to the tube, and the 4 s wait lets the cubes arrive so
        // incomingCubes exists before the reset.
        LoadTopics(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4"));
        Send("NativeBridge SetNextTopicsTube " + List(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4")));
        Wait(4f);
        GameObject cubes = TopicCubeManager.instance.incomingCubes;

        Send("NativeBridge TutorialReset");
        Wait(0.1f);

        Assert.Equal("ResetForTutorial", Replies.Last());
        // A GameObject converts to false once destroyed, so this checks the incoming cubes were
        // destroyed, not merely hidden.
        Assert.False(cubes);
        Assert.Empty(TopicCubeManager.instance._topicCubes);
        Assert.Equal(Animator.StringToHash("Hidden"), GameObject.Find("FavoriteCube").GetComponent<Animator>().playedState);
    }

    [Fact]
    public void AtmoSoundLoopsFadingUpAndStopsFadingOut()
    {
        StartScene();
        AudioSource atmo = Source("Atmo_AudioSource");
        Send("NativeBridge StartAtmoSound");
        // Fade-up: volume is between 0.1 and 0.3 at 0.5 s and reaches 0.4 by 1.5 s; the loop is
        // still playing at 4.5 s.
        Wait(0.5f);
        Assert.True(atmo.isPlaying);
        Assert.True(atmo.loop);
        Assert.InRange(atmo.volume, 0.1f, 0.3f);
        Wait(1f);
        Assert.Equal(0.4f, atmo.volume);
        Wait(3f);
        Assert.True(atmo.isPlaying);

        // Fade-out mirrors it: 0.1 to 0.3 after 0.75 s, stopped after 1.75 s.
        Send("NativeBridge StopAtmoSound");
        Wait(0.75f);
        Assert.InRange(atmo.volume, 0.1f, 0.3f);
        Wait(1f);
        Assert.False(atmo.isPlaying);
    }

    [Fact]
    public void TheQualityTierIsPickedAtStart()
    {
        StartScene();
        var asset = GameObject.Find("Auto_Quality_FPS").GetComponent<Auto_Quality_FPS>().renderPipelineAsset;

        // With the default hardware, start-up picks tier 1, stores it in PlayerPrefs, applies it
        // to QualitySettings, sets the pipeline asset to no MSAA and 0.8 render scale, and removes
        // the extra shadow object.
        Assert.Equal(1, PlayerPrefs.GetInt("qualitylevel"));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(0, asset.msaaSampleCount);
        Assert.Equal(0.8f, asset.renderScale);
        Assert.Null(GameObject.Find("AdditionalShadowElements"));
    }

    [Fact]
    public void TheTvLightFlickersBetweenOneAndTwoUntilStopped()
    {
        StartScene();
        Light tv = GameObject.Find("LightFlickerer").GetComponent<LightFlickerer>().tvLight.GetComponent<Light>();
        Send("LightFlickerer StartTVLight");
        // Samples the light intensity once per frame for ten frames.
        var intensities = Enumerable.Range(0, 10).Select(_ =>
        {
            Engine.Frame();
            return tv.intensity;
        }).ToList();

        Assert.All(intensities, i => Assert.InRange(i, 1f, 2f));
        // More than one distinct value shows the light flickers instead of holding one value
        // inside the range.
        Assert.True(intensities.Distinct().Count() > 1);
        Send("LightFlickerer StopTVLight");
        // Stopping deactivates the light's object at once, without a frame.
        Assert.False(tv.gameObject.activeSelf);
    }

    [Fact]
    public void AppStartRules()
    {
        // Each tuple is (graphics memory in MB, processor count, expected tier), placed on the
        // boundaries: 512 MB gives 0 with 4 cores but 1 with 8, 513 and 2048 MB give 1 even with 2
        // cores, and 2049 MB gives 2.
        foreach (var (memory, cores, tier) in new[] { (512, 4, 0), (512, 8, 1), (513, 2, 1), (2048, 8, 1), (2049, 2, 2) })
        {
            // The callback sets the hardware figures before the scene starts, because the tier is
            // picked during start-up.
            StartScene(_ =>
            {
                SystemInfo.graphicsMemorySize = memory;
                SystemInfo.processorCount = cores;
            });
            Assert.Equal(tier, PlayerPrefs.GetInt("qualitylevel"));
            // ChatCables is removed only at tier 0.
            Assert.Equal(tier == 0, GameObject.Find("ChatCables") == null);
        }

        StartScene();
        // Without EnableBuzzer the touch still fires the press animation, but no reply is sent and
        // no sound is played.
        Send("NativeBridge Onboarding", "touch began 960 700", "touch ended 960 700");
        Wait(0.1f);
        Assert.Contains("Buzzerpressed", GameObject.Find("BuzzerGO").GetComponent<Animator>().triggers);
        Assert.DoesNotContain("Buzzer pressed", Replies);
        Assert.DoesNotContain("SFX_Buzzer", Source("Room_AudioSource").playedClips);

        var flicker = GameObject.Find("LightFlickerer").GetComponent<LightFlickerer>();
        // With smoothing 3 the image alpha is the mean of the last three dark amounts: after 0.7,
        // 0.9 and 0.8 it is 0.8, and the next frame at 0.95 drops 0.7, giving (0.9 + 0.8 + 0.95) /
        // 3 ≈ 0.8833.
        flicker.smoothing = 3;
        // Setting min and max equal fixes each frame's dark amount, so the running average can be
        // predicted.
        flicker._minDarkAmount = flicker._maxDarkAmount = 0.7f;
        flicker.StartFlickering();
        Engine.Frame();
        flicker._minDarkAmount = flicker._maxDarkAmount = 0.9f;
        Engine.Frame();
        flicker._minDarkAmount = flicker._maxDarkAmount = 0.8f;
        Engine.Frame();
        Assert.Equal(0.8f, flicker._uiImage.color.a, 4);
        flicker._minDarkAmount = flicker._maxDarkAmount = 0.95f;
        Engine.Frame();
        Assert.Equal((0.9f + 0.8f + 0.95f) / 3, flicker._uiImage.color.a, 4);
    }
}
