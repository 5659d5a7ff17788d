/*
 * Checks the explosion flows: win and fail explosions fed a base64 PNG, the plain explosion, the
 * dust swiper that follows, camera shake, bad input and scaling for wider screens. The decoded
 * image becomes the third-layer texture, a timed animation plays and the canvas is hidden. The
 * screenshot then hands the screen to the dust swiper, which turns drags into wipe lines and fades
 * after a timer. The last test sets the swiper's timer directly to cross its 12-second threshold.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExplosionTests : SceneTest
{
    /// <summary>
    /// A 6 by 4 texture encoded to PNG and then base64, so the size of the applied texture can be
    /// checked against it.
    /// </summary>
    static readonly string Png = Convert.ToBase64String(new Texture2D(6, 4).EncodeToPNG());
    static Explosion Explosion => GameObject.Find("Explosion").GetComponent<Explosion>();
    static GameObject Swiper => GameManager.instance.dustswiper;

    /// <summary>
    /// Builds one drag at height y: began at x = 100, moves in steps of 10 and ended at the last
    /// moved x. With 5 moves that is x = 100, 110 up to 150 and seven events, all passed to a
    /// single send.
    /// </summary>
    static void Drag(SceneTest test, float y, int moves, Action<string[]> send)
    {
        var lines = new[] { $"touch began 100 {y}" }.Concat(Enumerable.Range(1, moves).Select(i => $"touch moved {100 + i * 10} {y}"))
            .Append($"touch ended {100 + moves * 10} {y}").ToArray();
        send(lines);
    }

    [Fact]
    public void GameExplosionWinShowsTheImageAndPlaysTheWinExplosion()
    {
        StartScene();
        Send("NativeBridge GameExplosionWin " + Png);
        // The four replies arrive before any frame and in this order, and swiping is turned off at
        // once.
        Assert.Equal(new[] { "ExplosionInitialized", "AboutToExplode", "Texture set. Disable UI now.", "Explosion win function triggered" }, RepliesSince(1));
        Assert.False(TouchManager.instance.SwipeEnabled);
        Assert.Equal((6, 4), (Explosion.thirdLayerMat.mainTexture.width, Explosion.thirdLayerMat.mainTexture.height));
        Assert.True(Explosion.canvas.activeSelf);

        // At 0.6 s the win explosion is triggered with a first-layer colour taken from one
        // palette's Color1 and stains in the second-layer colour, while the main explosion gets no
        // trigger.
        Wait(0.6f);
        VFXExplosionColorHelper win = Explosion.winExplosion;
        Assert.Contains("PlayExplosion", win.GetComponent<Animator>().triggers);
        Assert.Contains(win.FirstLayer.color, win.ColorPalettes.Select(p => p.Color1));
        Assert.Equal(win.SecondLayer.color, win.Stains.startColor);
        Assert.True(win.Stains.isPlaying);
        Assert.Empty(Explosion.mainExplosion.GetComponent<Animator>().triggers);
        // The canvas is still up at 1.6 s and hidden by 1.8 s.
        Wait(1.0f);
        Assert.True(Explosion.canvas.activeSelf);
        Wait(0.2f);
        Assert.False(Explosion.canvas.activeSelf);

        // A second win explosion destroys the previous texture within a frame, and == null reports
        // a destroyed Unity object.
        Texture first = Explosion.thirdLayerMat.mainTexture;
        Send("NativeBridge GameExplosionWin " + Png);
        Engine.Frame();
        Assert.True(first == null);
    }

    [Fact]
    public void GameExplosionFailPlaysTheLoseExplosion()
    {
        StartScene();
        Send("NativeBridge GameExplosionFail " + Png);
        Assert.Equal("Explosion fail function triggered", Replies.Last());
        Wait(0.6f);
        Assert.Contains("PlayExplosion", Explosion.loseExplosion.GetComponent<Animator>().triggers);
        // The fail canvas lasts longer and is hidden between 3.8 and 4.0 s.
        Wait(3.2f);
        Assert.True(Explosion.canvas.activeSelf);
        Wait(0.2f);
        Assert.False(Explosion.canvas.activeSelf);
    }

    [Fact]
    public void ExplosionPlaysTheMainExplosionAndTheCubesExplodeInTheTopicRoom()
    {
        StartScene();
        LoadTopics(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4"));
        Send("NativeBridge SetNextTopicsTube " + List(Topic("t1"), Topic("t2"), Topic("t3"), Topic("t4")));
        // Cubes are loaded into the tube first, so the explosion has cubes to trigger.
        Wait(4f);

        Send("NativeBridge Explosion");

        Assert.Equal("AboutToExplode", Replies.Last());
        Assert.Contains("PlayExplosion", Explosion.mainExplosion.GetComponent<Animator>().triggers);
        Assert.Contains("Explosion", TopicCubeManager.instance.incomingCubes.GetComponent<Animator>().triggers);
        // Scale is width over height over 16:9, so 1920 / 1080 / 1.7778 = 1 at the default screen
        // size.
        Assert.Equal(Vector3.one * (1920f / 1080f / 1.7777778f), Explosion.mainExplosion.transform.localScale);
    }

    [Fact]
    public void TheExplosionsScreenshotStartsTheDustSwiperWhichAsksForTheCameraInThePlayRoom()
    {
        StartScene();
        // The Play view is set so that the swiper asks for the camera to move.
        GameManager.instance.cameraView = GameManager.CameraView.Play;
        Send("NativeBridge Explosion");
        // The swiper turns on between 0.9 and 1.1 s with a dust texture the size of the screen,
        // and replies MoveCamera.
        Wait(0.9f);
        Assert.False(Swiper.activeSelf);
        Wait(0.2f);

        Assert.True(Swiper.activeSelf);
        Texture dust = Swiper.GetComponent<SetDustSwiperTexture>().dustSwipeMaterial.GetTexture("_dusttexture");
        Assert.Equal((1920, 1080), (dust.width, dust.height));
        Assert.Equal("MoveCamera", Replies.Last());
    }

    [Fact]
    public void WipingDrawsALineADragAndAfterFourSecondsTheDustFadesAndSwipesComeBack()
    {
        StartScene();
        // A TouchManager object is added before the explosion, and the drags below go through it.
        new GameObject("TouchManager").AddComponent<TouchManager>();
        Send("NativeBridge GameExplosionWin " + Png);
        Wait(1.6f);
        Assert.True(Swiper.activeSelf);

        // Five moves become one line of six positions, the began point and the five moved points,
        // the last at (150, 300, 0).
        Drag(this, 300, 5, Send);
        Wait(0.3f);
        var lines = Swiper.GetComponent<DustSwiper>()._usedLineRenderers;
        Assert.Single(lines);
        LineRenderer line = lines[0].GetComponent<LineRenderer>();
        Assert.Equal(6, line.positionCount);
        Assert.Equal(new Vector3(150, 300, 0), line.GetPosition(5));

        // A 120-move drag adds a second line; four seconds later the swiper is still active, and
        // by 5.5 s it has faded, replied and turned automatic cutscenes on.
        Drag(this, 500, 120, Send);
        Wait(4.5f);
        Assert.Equal(2, lines.Count);
        Assert.True(Swiper.activeSelf);
        Wait(1f);
        Assert.False(Swiper.activeSelf);
        Assert.Equal("DustSwipe finished", Replies.Last());
        Assert.True(CutsceneResourceManager.instance.AutomaticRandomCutscene);
        Assert.False(TouchManager.instance.SwipeEnabled);
        // Swiping comes back about two seconds after the dust fades.
        Wait(2.1f);
        Assert.True(TouchManager.instance.SwipeEnabled);
        // Across the whole flow, no log line says that something couldn't be started.
        Assert.DoesNotContain(Logs, l => l.Contains("couldn't be started"));
    }

    [Fact]
    public void LeftUntouchedTheDustSwiperHintsAfterSevenSecondsAndFadesTwelveSecondsLater()
    {
        StartScene();
        Send("NativeBridge Explosion");
        // Left untouched, the Clean_Screen_1 hint plays about seven seconds after the swiper
        // appears at about 1.1 s, and the fade follows about twelve seconds later, leaving the
        // timer stopped and reset.
        Wait(1.1f + 7.1f);
        Assert.Equal("Clean_Screen_1", CutsceneResourceManager.instance.activeCutscene.name);
        Wait(11.8f);
        Assert.True(Swiper.activeSelf);
        Wait(1.2f);
        Assert.False(Swiper.activeSelf);
        var swiper = Swiper.GetComponent<DustSwiper>();
        Assert.False(swiper.timerRunning);
        Assert.Equal(0f, swiper.timeSinceExplosion);

        Send("NativeBridge Explosion");
        Wait(1.1f + 7.1f);
        // After a second explosion the hint is either Knock_Knock_1 or Clean_Screen_1.
        Assert.Contains(CutsceneResourceManager.instance.activeCutscene.name, new[] { "Knock_Knock_1", "Clean_Screen_1" });
    }

    [Fact]
    public void ShakeWithoutExplosionJittersTheCameraForASecondAndEasesBack()
    {
        StartScene();
        Transform camera = GameObject.Find("MainCamera").transform;
        Quaternion start = camera.localRotation;
        Animator dolly = Scene.Dolly.GetComponent<Animator>();

        // The shake rotates the camera and turns the dolly animator off; by 2.7 s the dolly is
        // back on, shaking has stopped, the shake amount is 5 and no dust swiper has started.
        Send("MainCamera ShakeWithoutExplosion");
        Wait(0.5f);
        Assert.NotEqual(start.eulerAngles, camera.localRotation.eulerAngles);
        Assert.False(dolly.enabled);
        Wait(2.2f);

        Assert.True(dolly.enabled);
        Assert.False(camera.GetComponent<CameraShake>()._isShaking);
        Assert.Equal(5f, camera.GetComponent<CameraShake>()._shakeAmount);
        Assert.False(Swiper.activeSelf);
    }

    [Fact]
    public void TextThatIsNotBase64EndsTheExplosionBeforeItStarts()
    {
        StartScene();
        Send("NativeBridge GameExplosionWin not-base64!");
        Wait(2f);

        Assert.Equal(new[] { "ExplosionInitialized", "AboutToExplode" }, RepliesSince(1));
        // The decode failure is logged as a FormatException, and nothing after AboutToExplode
        // happens.
        Assert.Contains(Logs, l => l.StartsWith("System.FormatException"));
        Assert.Empty(Explosion.winExplosion.GetComponent<Animator>().triggers);
        Assert.False(Swiper.activeSelf);
    }

    [Fact]
    public void ExplosionRules()
    {
        // A 2400 by 1080 screen is set before start, because scaling is applied during start-up.
        StartScene(_ =>
        {
            PlayerPrefs.SetInt("screenWidth", 2400);
            PlayerPrefs.SetInt("screenHeight", 1080);
        });
        // 2400 / 1080 = 2.2222, and divided by 16/9 that is 1.25; each explosion scales to 1.25 in
        // x, and each one after the first sets its Text child to 2 − 1.25 = 0.75.
        float wider = 2400f / 1080f / (16f / 9f);
        Assert.All(Explosion.allExplosions, e => Assert.Equal(wider, e.transform.localScale.x, 4));
        Assert.All(Explosion.allExplosions.Skip(1), e => Assert.Equal(2 - wider, e.transform.Find("Text").localScale.x, 4));

        Send("NativeBridge Explosion");
        Wait(1.1f + 7.1f);
        var swiper = Swiper.GetComponent<DustSwiper>();
        // The timer starts from zero at the hint, so just after it the elapsed time is under 0.2
        // s.
        Assert.InRange(swiper.timeSinceExplosion, 0f, 0.2f);
        // Setting 11.95 s and stepping two frames crosses the 12 s startAutoFade threshold, so the
        // timer stops, resets to 0 and the fade coroutine is stored.
        swiper.timeSinceExplosion = 11.95f;
        Engine.Frame();
        Engine.Frame();
        Assert.False(swiper.timerRunning);
        Assert.Equal(0f, swiper.timeSinceExplosion);
        Assert.Equal(12f, swiper.startAutoFade);
        Assert.True(swiper.fadeCR);
    }
}
