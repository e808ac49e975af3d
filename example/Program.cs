// The start: it does the engine's part for the game's scripts. It builds the scene in code, plays it
// frame by frame from typed keys and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads one command per line, runs the matching number of fixed frames with that input, then
/// prints the state of the scene, so the game's scripts run without a player or renderer.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each movement key drives one axis at full deflection, +1 or -1, for every frame of its line;
    /// the axis goes back to 0 once those frames have run.
    /// </summary>
    static readonly Dictionary<string, (string axis, float value)> Moves = new()
    {
        ["w"] = ("Vertical", 1), ["s"] = ("Vertical", -1), ["a"] = ("Horizontal", -1), ["d"] = ("Horizontal", 1),
    };

    /// <summary>
    /// One key can press several buttons at once: space counts as both Jump and Space. A pressed
    /// button is down only in the first frame of its line, because Engine.Frame clears the pressed
    /// set after each frame.
    /// </summary>
    static readonly Dictionary<string, string[]> Buttons = new()
    {
        ["space"] = new[] { "Jump", "Space" }, ["esc"] = new[] { "Escape" }, ["fire"] = new[] { "Fire1" },
        ["1"] = new[] { "Change1" }, ["2"] = new[] { "Change2" },
    };

    public static void Main() => Play(Console.In);

    public static void Play(TextReader input)
    {
        // Level.Build is the only scene, at build index 0, so it is built and its scripts get
        // Start before the first command is read.
        Engine.Start(Level.Build);
        Console.WriteLine("keys: w a s d | look DX DY | space | esc | fire | 1 | 2, each for a frame or 'for N' seconds | wait N");
        for (string line; (line = input.ReadLine()) != null;)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // The word after 'for' is the duration; 'for' as the first word does not count,
            // because index 0 holds the command itself.
            int held = Array.IndexOf(words, "for");
            // Example: 'w for 0.5' gives 0.5 seconds, 'wait 2' gives 2 seconds with no input, and
            // a bare 'fire' gives one frame's time, 0.02.
            float seconds = words[0] == "wait" ? float.Parse(words[1]) : held > 0 ? float.Parse(words[held + 1]) : Engine.FrameTime;
            if (Moves.TryGetValue(words[0], out var move)) Engine.SetAxis(move.axis, move.value);
            else if (Buttons.TryGetValue(words[0], out string[] buttons)) Array.ForEach(buttons, Engine.Press);
            else if (words[0] == "look")
            {
                Engine.SetAxis("Mouse X", float.Parse(words[1]));
                Engine.SetAxis("Mouse Y", float.Parse(words[2]));
            }
            else if (words[0] != "wait")
            {
                Console.WriteLine("unknown: " + line);
                // An unknown command runs no frame and prints no state.
                continue;
            }
            // Seconds become whole frames by rounding, with at least one: 0.5 / 0.02 gives 25
            // frames, and 0.01 rounds to 0 and is raised to 1.
            for (int frame = Math.Max(1, (int)MathF.Round(seconds / Engine.FrameTime)); frame > 0; frame--) Engine.Frame();
            // Axes stay set through every frame of the line, so 'look 5 0 for 1' applies Mouse X 5
            // for 50 frames; zeroing them here keeps the next line from inheriting them.
            foreach (string axis in new[] { "Vertical", "Horizontal", "Mouse X", "Mouse Y" }) Engine.SetAxis(axis, 0);
            Show();
        }
    }

    static void Show()
    {
        // Only objects active in their hierarchy are printed, so the children of a hidden parent
        // are left out.
        GameObject[] shown = Engine.Objects.Where(o => o.activeInHierarchy).ToArray();
        // GameObject.Find sees only live, active objects, so this line needs the Game Manager
        // built by Level.Build to be live and active.
        var manager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        var texts = shown.Select(o => o.GetComponent<Text>()).Where(t => t != null).Select(t => t.text);
        // Every visible Text is printed in scene order, and the lights report follows the
        // container's own active flag, not its hierarchy.
        Console.WriteLine($"time {Time.timeSinceLevelLoad:0.00} | {string.Join(" | ", texts)} | lights {(manager.lightsContainer.activeSelf ? "on" : "off")}");
        foreach (GameObject o in shown)
        {
            // The facing is the forward direction of the first active object named Camera, which
            // Level.Build makes a child of the player.
            if (o.GetComponent<Player>()) Console.WriteLine($"player {o.transform.position} facing {GameObject.Find("Camera").transform.forward}");
            if (o.GetComponent<Enemy>()) Console.WriteLine($"zombie {o.transform.position}");
            if (o.GetComponent<Pickup>() is Pickup p) Console.WriteLine($"pickup {p.pickupType} {p.pickupPrefab.name} {o.transform.position}");
        }
    }
}

// The scene, built in code as the editor would have saved it. Nothing is drawn: art and sound clips
// are blank placeholders that carry a name.
public static class Level
{
    /// <summary>
    /// Objects become live as they are made; the order matters because later Set calls hand earlier
    /// objects to script fields, and templates leave the scene only after all their pieces exist.
    /// </summary>
    public static void Build()
    {
        // A 200 by 1 by 200 box centred at y -0.5, so its top is at y 0, where everything else
        // stands.
        GameObject terrain = Make("Terrain", null, new Vector3(0, -0.5f, 0));
        // In the Physics stub, NameToLayer registers the Terrain layer on first use, so later
        // masks for that name find it.
        terrain.layer = LayerMask.NameToLayer("Terrain");
        terrain.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);

