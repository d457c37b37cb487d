// The host's part: the game's only scene, built in code as the engine would load it. Every public
// field of planetScript is set, and every tagged object and prefab that its code finds is here.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each call to build makes a new scene. The tags set here are how the scripts and the host find
/// their objects.
/// </summary>
public static class scene
{
    /// <summary>
    /// Objects get the tag "Untagged" unless one is given, and x and y are positions relative to
    /// the parent.
    /// </summary>
    private static GameObject make(string name, GameObject parent = null, string tag = "Untagged", float x = 0, float y = 0, float scale = 1)
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.localPosition = new Vector3(x, y);
        go.transform.localScale = new Vector3(scale, scale, 1);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
            // The position is set again after SetParent, so the object sits at x, y relative to
            // its parent whatever SetParent did to the position.
            go.transform.localPosition = new Vector3(x, y);
        }
        return go;
    }

    private static Text text(string name, GameObject parent, string value = "")
    {
        Text t = make(name, parent).AddComponent<Text>();
        t.text = value;
        return t;
    }

    /// <summary>A button with a CanvasGroup and a label.</summary>
    private static GameObject button(string name, GameObject parent, float scale = 1)
    {
        // The CanvasGroup is what publicAction.fade changes and what the host's alpha check reads.
        // The label starts empty, so show lists no text for it.
        GameObject go = make(name, parent, scale: scale);
        go.AddComponent<Button>();
        go.AddComponent<CanvasGroup>();
        text(name + "Label", go);
        return go;
    }

    /// <summary>
    /// Buttons made here start at scale 0, hidden until the game scales them up, and are named with
    /// a number from 0: "testamentButton0" to "testamentButton3".
    /// </summary>
    private static GameObject[] buttons(string name, GameObject parent, int count, float scale = 0)
    {
        GameObject[] result = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            result[i] = button(name + i, parent, scale);
        }
        return result;
    }

    private static GameObject prefab(string name, string tag, float x, float y)
    {
        GameObject go = make(name, tag: tag, x: x, y: y);
        go.AddComponent<SpriteRenderer>();
        return go.asPrefab();
    }

    private static ParticleSystem particles(string name, string tag)
    {
        return make(name, tag: tag).AddComponent<ParticleSystem>();
    }

    private static SpriteRenderer smog(string name)
    {
        SpriteRenderer sprite = make(name).AddComponent<SpriteRenderer>();
        // The smog starts fully transparent, and its fogScript drifts only once isMove is set.
        sprite.color = new Color(1, 1, 1, 0);
        sprite.gameObject.AddComponent<fogScript>();
        return sprite;
    }

    private static GameObject panelPrefab(string name)
    {
        GameObject panel = make(name);
        text(name + "Text", panel);
        // The panel is registered under "Prefabs/" plus its name, so a lookup by that path finds
        // it. Clearing the registry at the start of build drops a previous scene's panels.
        Resources.prefabs["Prefabs/" + name] = panel.asPrefab();
        return panel;
    }

    public static planetScript build()
    {
        Resources.prefabs.Clear();
        // The same four leg names serve the tank's legs and the broken-tank prefab's legs: two
        // front, then two back.
        string[] legNames = { "legF0", "legF1", "legB0", "legB1" };

        GameObject mainCamera = make("Main Camera", tag: "MainCamera");
        // The camera sits at z -10, the depth that moveTo3 keeps when the camera moves.
        mainCamera.transform.localPosition = new Vector3(0, 0, -10);
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CRT>();
        make("Sub Camera", tag: "SubCamera").AddComponent<CRT>();

        GameObject planetObject = make("planet");
        planetScript planet = planetObject.AddComponent<planetScript>();
        // A straight curve from (0, 0) to (1, 1): Evaluate(t) gives t back.
        planet.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        planet.landObjSprites = new Sprite[0];
        planet.objPrefabs = new[] { prefab("rock", "Object", 0, -2), prefab("pole", "Object", 0, -1.5f) };
        planet.backObjPrefabs = new[] { prefab("hill", "Object", 0, -0.5f), prefab("wreck", "Object", 0, -0.8f) };
        planet.buildingPrefabs = new[] { prefab("tower", "Object", 0, 0.5f), prefab("ruin", "Object", 0, 0.2f) };
        // The debris starts at x 12, and tankScript removes scenery once it passes x -12. At speed
        // 1 and boost 1 it crosses those 24 units in 24 seconds.
        planet.debrisPrefab = prefab("debris", "Object", 12, -2);
        planet.homePrefab = prefab("home", "Object", 2, -1);
        GameObject breakTank = prefab("breakTank", "Object", 0, -1.5f);
        foreach (string legName in legNames)
        {
            // The broken tank's legs are children tagged "BreakTank", named as the walking tank's
            // legs are.
            make(legName, breakTank, "BreakTank").asPrefab();
        }
        planet.breakTankPrefab = breakTank;
        planet.audioPlayerPrefabs = make("audioPlayer");
        planet.audioPlayerPrefabs.AddComponent<AudioSource>();
        planet.audioPlayerPrefabs.asPrefab();
        panelPrefab("permissionAlertPanel");
        panelPrefab("shouldPermissionAlertPanel");

        planet.bgmPlayer = make("bgmPlayer").AddComponent<AudioSource>();
        planet.sePlayer = make("sePlayer").AddComponent<AudioSource>();
        // Three rain systems share the "RainParticle" tag. The two snow systems are set in no
        // field, so only the "SnowParticle" tag reaches them.
        planet.rainParticles = new[] { particles("rain", "RainParticle"), particles("rainSplash", "RainParticle"), particles("rainMist", "RainParticle") };
        particles("mainSnow", "SnowParticle");
        particles("snow", "SnowParticle");
        planet.smogs = new[] { smog("smog0"), smog("smog1") };

        GameObject tankObject = make("tank", tag: "Tank", x: -4.38f, y: -1.5f, scale: 0.277f);
        tankScript tank = tankObject.AddComponent<tankScript>();
        tank.planet = planet;
        // Leg order follows legNames: legsF holds legF0 and legF1, legsB holds legB0 and legB1.
        // tankScript lifts legsF[0] together with legsB[1].
        tank.legsF = new[] { make(legNames[0], tankObject, "TankParts"), make(legNames[1], tankObject, "TankParts") };
        tank.legsB = new[] { make(legNames[2], tankObject, "TankParts"), make(legNames[3], tankObject, "TankParts") };

        GameObject canvas = make("canvas", tag: "Canvas");
        planet.canvas = canvas;
        GameObject loading = make("loading", canvas);
        planet.loadObjects = new[] { loading, make("spinner0", loading), make("spinner1", loading) };
        text("loadingText", loading, "よみこみちゅう");
        planet.testText = text("testText", canvas);
        planet.debugWeatherText = text("debugWeatherText", canvas);
        // quitGroup has no parent and starts at scale 0, so it stays hidden until it is scaled up.
        planet.quitGroup = make("quitGroup", scale: 0);
        text("quitText", planet.quitGroup, "おわりますか");
        planet.weatherText = text("weatherText", canvas);
        planet.weatherDetailText = text("weatherDetailText", canvas);
        // The detail text starts at scale 0, so show leaves it out.
        planet.weatherDetailText.transform.localScale = Vector2.zero;
        planet.weatherErrorText = text("weatherErrorText", canvas);
        planet.firstButton = button("firstButton", canvas);
        planet.tankButtonGroup = make("tankButtonGroup", canvas);
        // Alpha 0 hides tankButton, upCameraButton and the boost group until the group fades in.
        // tankButton itself is set in no field.
        planet.tankButtonGroup.AddComponent<CanvasGroup>().alpha = 0;
        button("tankButton", planet.tankButtonGroup);
        planet.upCameraButton = button("upCameraButton", planet.tankButtonGroup);
        planet.boostGroup = make("boostGroup", planet.tankButtonGroup);
        planet.boostButton = button("boostButton", planet.boostGroup);
        planet.boostDurationLabel = text("boostDurationLabel", planet.boostGroup);
        planet.boostDurationLabel.transform.localScale = Vector2.zero;
        // Both debris buttons start at scale 0.
        planet.debrisButton = button("debrisButton", canvas, 0);
        planet.tankDebrisButton = button("tankDebrisButton", canvas, 0);

        // At y 1100 the whole testament area is off the screen for show. Inside it, the reading
        // part at x 2000 and the purchase part at x -2000 stay off the screen until they are moved
        // as well.
        planet.testamentGroup = make("testamentGroup", canvas, y: 1100);
        planet.debrisTestamentGroup = make("debrisTestamentGroup", planet.testamentGroup, scale: 0);
        planet.testamentButtons = buttons("testamentButton", planet.debrisTestamentGroup, 4);
        planet.getTestamentGroup = make("getTestamentGroup", planet.testamentGroup, scale: 0);
        planet.getTestamentButtons = buttons("getTestamentButton", planet.getTestamentGroup, 3);
        GameObject reading = make("reading", planet.testamentGroup, x: 2000);
        scenarioScript scenario = make("scenario", reading).AddComponent<scenarioScript>();
        // The scenario's Text is a child of its own object. Its planet link lets a debris
        // message's end call planet.scenarioSkip.
        scenario.text = text("scenarioText", scenario.gameObject);
        scenario.planet = planet;
        planet.scenario = scenario;
        planet.skipButton = button("skipButton", reading, 0);
        planet.pickGroup = make("pickGroup", reading, scale: 0);
        text("pickText", planet.pickGroup, "もちかえりますか");
        GameObject purchase = make("purchaseGroup", planet.testamentGroup, x: -2000);
        // The purchase buttons get scale 1, unlike the other button rows; their group's x -2000 is
        // what hides them.
        planet.purchaseButtons = buttons("purchaseButton", purchase, 3, 1);
        planet.noReadAlertGroup = make("noReadAlertGroup", canvas, y: 1100, scale: 0);
        text("noReadText", planet.noReadAlertGroup, "よんでいない　ざんがい　が　あります");

        // The keyboard also starts at y 1100 and scale 0, and its tag is the one the host looks
        // for.
        GameObject keybordObject = make("keybord", canvas, "Keybord", y: 1100, scale: 0);
        keybordScript keybord = keybordObject.AddComponent<keybordScript>();
        keybord.text = text("draftText", keybordObject);
        keybord.planet = planet;
        planet.putTestamentButtons = buttons("putTestamentButton", keybordObject, 3);
        planet.sendErrorText = text("sendErrorText", keybordObject);

        // Both plug-ins report back by message to planetObject, so rewardCallBack and
        // purchaseComplete reach the planetScript on it.
        make("adfuri", tag: "Adfuri").AddComponent<AdfurikunMovieRewardUtility>().callbackObject = planetObject;
        make("purchaser", tag: "Purchaser").AddComponent<Purchaser>().callbackObject = planetObject;
        return planet;
    }
}
