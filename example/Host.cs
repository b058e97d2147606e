// The host example: does Unity's part. It builds in code what the game's scene and prefabs hold, then runs
// frames in real time and reads typed commands, one a line, each followed by one frame:
//   tap Type.Method [arg]   calls the method on the first active component of that type (a button, an
//                           animation event or a caller); a Unity/NGUI message goes to the whole object
//   wait SECONDS | key KEYCODE | pause | show | quit
// Options: --data FOLDER (PlayerPrefs and the bundle cache; default ./data), --screen WIDTHxHEIGHT.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Game;
using UnityEngine;

/// <summary>
/// All members are static and work on the scene that the engine objects hold. BuildScene has to run
/// before Execute, Frame or Show, because Tap and Show find their components in that scene.
/// </summary>
public static class Host
{
    public static string DlcFolder = Path.Combine(AppContext.BaseDirectory, "dlc");

    public static void BuildScene(string dataFolder)
    {
        StandInPlayer.Reset();
        // The data folder is set before any frame runs, so GameLoader's Start reads the saved
        // state from it on the first frame.
        Application.persistentDataPath = dataFolder;

        var uiRoot = new GameObject("UI Root");
        uiRoot.AddComponent<ScreenResolution>();
        var soundManager = new GameObject("SoundManager").AddComponent<SoundManager>();
        soundManager.backgroundAudioClips = new[] { Blank("background") };

        // World3D is created inactive, filled and wired, and only activated at the end. In Unity
        // an inactive object's components are not woken until SetActive(true), so they wake with
        // every field already set.
        var world = Child(null, "World3D", false).AddComponent<World3D>();
        Fill(world);
        world.viewBounds.width = 1000;
        world.viewBounds.height = 1800;
        var animation = world.catModel.AddComponent<Animation>();
        // This puts that clip on layer 1, above layer 0 where "default" is crossfaded in.
        animation["mout1mute"].layer = 1;
        animation.CrossFade("default");
        var catEvent = world.catModel.AddComponent<OnCatEvent>();
        catEvent.cup = world.cup;
        catEvent.bubbleBottle = world.bottle.transform;
        catEvent.bubbleStick = world.stick.transform;
        foreach (var part in new[] { world.cup, world.bottle.transform, world.stick.transform }) part.gameObject.AddComponent<Renderer>();
        world.gameObject.SetActive(true);

        var sky = Child(null, "Sky").AddComponent<OnSkyEvent>();
        Fill(sky);
        sky.bigCloudsSpeed = 2;
        sky.smallCloudsSpeed = 5;

        // MainUI stays inactive until GameLoader's Start has loaded the bundles and calls
        // mainUI.SetActive(true), through the reference given at 82.
        var mainUI = Child(uiRoot, "MainUI", false);
        var mainScreen = mainUI.AddComponent<UIMainScreen>();
        Fill(mainScreen);
        var player = Child(mainUI, "PlayerMenu").AddComponent<PlayerMenu>();
        Fill(player);
        player.titleLabel.gameObject.AddComponent<UILocalize>();
        player.musicSliderState = player.musicSlider.gameObject.AddComponent<ObjectState>();
        var miniGame = Child(mainUI, "MiniGameMenu", false).AddComponent<MiniGameMenu>();
        // The bubble prefab is assigned before Fill, and Fill skips fields that are already set,
        // so the field is not replaced by a plain child object.
        miniGame.bubblePrefab = Prefab("Prefabs/MiniGame/Bubble", typeof(UISprite), typeof(Bubble));
        Fill(miniGame);
        // These cross links are set after Fill. PlayerMenu and MiniGameMenu each point at the
        // other, and the main screen is shared.
        player.mainScreen = mainScreen;
        player.miniGameMenu = miniGame;
        miniGame.playerMenu = player;
        miniGame.itemsPrefab = new List<GameObject> { Prefab("Prefabs/MiniGame/Item", typeof(UISprite), typeof(Rigidbody2D), typeof(Item)) };
        Fill(Child(mainUI, "UIPurchaseMenu").AddComponent<UIPurchaseMenu>());

        Prefab("Prefabs/MiniGame/BubbleSplash", typeof(SetParticleRenderLayerScript));
        // Every panel prefab gets a UIWidget first, because each panel's Show method anchors the
        // new instance through GetComponent<UIWidget>().SetAnchor.
        foreach (var panel in new[] { ("Prefabs/WarningMenu", typeof(WarningMenu)), ("PreloaderMenu", typeof(PreloaderMenu)),
            ("Prefabs/DownloadMenu", typeof(DownloadMenu)), ("Prefabs/Panels/InfoMenu", typeof(InfoMenu)),
            ("Prefabs/Panels/MiniGameLevelMenu", typeof(MiniGameLevelMenu)), ("Prefabs/Panels/MiniGameEnterNameMenu", typeof(MiniGameEnterNameMenu)),
            ("Prefabs/Panels/MiniGamePurchaseMenu", typeof(MiniGamePurchaseMenu)), ("Prefabs/Panels/SongsPurchaseMenu", typeof(SongsPurchaseMenu)),
            ("Prefabs/Panels/MiniGameTopTableMenu", typeof(MiniGameTopTableMenu)) })
            Fill(Prefab(panel.Item1, typeof(UIWidget), panel.Item2).GetComponent(panel.Item2));
        ((GameObject)Resources.Load("Prefabs/DownloadMenu")).GetComponent<DownloadMenu>().loadingContainer.AddComponent<UISprite>().spriteName = "loading";
        // Ten rows, row1 to row10, are added under the filled grid of the registered top table
        // prefab, and each row's own fields are filled.
        var topTable = ((GameObject)Resources.Load("Prefabs/Panels/MiniGameTopTableMenu")).GetComponent<MiniGameTopTableMenu>();
        for (int i = 1; i <= 10; i++) Fill(Child(topTable.grid.gameObject, "row" + i).AddComponent<MiniGameTopTableRecordRenderer>());

        var loader = Child(null, "GameLoader").AddComponent<GameLoader>();
        loader.dlcBaseUrl = "file://" + DlcFolder + "/";
        loader.mainUI = mainUI;
    }