        GameObject zombie = Make("Zombie", null, default, "Enemy");
        GameObject model = Make("Model", zombie.transform);
        model.AddComponent<Animator>();
        zombie.AddComponent<Rigidbody>();
        // The box is 1.8 high and centred 0.9 up, so its bottom is at the zombie's origin and it
        // rests on the ground at y 0.
        Box(zombie, new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.6f));
        Set(zombie.AddComponent<Enemy>(), "_model", model, "_moans", new[] { Clip("moan 1"), Clip("moan 2") });

        // Rock and knife differ only in the impact behaviour and whether they spin; the behaviour
        // is given by name, and Set turns it into the enum value if the field is an enum.
        GameObject rock = Thrown("Rock", "Destroy", false), knife = Thrown("Knife", "Stick", true);
        GameObject bat = Make("Bat"), slingshot = Make("Slingshot");
        Set(bat.AddComponent<Weapon>(), "isMelee", true, "meleeDistance", 2.5f, "meleeDamage", 50f);
        Set(slingshot.AddComponent<Weapon>(), "_projectileSpawnPoint", Make("Spawn Point", slingshot.transform, new Vector3(0, 0.1f, 0.3f)));

        GameObject pickup = Make("Pickup", null, default, "Pickup");
        Box(pickup, new Vector3(0, 1, 0), new Vector3(1, 2, 1)).isTrigger = true;
        Set(pickup.AddComponent<Pickup>(), "_attachPoint", Make("Attach Point", pickup.transform, new Vector3(0, 1, 0)));
        // Engine.Prefab takes these roots and their children out of the live scene, so they never
        // update or collide and serve only as templates to copy.
        Array.ForEach(new[] { zombie, rock, knife, bat, slingshot, pickup }, Engine.Prefab);
        Set(Make("Pickup Spawner", null, new Vector3(0, 0, 6)).AddComponent<PickupSpawner>(), "_guaranteeOnInit", true,
            "_pickupPrefab", pickup, "_weaponPickups", new[] { bat, slingshot }, "_ammoPickups", new[] { rock });

        // The player starts at y 1: its capsule, radius 0.4 with the default height 2, then spans
        // y 0 to 2 and rests on the terrain top.
        GameObject player = Make("Player", null, new Vector3(0, 1, 0), "Player");
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>().radius = 0.4f;
        // A trigger box over the same space as the capsule gives the player trigger contacts
        // alongside its solid collision.
        Box(player, default, new Vector3(1, 2, 1)).isTrigger = true;
        GameObject camera = Make("Camera", player.transform, new Vector3(0, 0.6f, 0));
        camera.AddComponent<Camera>();
        GameObject armature = Make("Armature", player.transform);
        armature.AddComponent<Animator>();
        // The hand is a child of the camera, placed low, right and ahead of it, so anything
        // attached to it moves with the camera.
        Player script = Set(player.AddComponent<Player>(), "_cameraObject", camera, "_armature", armature,
            "_handAttachPoint", Make("Hand", camera.transform, new Vector3(0.3f, -0.3f, 0.5f)), "_slot1Prefab", bat,
            "_slot2Prefab", slingshot, "_ammo1Prefab", knife, "_ammo2Prefab", rock, "_whooshClip", Clip("whoosh"));

        GameObject lights = Make("Lights"), spawners = Make("Spawners");
        for (int i = 1; i <= 3; i++) Make("Light " + i, lights.transform);
        for (int i = 0; i < 2; i++)
        {
            // Spawner 1 sits at x 8 and Spawner 2 at x -8, both 20 ahead, with offsets 0 and 5;
            // each gets the zombie template and the live player script.
            Set(Make("Spawner " + (i + 1), spawners.transform, new Vector3(i == 0 ? 8 : -8, 0, 20)).AddComponent<EnemySpawner>(),
                "_enemyToSpawn", zombie.GetComponent<Enemy>(), "_player", script, "_offset", i * 5f);
        }
        // Built last and named Game Manager, the name Show looks up every time it prints.
        Set(Make("Game Manager").AddComponent<GameManager>(), "lightsContainer", lights, "spawnersContainer", spawners.transform,
            "_killText", Label("Kill Text", "kills: 0"), "_gameOverText", Label("Game Over Text", "GAME OVER - press space"),
            "killsToLightsEffect", 3, "killsToSpeedEffect", 5);
    }

    /// <summary>
    /// The constructor already puts the object in the scene; the position is local, so for a child
    /// it is measured from the parent.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 position = default, string tag = "Untagged")
    {
        var made = new GameObject(name) { tag = tag };
        made.transform.parent = parent;
        made.transform.localPosition = position;
        return made;
    }

    static BoxCollider Box(GameObject owner, Vector3 center, Vector3 size)
    {
        BoxCollider box = owner.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    static GameObject Thrown(string name, string collisionBehavior, bool spin)
    {
        GameObject thrown = Make(name);
        thrown.AddComponent<Rigidbody>();
        Box(thrown, default, new Vector3(0.1f, 0.1f, 0.1f));
        Set(thrown.AddComponent<Projectile>(), "_collisionBehavior", collisionBehavior, "_spinOnSpawn", spin);
        return thrown;
    }

    static Text Label(string name, string text)
    {
        Text label = Make(name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static AudioClip Clip(string name) => new() { name = name };

    // Sets fields by name, as the inspector would; an enum field takes its value's name.
    static T Set<T>(T script, params object[] fields)
    {
        // The arguments alternate name and value: ("isMelee", true, "meleeDistance", 2.5f) sets
        // two fields. Each name must be a field declared on T, public or not.
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo field = typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A value for an enum field must be the member's name as a string, such as "Destroy";
            // any other value is stored as given and must match the field's type.
            field.SetValue(script, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, (string)fields[i + 1]) : fields[i + 1]);
        }
        return script;
    }
}
