/*
 * Builds in code a Unity scene of GameObjects and components, wired with the references the game
 * scripts read. It hooks UnityMessageManager.ToApp so that every outgoing message is collected in
 * Replies, and then drives the scene from text commands. The constructor resets the engine first,
 * creates and cross-links the objects, and registers prefabs and cutscene placeholders with
 * Resources last. No Awake or OnEnable runs until Start wakes the scene. Execute turns each
 * command line into one of four things: a message to the bridge, a stretch of frames, a queued
 * touch, or a SendMessage to a named active object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RogoDigital.Lipsync;
using UnityEngine;
using UnityEngine.Experimental.Rendering.LightweightPipeline;
using UnityEngine.UI;

/// <summary>
/// The scene the scripts expect, built as the game's scene and prefabs would be, with the references a
/// Unity scene serializes; and the app's side: it sends the app's commands and collects the replies.
/// Screen positions (x, y) of what can be touched: the cubes C1_Cube_1 to C1_Cube_4 at (480, 400),
/// (800, 400), (1120, 400), (1440, 400), the favorite cube at (1700, 800), the buzzer at (960, 700);
/// each a box of 200 x 200.
/// </summary>
public class GameScene
{
    /// <summary>Every cutscene the scripts name, and every one in Topics/RandomList.xml.</summary>
    public static readonly string[] CutsceneIds =
    {
        "Onboarding_1", "Onboarding_6", "Transition_Throwing", "Action_Explosion", "Clean_Screen_1", "Clean_Screen_2",
        "Knock_Knock_1", "Knock_Knock_2", "Filler_01", "Filler_02", "Filler_03", "Chat_Random_01", "Chat_Random_02",
        "Navigational_01", "Navigational_02", "Quiz_Animals_01", "Quiz_Animals_02"
    };

    /// <summary>
    /// Entry i is the position of C1_Cube_(i+1). RegisterPrefabs subtracts '1' from the last
    /// character of each cube name, so C1_Cube_3 gives index 2 and lands at (1120, 400).
    /// </summary>
    public static readonly Vector3[] CubePositions = { new Vector3(480, 400), new Vector3(800, 400), new Vector3(1120, 400), new Vector3(1440, 400) };
    public static readonly Vector3 FavoriteCubePosition = new Vector3(1700, 800);
    public static readonly Vector3 BuzzerPosition = new Vector3(960, 700);

    /// <summary>Every message the scripts sent to the app, in order.</summary>
    public readonly List<string> Replies = new List<string>();

    /// <summary>
    /// These references are set once in the constructor, so callers can reach the main components
    /// directly after construction.
    /// </summary>
    public readonly NativeBridge Bridge;
    public readonly GameManager Game;
    public readonly TopicsManager Topics;
    public readonly CutsceneResourceManager Cutscenes;
    public readonly RoomChanging Rooms;
    /// <summary>
    /// The camera rig holds the dolly Animator, RoomChanging and, as a child, MainCamera, so moving
    /// it moves the camera.
    /// </summary>
    public readonly GameObject Dolly;

    /// <summary>Builds the scene; the scene wakes with Start. assetType: Resource or AssetBundle, where cutscenes come from.</summary>
    public GameScene(string dataDir, Action<string> toApp = null, string assetType = "Resource")
    {
        // This call has to come first. It empties the scene and clears the static fields of the
        // game's types, so nothing from an earlier GameScene survives. It also marks the scene as
        // not awake, so the components added below get no Awake or OnEnable until Start.
        Engine.Reset();
        // Each message is appended to Replies before it is passed on, so Replies is complete even
        // when no toApp callback is given.
        UnityMessageManager.ToApp += message =>
        {
            Replies.Add(message);
            toApp?.Invoke(message);
        };

        GameObject woozle = Make("WoozleGoozle");
        var woozleAnimator = woozle.AddComponent<Animator>();
        var lipSync = woozle.AddComponent<LipSync>();
        var positions = Make("WoozlePositionSwitcher").AddComponent<WoozlePositionSwitcher>();
        positions.woozle = woozle.transform;
        // topicPosition keeps its default of (0, 0, 0); the game and chat positions sit 10 units
        // to either side of it.
        positions.gamePosition = new Vector3(-10, 0, 0);
        positions.chatPosition = new Vector3(10, 0, 0);

        // The three sources are kept only by name. The Atmo one is looked up again through
        // GameObject.Find, which only matches active scene objects.
        foreach (string source in new[] { "Room_AudioSource", "Woozle_AudioSource", "Atmo_AudioSource" }) Make(source).AddComponent<AudioSource>();
        GameObject.Find("Atmo_AudioSource").GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("Audio/Atmo");

        Game = Make("GameManager").AddComponent<GameManager>();
        Game.applicationMode = GameManager.ApplicationMode.Build;
        Make("AudioManager").AddComponent<AudioManager>();
        // The path is made absolute against the working directory at construction time, so a
        // relative dataDir such as ./data is fixed from then on.
        Make("DataHandling").AddComponent<DataHandling>().path = Path.GetFullPath(dataDir);

        GameObject tubes = Make("Tubes");
        tubes.AddComponent<Animator>();
        var tubeRenderers = new List<MeshRenderer> { Make("Tube_1", tubes).AddComponent<MeshRenderer>(), Make("Tube_2", tubes).AddComponent<MeshRenderer>() };
        GameObject chatCables = Make("ChatCables"), topicCables = Make("TopicCables");
        Make("AdditionalShadowElements");
        Make("Motherboard").AddComponent<Animator>();

        Dolly = Make("Dolly_Animation");
        var dollyAnimator = Dolly.AddComponent<Animator>();
        // The animator binding links the RoomID parameter to EndRoomTransition with a one-second
        // delay; RoomChanging sits on this same object.
        dollyAnimator.events.Add(new AnimationEventBinding { parameter = "RoomID", delay = 1f, method = "EndRoomTransition" });
        Rooms = Dolly.AddComponent<RoomChanging>();
        // The camera is a child of the dolly, 10 units behind it on z, so it follows the dolly's
        // movement.
        GameObject cameraObject = Make("MainCamera", Dolly);
        cameraObject.transform.localPosition = new Vector3(0, 0, -10);
        var camera = cameraObject.AddComponent<Camera>();
        var shake = cameraObject.AddComponent<CameraShake>();
        shake.dollyAnimator = dollyAnimator;
        shake._shakeAmount = 5f;
        Rooms.woozlePositionSwitcher = positions;
        Rooms.gameroombackground = Make("GameRoomWall").AddComponent<MeshRenderer>();
        // Two gears turning opposite ways are both added to the elements that RoomChanging
        // rotates.
        foreach (var (gear, axis) in new[] { ("Gear_1", ElementRotation.RotationAxis.Left), ("Gear_2", ElementRotation.RotationAxis.Right) })
        {
            var rotation = Make(gear).AddComponent<ElementRotation>();
            rotation.rotationAxis = axis;
            Rooms.rotatingElements.Add(rotation);
        }
        var needle = Make("Needle").AddComponent<NeedleRandomMovement>();
        needle.minRotation = -30;
        needle.maxRotation = 30;

        GameObject cutscenes = Make("Cutscenes");
        Cutscenes = cutscenes.AddComponent<CutsceneResourceManager>();
        Cutscenes.woozleGoozleElements.Add(woozle);
        // Enum.Parse is case-sensitive here, so the value must name an AssetType member exactly,
        // such as Resource or AssetBundle. Any other word throws ArgumentException out of the
        // constructor.
        Cutscenes.assetType = (CutsceneResourceManager.AssetType)Enum.Parse(typeof(CutsceneResourceManager.AssetType), assetType);
        Cutscenes.automaticCutscene = CutsceneResourceManager.AutomaticCutscene.Off;
        cutscenes.AddComponent<AutomaticCutscenePlayer>();
        var sequencePlayer = cutscenes.AddComponent<CutsceneSequencePlayer>();
        cutscenes.AddComponent<RandomCutsceneLists>();
        // The Idle cutscene lives in the scene as a child of Cutscenes; the other cutscenes are
        // only reachable through Resources (see RegisterPrefabs).
        Make("Idle", cutscenes).AddComponent<Slate.Cutscene>();

        GameObject topicCubes = Make("TopicCubes");
        Topics = topicCubes.AddComponent<TopicsManager>();
        // BoxClick turns touches into hits using this camera. It also gets the favorite cube's
        // Animator below, which GameManager receives as well.
        var boxClick = topicCubes.AddComponent<BoxClick>();
        boxClick.camera = camera;
        boxClick.topicManager = Topics;

        GameObject favorite = Make("FavoriteCube");
        // Each touchable kind has its own layer: topic cubes use 10, the favorite cube 12 and the
        // buzzer 14. This cube's 200 x 200 collider, centred on (1700, 800), covers x from 1600 to
        // 1800 and y from 700 to 900.
        favorite.layer = 12;
        favorite.transform.position = FavoriteCubePosition;
        favorite.AddComponent<BoxCollider>().size = new Vector3(200, 200, 1);
        boxClick.favoriteCube = favorite.AddComponent<Animator>();
        Game.favoriteCubeShadow = Make("FavoriteCubeShadow", favorite).AddComponent<MeshRenderer>();

        var cubeManager = Make("TopicCubeManager").AddComponent<TopicCubeManager>();
        cubeManager.topicManager = Topics;
        cubeManager.tubesRenderer = tubeRenderers;

        var touch = Make("TouchManager").AddComponent<TouchManager>();
        touch.roomChanging = Rooms;
        touch.boxClick = boxClick;
        touch.camAnimator = dollyAnimator;

        GameObject bundles = Make("LoadAssetBundles");
        // The trailing slash lets file names be appended directly, giving the full path of
        // dataDir/cutscenes/ followed by the name.
        bundles.AddComponent<LoadAssetBundles>().persistenPath = Path.Combine(Path.GetFullPath(dataDir), "cutscenes") + "/";
        // This is a second RandomCutsceneLists, separate from the one on Cutscenes, each with its
        // own fields.
        bundles.AddComponent<RandomCutsceneLists>();

        GameObject flickerObject = Make("LightFlickerer");
        var flicker = flickerObject.AddComponent<LightFlickerer>();
        flicker._uiImage = Make("FlickerImage").AddComponent<Image>();
        GameObject tvLight = Make("TVLight");
        tvLight.AddComponent<Light>();
        // TVLight is deactivated before the scene wakes, so its Light stays asleep until something
        // activates the object.
        tvLight.SetActive(false);
        flicker.tvLight = tvLight;
        flicker.backgroundFlicker = flickerObject.AddComponent<BackgroundFlicker>();
        flicker.backgroundFlicker.shaderMaterial = new Material { name = "Background" };

        var fading = Make("CameraFading").AddComponent<CameraFading>();
        fading.overlayImage = Make("FadeOverlay").AddComponent<Image>();
        fading.lightFlicker = flicker;
        var mic = Make("MicrophoneInteraction").AddComponent<MicrophoneInteraction>();
        Cutscenes.micInteraction = mic;
        Make("AdditionalCutsceneElements").AddComponent<AdditionalCutsceneElements>();

        // The explosion is built first because BuildDustSwiper reads its main, win and lose
        // effects; the shake passed in is the component on MainCamera.
        var explosion = BuildExplosion(camera, cameraObject.GetComponent<CameraShake>());
        GameObject dustSwiper = BuildDustSwiper(explosion);

        GameObject environment = Make("EnvironmentHandling");
        var environmentHandling = environment.AddComponent<EnvironmentHandling>();
        environmentHandling.topicRoomBackground = Make("TopicRoomBackground");
        environmentHandling.gameRoomBackground = Make("GameRoomBackground");
        environmentHandling.additionalShadows = Make("RoomShadows");

        GameObject bridgeObject = Make("NativeBridge");
        Bridge = bridgeObject.AddComponent<NativeBridge>();
        Bridge._lipSync = lipSync;
        Bridge._roomChanging = Rooms;
        Bridge.topicManager = Topics;
        Bridge.micInteraction = mic;
        Bridge.cameraFading = fading;
        Bridge.boxClick = boxClick;
        Bridge.explosion = explosion;
        // The back references to the bridge can only be set now that it exists, so the wiring runs
        // both ways before anything wakes.
        Topics.nativebridge = Bridge;
        Rooms.topicsManager = Topics;
        sequencePlayer.nativeBridge = Bridge;

        var cameraController = Make("CameraControllerInitializer").AddComponent<CameraControllerInitializer>();
        cameraController.dollyAnimator = dollyAnimator;
        cameraController.tubes = tubes;
        cameraController.cablesTopic = topicCables;
        cameraController.cablesChat = chatCables;

        Make("Auto_Quality_FPS").AddComponent<Auto_Quality_FPS>().renderPipelineAsset = new LightweightPipelineAsset();

        var localTesting = Make("LocalTopicTesting").AddComponent<LocalTopicTesting>();
        localTesting.topicsManager = Topics;
        localTesting.nativebridge = Bridge;

        Game.nativeBridge = Bridge;
        Game.lightFlicker = flicker;
        Game.favoriteCube = boxClick.favoriteCube;
        Game.woozleAnimator = woozleAnimator;
        Game.cam = camera;
        Game.roomChanging = Rooms;
        Game.dustswiper = dustSwiper;

        // This call must run last: it calls Cutscenes.FilterCutsceneID, so Cutscenes must already
        // exist and have its assetType set.
        RegisterPrefabs();
    }

    /// <summary>Wakes the scene (Awake, OnEnable, sceneLoaded) and runs its first frame.</summary>
    public void Start()
    {
        // Only active scene objects are woken, so TVLight, Flare, ExplosionCanvas, the swiper's
        // LineRenderer and DustSwiper stay asleep. Frame then runs every Start and the first
        // Update.
        Engine.WakeScene("Main");
        Engine.Frame();
    }

    /// <summary>
    /// One line of the app's side: OBJECT METHOD [ARGUMENT], message TEXT, wait SECONDS,
    /// touch began|moved|ended X Y; empty lines and # comments are skipped.
    /// </summary>
    public void Execute(string line)
    {
        // A trailing carriage return is stripped, so lines with Windows line endings don't carry
        // it into the last argument.
        line = line.TrimEnd('\r');
        // Only a # in the first column marks a comment. An indented # line is read as a command
        // with an empty object name and fails the lookup.
        if (line.Trim().Length == 0 || line.StartsWith("#")) return;
        // The split makes at most three parts, so an argument keeps its spaces: "NativeBridge Foo
        // a b" gives NativeBridge, Foo and "a b". Two spaces in a row produce an empty part.
        string[] parts = line.Split(' ', 3);
        switch (parts[0])
        {
            case "message":
                // Everything after "message " is taken, spaces included; a bare "message" sends an
                // empty string.
                UnityMessageManager.Instance.onMessage(parts.Length > 1 ? line.Substring("message ".Length) : "");
                return;
            case "wait":
                // Runs round(seconds × 30) frames: "wait 0.5" gives 15 frames and "wait 0.01"
                // gives none. A missing number throws IndexOutOfRangeException, and a malformed
                // one throws FormatException.
                Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                return;
            case "touch":
                // Splits on every space. "touch began 960 700" gives phase Began (matched
                // case-insensitively) at x 960, y 700, and the numbers always use '.' as the
                // decimal point.
                string[] touch = line.Split(' ');
                var phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), touch[1], true);
                Input.QueueTouch(phase, float.Parse(touch[2], CultureInfo.InvariantCulture), float.Parse(touch[3], CultureInfo.InvariantCulture));
                return;
        }
        // Any other line is OBJECT METHOD [ARGUMENT]: the first active scene object with that name
        // gets a SendMessage, with the argument passed as one string when it is given.
        GameObject target = GameObject.Find(parts[0]);
        if (target == null) Debug.LogError("No active object named " + parts[0]);
        else if (parts.Length < 2) Debug.LogError("No method given for " + parts[0]);
        else if (parts.Length > 2) target.SendMessage(parts[1], parts[2]);
        else target.SendMessage(parts[1]);
    }

    /// <summary>
    /// Passing worldPositionStays false keeps the child's local transform as it is, so positions
    /// set after Make are relative to the parent, as with the cubes under Cubes_Comp1.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The order of the names array fixes effects[0] as main, effects[1] as win and effects[2] as
    /// lose, which the assignments after the loop rely on.
    /// </summary>
    Explosion BuildExplosion(Camera camera, CameraShake shake)
    {
        GameObject root = Make("Explosion");
        var explosion = root.AddComponent<Explosion>();
        explosion.cam = camera;
        explosion.cameraShake = shake;
        explosion.thirdLayerMat = new Material { name = "ThirdLayer" };
        explosion.flare = Make("Flare", root);
        explosion.flare.SetActive(false);
        explosion.canvas = Make("ExplosionCanvas", root);
        explosion.canvas.SetActive(false);
        var effects = new List<VFXExplosionColorHelper>();
        foreach (string name in new[] { "MainExplosion", "WinExplosion", "LoseExplosion" })
        {
            GameObject effect = Make(name, root);
            // Setting PlayExplosion on an effect's animator leads to TakeScreenshot one second
            // later, and the CaptureScreenshot added to the same object is what receives it.
            effect.AddComponent<Animator>().events.Add(new AnimationEventBinding { parameter = "PlayExplosion", delay = 1f, method = "TakeScreenshot" });
            var helper = effect.AddComponent<VFXExplosionColorHelper>();
            helper.FirstLayer = Make("FirstLayer", effect).AddComponent<SpriteRenderer>();
            helper.SecondLayer = Make("SecondLayer", effect).AddComponent<SpriteRenderer>();
            helper.Stains = Make("Stains", effect).AddComponent<ParticleSystem>();
            helper.ColorPalettes = new[]
            {
                new VFXExplosionColorHelper.colorPalette { Color1 = new Color(1, 0.4f, 0), Color2 = new Color(1, 0.8f, 0) },
                new VFXExplosionColorHelper.colorPalette { Color1 = new Color(0.2f, 0.4f, 1), Color2 = new Color(0.6f, 0.2f, 1) }
            };
            helper.failColor = new VFXExplosionColorHelper.colorPalette { Color1 = new Color(0.3f, 0.3f, 0.3f), Color2 = Color.black };
            effect.AddComponent<CaptureScreenshot>().explosion = explosion;
            // Only the win and lose effects get a Text child.
            if (name != "MainExplosion") Make("Text", effect);
            explosion.allExplosions.Add(effect);
            effects.Add(helper);
        }
        explosion.explosion = effects[0].gameObject;
        // Only the main effect gets a ScaleExplosion, and it points at its own object.
        effects[0].gameObject.AddComponent<ScaleExplosion>().explosion = effects[0].gameObject;
        explosion.mainExplosion = effects[0];
        explosion.winExplosion = effects[1];
        explosion.loseExplosion = effects[2];
        return explosion;
    }

    /// <summary>
    /// The root is deactivated only after every child and component is attached, so none of them
    /// wake with the scene; GameManager receives the inactive root.
    /// </summary>
    static GameObject BuildDustSwiper(Explosion explosion)
    {
        GameObject root = Make("DustSwiper");
        var swiper = root.AddComponent<DustSwiper>();
        GameObject line = Make("LineRenderer", root);
        line.AddComponent<LineRenderer>();
        line.SetActive(false);
        swiper._lineRendererGO = line;
        swiper._DustSwipeTexture = Make("DustTexture", root);
        swiper._DustSwipeTexture.AddComponent<MeshRenderer>();
        swiper.mainExplosion = explosion.mainExplosion.gameObject;
        swiper.winExplosion = explosion.winExplosion.gameObject;
        swiper.loseExplosion = explosion.loseExplosion.gameObject;
        swiper.explosionScript = explosion;
        // One Material instance is shared: the swiper's dustSwipeRenderer and
        // SetDustSwiperTexture's dustSwipeMaterial are the same object.
        swiper.dustSwipeRenderer = new Material { name = "DustSwipe" };
        var texture = root.AddComponent<SetDustSwiperTexture>();
        texture._renderToTextureCam = Make("DustCamera", root).AddComponent<Camera>();
        texture.dustSwipeMaterial = swiper.dustSwipeRenderer;
        texture.dustSwiper = swiper;
        texture.explosionCanvas = Make("DustCanvas", root).AddComponent<CanvasScaler>();
        root.SetActive(false);
        return root;
    }

    /// <summary>The prefabs and placeholders the scripts load through Resources.</summary>
    void RegisterPrefabs()
    {
        // Both materials are shared by all four cubes, so a change to one of them shows on every
        // cube.
        var cubeMaterial = new Material { name = "Cube" };
        var planeMaterial = new Material { name = "TopicPlane" };
        GameObject cubes = Make("Cubes_Comp1");
        cubes.AddComponent<Animator>();
        var composition = cubes.AddComponent<CubeCompositionInit>();
        // The children, and the composition's two lists, follow the order 4, 3, 1, 2, so
        // _topicCubes[0] is C1_Cube_4. Positions come from the names, not from this order.
        string[] order = { "C1_Cube_4", "C1_Cube_3", "C1_Cube_1", "C1_Cube_2" };
        foreach (string name in order)
        {
            GameObject cube = Make(name, cubes);
            cube.layer = 10;
            cube.transform.localPosition = CubePositions[name[name.Length - 1] - '1'];
            cube.AddComponent<BoxCollider>().size = new Vector3(200, 200, 1);
            var renderer = cube.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = cubeMaterial;
            renderer.enabled = false;
            var highlight = Make("Highlight", cube).AddComponent<MeshRenderer>();
            highlight.enabled = false;
            cube.AddComponent<CubeAnimationHelper>().Particles = Make("Particles", cube).AddComponent<ParticleSystem>();
            var plane = Make("Plane", cube).AddComponent<MeshRenderer>();
            plane.sharedMaterial = planeMaterial;
            composition._topicCubes.Add(cube);
            composition._topicPlanesRenderer.Add(plane);
        }
        Resources.Register("Prefabs/Cubes_Comp1", cubes);

        GameObject buzzer = Make("BuzzerObject");
        var hitbuzzer = buzzer.AddComponent<Hitbuzzer>();
        hitbuzzer.buzzerAnimator = buzzer.AddComponent<Animator>();
        GameObject button = Make("Buzzer", buzzer);
        button.layer = 14;
        button.transform.localPosition = BuzzerPosition;
        button.AddComponent<BoxCollider>().size = new Vector3(200, 200, 1);
        Resources.Register("Prefabs/BuzzerObject", buzzer);

        GameObject webs = Make("Spiderwebs");
        foreach (string name in new[] { "Spiderweb_1", "Spiderweb_2" }) Make(name, webs).AddComponent<MeshRenderer>();
        Resources.Register("Prefabs/Spiderwebs", webs);

        // Each id gets a 3-second placeholder, registered under the name FilterCutsceneID returns
        // for it, so a load by that name finds it.
        foreach (string id in CutsceneIds)
        {
            GameObject placeholder = Make(id);
            var cutscene = placeholder.AddComponent<Slate.Cutscene>();
            cutscene.length = 3f;
            // Only Transition_Throwing carries an event: one second in, it sends
            // StartCubesDisappear to the TopicCubeManager object built in the constructor.
            if (id == "Transition_Throwing")
                cutscene.events.Add(new Slate.CutsceneEvent { time = 1f, target = "TopicCubeManager", method = "StartCubesDisappear" });
            placeholder.AddComponent<CutsceneResourceLoader>();
            Resources.Register(Cutscenes.FilterCutsceneID(id, false), placeholder);
        }

        // Both camera controller paths get an empty controller, so a load from either one returns
        // an object.
        Resources.Register("Animation/CameraControllerTablet", new RuntimeAnimatorController());
        Resources.Register("Animation/CameraControllerSmartphone", new RuntimeAnimatorController());
    }
}
