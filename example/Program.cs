// The host's part. Unity would load the scripts of src/ from a scene file and run them; this builds
// that scene of the real scripts, with the values a scene file would hold, and plays frames on the
// engine's stand-in (stubs/UnityEngine). Each line of standard input is
//   FRAMES VERTICAL HORIZONTAL WHEEL_RPM [KEY ...]
// and is answered with one status line of what the scripts have set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Host owns one built scene. Build fills the fields below and Play drives frames on them. Status
/// reads back what the scripts set. The fields are reassigned on every rebuild, so they always
/// point at the current scene's objects.
/// </summary>
public class Host
{
    /// <summary>
    /// The key is also the scene name Build activates, and it decides the extras. "wild" and
    /// "cookie" get engine sound; only "wild" gets brake lights, exhaust, the anti-roll bar and
    /// dust.
    /// </summary>
    public static readonly Dictionary<string, Type> Cars = new Dictionary<string, Type>
    {
        ["wild"] = typeof(Wild.VehicleController),
        ["cookie"] = typeof(CookieTruck.VehicleControllerCookie),
        ["201"] = typeof(Wild.Tutorial201.VehicleController),
        ["202"] = typeof(Wild.Tutorial202.VehicleController),
        ["301"] = typeof(Wild.Tutorial301.VehicleController),
        ["302"] = typeof(Wild.Tutorial302.VehicleController),
    };
    /// <summary>
    /// Order matters: an even index is a left wheel and an index below 2 is a front wheel. The
    /// names are also the prefixes Serialize matches against field names in wheelConfig and
    /// particleEffects.
    /// </summary>
    static readonly string[] corners = { "frontLeft", "frontRight", "rearLeft", "rearRight" };
    /// <summary>
    /// Labels parallel to corners, used only in Status.
    /// </summary>
    static readonly string[] cornerLabels = { "FL", "FR", "RL", "RR" };

    public readonly string scene;
    public GameObject car;
    public MonoBehaviour controller;
    public Rigidbody body;
    public GameObject centerOfMass;
    public WheelCollider[] wheels;      // front left, front right, rear left, rear right
    public Transform[] wheelMeshes;
    public GameObject[] goods;
    public AudioSource engineMain, engineStart;
    public Renderer[] brakeLights;
    public ParticleSystem exhaust;
    public ParticleSystem[] dust;
    /// <summary>
    /// How many scene loads Play has already rebuilt for. It starts at 0, matching the loadCount
    /// that EngineLoop.Reset clears.
    /// </summary>
    int loadsSeen;

