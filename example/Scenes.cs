/*
 * Builds each scene in code when SceneManager loads it. Register maps the names SplashScreen,
 * FieldTest and EndAnimation to builders. The builders create objects with Make, fill the scripts'
 * serialized fields through Set and, for FieldTest, record the parts in Field. Status reads Field,
 * Time, Graphics.lastFrame and the cursor to print one line after each wait. Set and Feet use
 * reflection, so a renamed field or nested type throws while the scene is built.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Code;
using Code.Input;
using Code.Player;
using Code.Sattelite;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: the three scenes that the scripts name, built in code the way Unity
/// deserializes them (private serialized fields set by reflection), and each scene's status line.
/// Art is blank: clips and materials are named placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>What the FieldTest status line and the tests read; set each time FieldTest loads.</summary>
    public class FieldScene
    {
        public Terrain Terrain;
        public Transform Player, Body;
        public Transform[] Feet;
        public PlayerMotor Motor;
        /// <summary>
        /// One counter per entry of Feet, raised by the FootPlanted handler in BuildField with the
        /// foot index it receives.
        /// </summary>
        public int[] Steps = new int[2];
        public Radio Radio;
        public Slider Slider;
        public Image SliderBackground, SliderHandle;
        public AudioSource Noise;
        public AudioSource[] Channels;
        public CinemachineCamera PlayerCamera, SatelliteCamera;
        public Satellite[] Satellites;
        public GameObject Spacebar, PauseMenu;
        public ButtonActions Buttons;
        public GrassField Grass;
        public TerrainFenceBuilder Fence;
    }

    /// <summary>
    /// Replaced at the start of each FieldTest build and not cleared when another scene loads, so
    /// readers check the active scene name first.
    /// </summary>
    public static FieldScene Field { get; private set; }

    public static void Register()
    {
        SceneManager.Register("SplashScreen", () => new GameObject("Splash").AddComponent<SplashScreenService>());
        SceneManager.Register("FieldTest", BuildField);
        SceneManager.Register("EndAnimation", BuildEnd);
    }

    /// <summary>Sets a field as the inspector would, private serialized ones included.</summary>
    public static T Set<T>(this T target, string field, object value)
    {
        // GetField with NonPublic does not return private fields declared on a base class, so each
        // type up the hierarchy is searched in turn. The most derived declaring type wins, and
        // target is returned so calls can be chained.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) continue;
            f.SetValue(target, value);
            return target;
        }
        // A misspelled or renamed field therefore fails during the scene build rather than staying
        // unset.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    public static GameObject Make(string name, Vector3 localPosition, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Parenting comes before the position so localPosition is measured from the parent; with
        // no parent it is a world position.
        go.transform.SetParent(parent);
        go.transform.localPosition = localPosition;
        go.SetActive(active);
        return go;
    }

    static T Asset<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };

    static void BuildEnd()
    {
        // Each object is created inactive. The array index picks it in the Set chain below, so the
        // names and the _animation fields must stay in the same order.
        var objects = new[] { "Far camera", "POV camera", "Animation 1", "Animation 2", "Animation 3", "Animation 5", "Question mark" }
            .Select(n => Make(n, Vector3.zero, null, false)).ToArray();
        new GameObject("Animation").AddComponent<AnimationService>()
            .Set("_farCamera", objects[0]).Set("_povCamera", objects[1]).Set("_animation1", objects[2])
            .Set("_animation2", objects[3]).Set("_animation3", objects[4]).Set("_animation5", objects[5])
            .Set("_questionMark", objects[6]);
    }

    /// <summary>Gentle hills with one steep mound, in metres.</summary>
    static float Height(float x, float z) =>
        2f + 1.2f * (float)(Math.Sin(x * 0.09) * Math.Cos(z * 0.07)) + 6f * (float)Math.Exp(-((x - 70) * (x - 70) + (z - 90) * (z - 90)) / 18.0);

    public static Terrain MakeTerrain()
    {
        // 129 samples across 105 m put one sample every 105/128 ≈ 0.82 m, with indexes 0 and 128
        // on the two edges.
        const int resolution = 129;
        // Height ranges from 0.8 m to at most 2 + 1.2 + 6 = 9.2 m, inside the 12 m height size, so
        // normalized values stay within 0..1. At the mound centre (70, 90) Height is about 8.0 m,
        // stored as about 0.67.
        var data = new TerrainData { heightmapResolution = resolution, size = new Vector3(105, 12, 105) };
        var heights = new float[resolution, resolution];
        for (int z = 0; z < resolution; z++)
        for (int x = 0; x < resolution; x++)
            heights[z, x] = Height(x * 105f / (resolution - 1), z * 105f / (resolution - 1)) / 12f;
        data.SetHeights(0, 0, heights);
        var terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.terrainData = data;
        return terrain;
    }

    /// <summary>A post whose mesh, a box 2 m long, stands on a child 0.2 m up.</summary>
    public static GameObject MakePostPrefab()
    {
        var prefab = Make("Fence post", new Vector3(0, -50, 0));
        var mesh = new Mesh();
        // The two vertices are opposite corners, and RecalculateBounds encapsulates both, giving
        // bounds centred at (0, 0.5, 0) with size (2, 1, 0.1). No triangles are set, so only the
        // bounds carry the shape.
        mesh.SetVertices(new() { new Vector3(-1, 0, -0.05f), new Vector3(1, 1, 0.05f) });
        mesh.RecalculateBounds();
        var rails = Make("Rails", new Vector3(0, 0.2f, 0), prefab.transform);
        rails.AddComponent<MeshFilter>().sharedMesh = mesh;
        rails.AddComponent<MeshRenderer>();
        return prefab;
    }

    static void BuildField()
    {
        var field = Field = new FieldScene();
        var input = new GameObject("Input");
        input.AddComponent<UserInputService>()
            .Set("_walkSource", input.AddComponent<AudioSource>()).Set("_walkSound", Asset<AudioClip>("Footstep"))
            .Set("_turnOnSource", input.AddComponent<AudioSource>()).Set("_turnOnSound", Asset<AudioClip>("Radio switch-on"));

        // Both start inactive and are handed to UiService; the status line reports the pause menu
        // through activeSelf.
        field.Spacebar = Make("Spacebar prompt", Vector3.zero, null, false);
        field.PauseMenu = Make("Pause menu", Vector3.zero, null, false);
        new GameObject("UI").AddComponent<UiService>().Set("_spacebar", field.Spacebar).Set("_pauseMenu", field.PauseMenu);
        var game = new GameObject("Game");
        game.AddComponent<CursorService>();
        game.AddComponent<FieldService>();
        field.Buttons = game.AddComponent<ButtonActions>();

        field.Terrain = MakeTerrain();
        field.Fence = new GameObject("Fence").AddComponent<TerrainFenceBuilder>();
        field.Fence.terrain = field.Terrain;
        field.Fence.fencePrefab = MakePostPrefab();
        // Build runs right after both fields are assigned; the status line counts the children it
        // leaves under the Fence object as posts.
        field.Fence.Build();
        field.Grass = new GameObject("Grass").AddComponent<GrassField>();
        field.Grass.terrain = field.Terrain;
        field.Grass.material = Asset<Material>("Grass");

        // x = 52.5 is the middle of the 105 m terrain, and Height puts the player's root on the
        // ground at that spot.
        var player = field.Player = Make("Player", new Vector3(52.5f, Height(52.5f, 60), 60)).transform;
        var controller = player.gameObject.AddComponent<CharacterController>();
        controller.center = new Vector3(0, 1, 0);
        controller.radius = 0.4f;
        field.Body = Make("Body", new Vector3(0, 1, 0), player).transform;
        field.Feet = new[] { Make("Left foot", new Vector3(-0.15f, 0.1f, 0), player).transform, Make("Right foot", new Vector3(0.15f, 0.1f, 0), player).transform };
        var mainCamera = Make("Main Camera", new Vector3(0, 1.7f, -0.3f), player);
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        // (LayerMask)1 sets only bit 0, so the grounded mask holds layer 0 alone; Feet builds the
        // motor's private foot array from the two foot transforms.
        field.Motor = player.gameObject.AddComponent<PlayerMotor>()
            .Set("_accelerationCurve", AnimationCurve.EaseInOut(0, 0, 1, 1)).Set("_controller", controller)
            .Set("_groundedMask", (LayerMask)1).Set("_mesh", field.Body).Set("_feet", Feet(field.Feet));
        field.Motor.FootPlanted += (foot, position) => field.Steps[foot]++;

        var radio = Make("Radio", Vector3.zero);
        field.Slider = Make("Tuner", Vector3.zero, radio.transform).AddComponent<Slider>();
        field.Slider.minValue = 88;
        field.Slider.maxValue = 108;
        field.SliderBackground = Make("Tuner background", Vector3.zero, radio.transform).AddComponent<Image>();
        field.Noise = radio.AddComponent<AudioSource>();
        field.Channels = Enumerable.Range(0, 3).Select(i => Make($"Channel {i}", Vector3.zero, radio.transform).AddComponent<AudioSource>()).ToArray();
        // The tuner handle image is created and recorded in Field inside its own Set argument;
        // channels are added to AudioSources only after the component exists.
        field.Radio = radio.AddComponent<Radio>()
            .Set("_slider", field.Slider).Set("_sliderBackground", field.SliderBackground)
            .Set("_sliderHandle", field.SliderHandle = Make("Tuner handle", Vector3.zero, radio.transform).AddComponent<Image>())
            .Set("_modifierCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("_fadeCurve", AnimationCurve.Linear(0, 0, 1, 1))
            .Set("_noiseSource", field.Noise).Set("_tickSource", radio.AddComponent<AudioSource>()).Set("_tickSound", Asset<AudioClip>("Tick"));
        field.Radio.AudioSources.AddRange(field.Channels);

        field.PlayerCamera = Make("Player camera", Vector3.zero).AddComponent<CinemachineCamera>();
        field.PlayerCamera.Follow = player;
        // 20 outranks the satellite camera's 10, so under Cinemachine's highest-priority rule the
        // player camera starts live.
        field.PlayerCamera.Priority = 20;
        field.SatelliteCamera = Make("Satellite camera", Vector3.zero).AddComponent<CinemachineCamera>();
        field.SatelliteCamera.Priority = 10;

        // Each spot's index becomes the satellite's Channel, pairing Satellite A with Channel 0
        // and so on; each frequency lies inside the 88–108 tuner range.
        var spots = new (string name, float x, float z, float frequency)[] { ("Satellite A", 45, 88, 91), ("Satellite B", 85, 50, 99), ("Satellite C", 20, 35, 105) };
        field.Satellites = spots.Select((s, channel) =>
        {
            var satellite = Make(s.name, new Vector3(s.x, Height(s.x, s.z) + 1, s.z)).AddComponent<Satellite>()
                .Set("_player", player).Set("_falloffCurve", AnimationCurve.Linear(0, 0, 1, 1));
            satellite.Frequency = s.frequency;
            satellite.Channel = channel;
            var zone = satellite.gameObject;
            var trigger = zone.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 4;
            zone.AddComponent<SatelliteTurnOffService>()
                .Set("_satellite", satellite).Set("_turnoffSound", zone.AddComponent<AudioSource>())
                .Set("_turnoffClip", Asset<AudioClip>("Satellite off")).Set("_turnoffCurve", AnimationCurve.Linear(0, 0, 1, 1));
            zone.AddComponent<SatteliteFocuser>().Set("_playerCamera", field.PlayerCamera).Set("_satelliteCamera", field.SatelliteCamera);
            return satellite;
        }).ToArray();

        // The locator tracks the Body transform, 1 m above the player root that each satellite
        // receives as _player.
        new GameObject("Satellite locator").AddComponent<SatelliteLocator>()
            .Set("_satellites", field.Satellites.ToList()).Set("_player", field.Body)
            .Set("_camera", field.SatelliteCamera).Set("_radio", field.Radio);
        new GameObject("Satellite counter").AddComponent<SatelliteCounter>().Set("_allSatelliteCount", 3);
    }

    /// <summary>PlayerMotor's private Foot array, each foot with its IK target.</summary>
    public static Array Feet(params Transform[] targets)
    {
        // Foot is a private nested type, so it is found by name and instantiated through
        // reflection.
        var footType = typeof(PlayerMotor).GetNestedType("Foot", BindingFlags.NonPublic);
        // CreateInstance gives a real Foot array rather than object[], which FieldInfo.SetValue
        // needs in order to store it in the motor's _feet field.
        var feet = Array.CreateInstance(footType, targets.Length);
        for (int i = 0; i < targets.Length; i++)
        {
            var foot = Activator.CreateInstance(footType);
            footType.GetField("ikTarget").SetValue(foot, targets[i]);
            feet.SetValue(foot, i);
        }
        return feet;
    }

    public static string Status()
    {
        var scene = SceneManager.GetActiveScene().name;
        // Every line starts with the unscaled time and scene name, e.g. "[12.50] FieldTest"; other
        // scenes stop there.
        var line = string.Format(CultureInfo.InvariantCulture, "[{0:0.00}] {1}", Time.unscaledTime, scene);
        if (scene != "FieldTest") return line;
        var f = Field;
        // The heading is atan2(x, z) in degrees, clockwise from +z: forward (1, 0, 0) gives 90,
        // (-1, 0, 0) gives -90. Adding 0.0 turns a rounded -0 into 0 so it does not print as "-0".
        var forward = f.Body.forward;
        // Lists the instanced draw calls of the last completed frame; the grass figures are the
        // sum of their instance counts and the number of calls.
        var draws = Graphics.lastFrame;
        return line + string.Format(CultureInfo.InvariantCulture,
            " | player {0} facing {1:0}° feet {2} {3} steps {4}+{5}" +
            " | radio {6} {7:0.00} alpha {8:0.00} noise {9:0.00} channels {10}" +
            " | satellite camera follows {11}, priorities player {12} satellite {13} | satellites on {14}" +
            " | paused {15} timeScale {16} cursor {17} {18} | grass {19} in {20} calls | fence {21} posts",
            f.Player.position, Math.Round(Math.Atan2(forward.x, forward.z) * 180 / Math.PI) + 0.0, f.Feet[0].position, f.Feet[1].position, f.Steps[0], f.Steps[1],
            f.Radio.IsTurnedOn ? "on" : "off", f.Radio.Tune, f.SliderBackground.color.a, f.Noise.volume,
            string.Join(" ", f.Channels.Select(c => c.volume.ToString("0.00", CultureInfo.InvariantCulture))),
            f.SatelliteCamera.Follow ? f.SatelliteCamera.Follow.name : "nothing", f.PlayerCamera.Priority, f.SatelliteCamera.Priority,
            f.Satellites.Count(s => s.IsOn), f.PauseMenu.activeSelf ? "yes" : "no", Time.timeScale,
            Cursor.visible ? "shown" : "hidden", Cursor.lockState, draws.Sum(d => d.count), draws.Count, f.Fence.transform.childCount);
    }
}