    /// <summary>
    /// An inactive child is created active and then switched off.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Registering the object under its path makes Resources.Load(path) return it. The object is
    /// named after the last path segment, so "Prefabs/Panels/InfoMenu" gives "InfoMenu". Components
    /// are added in the order given.
    /// </summary>
    private static GameObject Prefab(string path, params Type[] components)
    {
        var go = new GameObject(Path.GetFileName(path));
        Resources.Register(path, go);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// 16000 samples at 8000 Hz in one channel gives a clip of two seconds.
    /// </summary>
    private static AudioClip Blank(string name) { return AudioClip.Create(name, 16000, 1, 8000, false, false); }

    /// <summary>Gives each unset public engine field a child object of its own, named after the field.</summary>
    private static void Fill(Component component)
    {
        foreach (var f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = f.FieldType;
            var value = f.GetValue(component);
            // A UnityEngine.Object value counts as set only when the engine's truth test passes,
            // so a destroyed object is refilled. Any other non-null value counts as set.
            // Value-type fields such as floats are boxed and are never null, so they are always
            // skipped.
            if (value is UnityEngine.Object existing ? existing : value != null) continue;
            if (type == typeof(GameObject)) f.SetValue(component, Child(component.gameObject, f.Name));
            else if (type == typeof(Transform)) f.SetValue(component, Child(component.gameObject, f.Name).transform);
            else if (type == typeof(AudioClip)) f.SetValue(component, Blank(f.Name));
            else if (type == typeof(List<AudioClip>)) f.SetValue(component, new List<AudioClip> { Blank(f.Name) });
            else if (type == typeof(List<Transform>) || type == typeof(Transform[]))
            {
                // Three children are named after the field with 1 to 3 added, so a field "clouds"
                // gives clouds1, clouds2 and clouds3.
                var parts = Enumerable.Range(1, 3).Select(i => Child(component.gameObject, f.Name + i).transform).ToList();
                f.SetValue(component, type.IsArray ? parts.ToArray() : (object)parts);
            }
            else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameObject).Assembly)
                f.SetValue(component, Child(component.gameObject, f.Name).AddComponent(type));
        }
    }

    /// <summary>Carries out one command and runs one frame; returns what `show` prints.</summary>
    public static string Execute(string line)
    {
        // The line is split into at most three words, so "tap Type.Method two words" keeps "two
        // words" as one argument.
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        string output = null;
        // A blank line runs no frame.
        if (words.Length == 0) return null;
        switch (words[0])
        {
            case "tap": Tap(words[1], words.Length > 2 ? words[2] : null); break;
            case "wait":
                // The loop runs frames until the time has passed or quit is requested. Each frame
                // takes at least the 15 ms sleep in Frame.
                var until = DateTime.Now.AddSeconds(double.Parse(words[1], CultureInfo.InvariantCulture));
                while (DateTime.Now < until && !StandInPlayer.QuitRequested) Frame();
                break;
            // Key names are matched without regard to case.
            case "key": StandInPlayer.HoldKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
            case "pause":
                // Pause and resume are both sent before the single frame that follows.
                StandInPlayer.Broadcast("OnApplicationPause", true);
                StandInPlayer.Broadcast("OnApplicationPause", false);
                break;
            case "show": output = Show(); break;
            // Quit returns at once, so no frame follows it.
            case "quit": StandInPlayer.QuitRequested = true; return null;
            default: Debug.Log("Unknown command: " + line); break;
        }
        // Every other command runs exactly one frame afterwards, including an unknown one.
        Frame();
        return output;
    }

    public static void Frame()
    {
        StandInPlayer.RunFrame();
        // The 15 ms sleep caps the loop at about 66 frames a second. Frame work makes it fewer.
        Thread.Sleep(15);
    }

    private static void Tap(string target, string argument)
    {
        // The text before the last dot is the type's simple name, and the rest is the method's
        // name. The first type in the game or engine assembly with that name wins.
        int dot = target.LastIndexOf('.');
        var type = new[] { typeof(GameLoader).Assembly, typeof(GameObject).Assembly }
            .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == target.Substring(0, dot));
        MethodInfo method = null;
        // Each class level is searched on its own, up through the base types, so the most derived
        // method with that name is found first. The method must take no parameter without an
        // argument, or exactly one with an argument.
        for (var t = type; t != null && method == null; t = t.BaseType)
            method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (method == null) { Debug.Log("No method " + target); return; }
        object[] args = argument == null ? new object[0] : new[] { Parse(argument, method.GetParameters()[0].ParameterType) };
        // A static method needs no instance. Otherwise the first active component of that type
        // found in the scene is used.
        var component = method.IsStatic ? null : UnityEngine.Object.FindObjectOfType(type) as Component;
        if (!method.IsStatic && component == null) { Debug.Log("No active " + type.Name); return; }
        try
        {
            // Public and static methods are called directly. A non-public instance method, such as
            // OnClick, is sent as a message to the whole object, so every component with that name
            // receives it. A reflection call wraps thrown errors, which is why the inner exception
            // is logged.
            if (method.IsPublic || method.IsStatic) method.Invoke(component, args);
            else component.gameObject.SendMessage(method.Name, args.FirstOrDefault());
        }
        catch (Exception e) { Debug.LogError((e.InnerException ?? e).ToString()); }
    }

    private static object Parse(string text, Type type)
    {
        // Enum names are matched without regard to case. Other values use the invariant culture,
        // so "0.5" is read as one half in any locale.
        if (type.IsEnum) return Enum.Parse(type, text, true);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Each active label's text and sprite's name, with its object's path.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        // Only widgets under the UIRoot are listed.
        var root = UnityEngine.Object.FindObjectOfType<UIRoot>();
        if (root != null) ShowTree(root.transform, "", text);
        return text.ToString();
    }

    private static void ShowTree(Transform t, string path, StringBuilder text)
    {
        // An object that is switched off hides its whole subtree. Paths build up as "/UI
        // Root/MainUI/…".
        if (!t.gameObject.activeSelf) return;
        path = path + "/" + t.name;
        foreach (var widget in t.gameObject.GetComponents<UIWidget>())
        {
            // Line breaks are escaped, so each label takes one output line.
            if (widget is UILabel label) text.AppendLine(path + ": " + label.text.Replace("\n", "\\n"));
            if (widget is UISprite sprite && sprite.spriteName != null) text.AppendLine(path + ": [" + sprite.spriteName + "]");
        }
        foreach (Transform child in t) ShowTree(child, path, text);
    }

    public static int Main(string[] args)
    {
        string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
        // Options are read in pairs, and a last option without a value is ignored. "--screen
        // 720x1280" sets the width to 720 and the height to 1280.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
            if (args[i] == "--screen")
            {
                var size = args[i + 1].Split('x');
                Screen.width = int.Parse(size[0]);
                Screen.height = int.Parse(size[1]);
            }
        }
        BuildScene(data);

        var commands = new BlockingCollection<string>();
        // As a background thread, the reader does not keep the process alive. The end of input
        // completes the collection.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) commands.Add(l); commands.CompleteAdding(); }) { IsBackground = true }.Start();
        // IsCompleted only becomes true once input has ended and every queued command has been
        // taken, so the lines already read still run before exit.
        while (!StandInPlayer.QuitRequested && !commands.IsCompleted)
        {
            // One command is run per pass, and it brings its own frame. When no command is
            // waiting, a plain frame runs instead.
            if (commands.TryTake(out var command))
            {
                var output = Execute(command);
                if (output != null) Console.Write(output);
            }
            else Frame();
        }
        return 0;
    }
}