    public static void Main(string[] args)
    {
        if (args.Length != 1 || !Cars.ContainsKey(args[0]))
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- " + string.Join("|", Cars.Keys));
            Environment.Exit(2);
        }
        var host = new Host(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines are skipped because Play would throw on words[0] of an empty split.
            if (line.Trim().Length > 0) Console.WriteLine(host.Play(line));
        }
    }

    public Host(string scene)
    {
        this.scene = scene;
        // Clears the static world first so time, input, the cursor and loadCount start from zero
        // for this host.
        EngineLoop.Reset();
        Build();
    }

    void Build()
    {
        // Scripts reading GetActiveScene see this key. A rebuild calls it again, so the host's key
        // wins over any name a script passed to LoadScene.
        SceneManager.SetActiveScene(scene);
        // Goods start inactive; LoadingGoods toggles them, and Status lists the active ones by
        // name.
        goods = new[] { "Box", "Barrel", "Crate" }.Select(n => new GameObject(n)).ToArray();
        foreach (var item in goods) item.SetActive(false);
        var props = new GameObject("SceneProps");
        props.AddComponent<MouseLock>();
        props.AddComponent<LoadingGoods>().objectsToToggle.AddRange(goods);

        // Inactive until the scene's values are in, so Awake sees them as it does on a scene load.
        car = new GameObject("Car");
        car.SetActive(false);
        body = car.AddComponent<Rigidbody>();
        controller = (MonoBehaviour)car.AddComponent(Cars[scene]);
        centerOfMass = new GameObject("CenterOfMass");
        centerOfMass.transform.position = new Vector3(0, 0.4f, 0.2f);
        // Serialize does nothing when the controller has no matching field, so such a controller
        // keeps its own default.
        Serialize(controller, "centerOfMassObject", centerOfMass);
        Serialize(controller, "gearRatios", new[] { 3.5f, 2.2f, 1.5f, 1.1f, 0.9f });
        Serialize(controller, "gearRatioReverse", 3.0f);

        // Replaces the wheelConfig field with a fresh instance that the loop below fills.
        var wheelConfig = Section(controller, "wheelConfig");
        wheels = new WheelCollider[4];
        wheelMeshes = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            var wheel = wheels[i] = new GameObject(corners[i]).AddComponent<WheelCollider>();
            // For i=0 this gives (-0.75, 0, 1.25), front left; for i=3 it gives (0.75, 0, -1.25),
            // rear right: a 1.5 track and a 2.5 wheelbase.
            wheel.transform.position = new Vector3(i % 2 == 0 ? -0.75f : 0.75f, 0, i < 2 ? 1.25f : -1.25f);
            wheel.radius = 0.35f;
            wheel.suspensionDistance = 0.3f;
            // Level ground: every wheel grounded at half its suspension travel.
            wheel.isGrounded = true;
            // y = 0 - (0.35 + 0.3/2) = -0.5, which GetGroundHit returns while isGrounded is true.
            wheel.groundHit.point = wheel.transform.position - Vector3.up * (wheel.radius + wheel.suspensionDistance / 2);
            wheelMeshes[i] = new GameObject(corners[i] + "Mesh").transform;
            // Both calls use the same prefix. The type check in Serialize sends the collider and
            // the mesh Transform to different fields.
            Serialize(wheelConfig, corners[i], wheel);
            Serialize(wheelConfig, corners[i], wheelMeshes[i]);
        }

        if (scene == "wild" || scene == "cookie")
        {
            var sound = car.AddComponent(scene == "wild" ? typeof(Wild.EngineSound) : typeof(CookieTruck.EngineSoundCookie));
            // The assignments inside the calls keep the sources for Status, which reports them
            // only when engineMain is set.
            Serialize(sound, "engineMainAudio", engineMain = car.AddComponent<AudioSource>());
            Serialize(sound, "engineStartAudio", engineStart = car.AddComponent<AudioSource>());
        }
        if (scene == "wild")
        {
            var carLight = car.AddComponent<Wild.CarLight>();
            carLight.brakeLightColor = Color.red;
            carLight.brakeLights = brakeLights = new[] { "BrakeLightL", "BrakeLightR" }
                .Select(n => new GameObject(n).AddComponent<Renderer>()).ToArray();

            exhaust = new GameObject("Exhaust").AddComponent<ParticleSystem>();
            var emission = exhaust.emission;
            emission.rateOverTimeMultiplier = 10;
            car.AddComponent<Wild.VehicleParticles>().exhaustParticleSystem = exhaust;

            var antiRollBar = car.AddComponent<AntiRollBar>();
            // Only the front pair is linked.
            antiRollBar.WheelL = wheels[0];
            antiRollBar.WheelR = wheels[1];

            var particleEffects = Section(controller, "particleEffects");
            dust = corners.Select(c => new GameObject(c + "Dust").AddComponent<ParticleSystem>()).ToArray();
            for (int i = 0; i < 4; i++) Serialize(particleEffects, corners[i] + "Dust", dust[i]);
        }
        // Activated only after every value above is in place.
        car.SetActive(true);
    }

    /// <summary>Holds the line's axes and keys for its frames, with every wheel at its rpm.</summary>
    public string Play(string line)
    {
        // For example, "60 1 0 300 Space" means 60 frames, vertical 1, horizontal 0, 300 rpm and
        // the Space key. Enum.Parse throws on an unknown key name.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = int.Parse(words[0], CultureInfo.InvariantCulture);
        Input.SetAxis("Vertical", float.Parse(words[1], CultureInfo.InvariantCulture));
        Input.SetAxis("Horizontal", float.Parse(words[2], CultureInfo.InvariantCulture));
        float rpm = float.Parse(words[3], CultureInfo.InvariantCulture);
        Input.SetKeys(words.Skip(4).Select(Enum.Parse<KeyCode>).ToArray());

        for (int i = 0; i < frames; i++)
        {
            // What the physics engine would report for wheels turning at that rpm.
            foreach (var wheel in wheels) wheel.rpm = rpm;
            // Forward speed from wheel rpm, v = 2πr·rpm/60. With r = 0.35 and 300 rpm, that is
            // 2π·0.35·5 ≈ 11.0 along z.
            body.velocity = new Vector3(0, 0, 2 * Mathf.PI * wheels[0].radius * rpm / 60);
            EngineLoop.Frame();
            // Checked after each frame, so the rest of the line's frames run on the rebuilt scene.
            // Several loads in one frame cause one rebuild, because loadsSeen jumps straight to
            // loadCount.
            if (SceneManager.loadCount > loadsSeen)
            {
                // The scene a script asked for is loaded afresh.
                loadsSeen = SceneManager.loadCount;
                // Unload drops objects and coroutines but keeps time, input and loadCount, so the
                // frame count carries on across the reload.
                EngineLoop.Unload();
                Build();
            }
        }
        return Status();
    }

    public string Status()
    {
        // Each wheel's part reads like "FL torque 150.0 brake 0 steer 0.00".
        var parts = Enumerable.Range(0, 4).Select(i => string.Format(CultureInfo.InvariantCulture,
            "{0} torque {1:F1} brake {2:F0} steer {3:F2}", cornerLabels[i], wheels[i].motorTorque,
            wheels[i].brakeTorque, wheels[i].steerAngle)).ToList();
        // Call yields null when the controller has no public GetRPM, so this part appears only for
        // controllers that have one and return a float.
        if (Call("GetRPM") is float rpm)
            parts.Add(string.Format(CultureInfo.InvariantCulture, "rpm {0:F0} braking {1} moving {2}",
                rpm, Call("GetBraking"), Call("GetStartMoving")));
        if (engineMain)
            parts.Add(string.Format(CultureInfo.InvariantCulture, "start {0} main {1} pitch {2:F2}",
                engineStart.isPlaying, engineMain.isPlaying, engineMain.pitch));
        if (brakeLights != null)
            parts.Add("lights " + string.Join(" ", brakeLights.Select(BrakeLight)));
        if (exhaust)
            parts.Add(string.Format(CultureInfo.InvariantCulture, "exhaust {0:F2}", exhaust.emission.rateOverTimeMultiplier));
        if (dust != null)
            parts.Add("dust " + Names(Enumerable.Range(0, 4).Where(i => dust[i].isPlaying).Select(i => cornerLabels[i])));
        parts.Add($"cursor {Cursor.lockState} goods {Names(goods.Where(g => g.activeSelf).Select(g => g.name))} loads {SceneManager.loadCount}");
        return string.Join(" | ", parts);
    }

    public static Color BrakeLight(Renderer brakeLight)
    {
        var block = new MaterialPropertyBlock();
        brakeLight.GetPropertyBlock(block);
        // Reads the emission colour from whatever property block the renderer holds.
        return block.GetColor("_EmissionColor");
    }

    /// <summary>
    /// The sequence is enumerated twice, once by Any and once by Join.
    /// </summary>
    static string Names(IEnumerable<string> names) => names.Any() ? string.Join(",", names) : "none";

    /// <summary>
    /// Only public instance methods are found; the null-conditional turns a missing method into
    /// null.
    /// </summary>
    public object Call(string method) => controller.GetType().GetMethod(method)?.Invoke(controller, null);

    // As Unity's deserializer does: a field found by its name (the truck's carry a label after it)
    // and type, private or not; a controller without such a field keeps its own.
    public static void Serialize(object target, string name, object value) =>
        Fields(target).FirstOrDefault(f => f.Name.StartsWith(name) && f.FieldType.IsInstanceOfType(value))
            ?.SetValue(target, value);

    static object Section(object target, string name)
    {
        // First throws when the field is absent, so Section requires the controller to declare it.
        var field = Fields(target).First(f => f.Name == name);
        // The true argument allows a non-public parameterless constructor.
        var section = Activator.CreateInstance(field.FieldType, true);
        field.SetValue(target, section);
        return section;
    }

    /// <summary>
    /// Private fields that a base class declares are not returned by GetFields here, so Serialize
    /// cannot reach them.
    /// </summary>
    static FieldInfo[] Fields(object target) =>
        target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
}
