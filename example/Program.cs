// The console program that does Unity's part: it loads a scene, sets Inspector values, and feeds
// button presses, taps and frames read from standard input, one command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from standard input: Main reads the options, prepares the data folder, loads a
/// scene and runs its first frame, then hands each input line to Execute until input ends; every
/// line Execute accepts is followed by one Host.Frame.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // Invariant culture for this thread and for threads started later, so formatting and
        // parsing that use the current culture, such as Tap's int.TryParse, act alike on every
        // machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        string data = "data", scene = "Start";
        for (int i = 0; i < args.Length; i++)
        {
            string option = args[i];
            // Every option takes one value; an unknown option or a missing value exits with code 2
            // before anything loads. Options may repeat and the last value wins, except that each
            // --set is passed on by itself.
            if (!new[] { "--data", "--scene", "--set", "--platform", "--language" }.Contains(option)) return Fail("unknown option " + option);
            if (i + 1 >= args.Length) return Fail("missing value for " + option);
            string value = args[++i];
            string error = null;
            switch (option)
            {
                case "--data": data = value; break;
                case "--scene":
                    if (value != "Start" && value != "Main") error = "--scene wants Start or Main: " + value;
                    scene = value;
                    break;
                case "--set": error = Scenes.AddInspectorValue(value); break;
                case "--platform":
                    // Checking the names first gives a message instead of an exception, and it
                    // rejects numeric strings such as "3", which Enum.Parse would take.
                    if (Enum.GetNames(typeof(RuntimePlatform)).Contains(value)) Application.platform = Enum.Parse<RuntimePlatform>(value);
                    else error = "--platform: no RuntimePlatform " + value;
                    break;
                case "--language":
                    if (Enum.GetNames(typeof(SystemLanguage)).Contains(value)) Application.systemLanguage = Enum.Parse<SystemLanguage>(value);
                    else error = "--language: no SystemLanguage " + value;
                    break;
            }
            if (error != null) return Fail(error);
        }
        // The folder is set, made absolute and created before any scene is registered, so whatever
        // uses persistentDataPath during loading, such as PlayerPrefs or SqliteDatabase, already
        // uses the --data folder.
        Application.persistentDataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Application.persistentDataPath);

        // Play: the scene loads and its first frame runs before any input
        Scenes.Register();
        Host.LoadScene(scene);
        Host.Frame();

        string line;
        while ((line = Console.In.ReadLine()) != null) Execute(line);
        Host.Out.Flush();
        return 0;
    }

    private static int Fail(string message)
    {
        Console.Error.WriteLine("example: " + message);
        return 2;
    }

    // one command, then one frame; false (and "? line") when it is not known
    public static bool Execute(string line)
    {
        // A null separator splits on any whitespace and empty entries are dropped, so "  tap 3   4
        // " gives tap, 3, 4.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        bool known;
        switch (words[0])
        {
            case "click": known = words.Length == 2 && Click(words[1]); break;
            case "tap": known = words.Length == 3 && Tap(words[1], words[2]); break;
            case "wait": known = words.Length == 2 && Wait(words[1]); break;
            case "show": known = words.Length == 1; if (known) Show(); break;
            // Any other line of one or two words is tried as Type.Method [int], for example
            // "Player.ChangeImage 2".
            default: known = words.Length <= 2 && Press(words); break;
        }
        if (!known)
        {
            Host.Out.WriteLine("? " + line);
            return false;
        }
        Host.Frame();
        return true;
    }

    // Type.Method [int]: a button's persistent listener on the live active component of that type
    private static bool Press(string[] words)
    {
        int dot = words[0].IndexOf('.');
        if (dot <= 0) return false;
        Type type = Scenes.ComponentType(words[0].Substring(0, dot));
        if (type == null) return false;
        int argument = 0;
        // Two words need an invariant-culture integer, so "1.5" or "x" makes the line unknown.
        if (words.Length == 2 && !int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out argument)) return false;
        // Takes the first public instance method, inherited ones included, with that name and
        // either no parameters (one word) or one int parameter (two words); other overloads are
        // passed over.
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == words[0].Substring(dot + 1)
            && (words.Length == 1 ? m.GetParameters().Length == 0 : m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(int)));
        // Takes the first component, in tree order over the live roots, that sits on an active
        // object, is of the type or a subclass of it and, if it is a Behaviour, is enabled.
        Component target = Host.Roots.SelectMany(Scenes.Tree).Where(go => go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<Component>()).FirstOrDefault(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled));
        if (method == null || target == null) return false;
        try
        {
            method.Invoke(target, words.Length == 2 ? new object[] { argument } : null);
        }
        catch (TargetInvocationException e)
        {
            // Reflection wraps what the method throws; the inner exception is printed and the line
            // still counts as known, so its frame runs.
            PrintError(e.InnerException);
        }
        return true;
    }

    // click NAME: the active Button on the object of that name calls its run-time listeners
    private static bool Click(string name)
    {
        // Objects with the name but no Button, or with a disabled one, are skipped, so a later
        // object of the same name can still match.
        Button button = Host.Roots.SelectMany(Scenes.Tree).Where(go => go.name == name && go.activeInHierarchy)
            .Select(go => go.GetComponent<Button>()).FirstOrDefault(b => b != null && b.enabled);
        if (button == null) return false;
        try
        {
            // Listeners run in the order they were added; one that throws is printed, ends that
            // Invoke, and the frame still runs.
            button.onClick.Invoke();
        }
        catch (Exception e)
        {
            PrintError(e);
        }
        return true;
    }

    // tap X Y: where tile (X, Y) is drawn
    private static bool Tap(string x, string y)
    {
        MapManager map = UnityEngine.Object.FindObjectOfType<MapManager>();
        if (map == null || !int.TryParse(x, out int tileX) || !int.TryParse(y, out int tileY)) return false;
        // Host.Tap gets the world point where the tile is drawn; the Camera stub's
        // ScreenToWorldPoint returns its argument unchanged, so no screen conversion is needed.
        Host.Tap(new Vector3(map.ClcCoordinateX(tileX, tileY), map.ClcCoordinateY(tileX, tileY), 0f));
        return true;
    }

    private static bool Wait(string seconds)
    {
        // Zero is accepted; a negative, infinite or unparsable time makes the line unknown.
        if (!float.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out float s) || s < 0 || float.IsInfinity(s)) return false;
        Host.Run(s);
        return true;
    }

    // the screen: scene, active texts, animators with values, player, map title, music
    private static void Show()
    {
        TextWriter o = Host.Out;
        o.WriteLine("scene: " + Host.SceneName);
        GameObject[] active = Host.Roots.SelectMany(Scenes.Tree).Where(go => go.activeInHierarchy).ToArray();
        foreach (GameObject go in active)
        {
            foreach (Text text in go.GetComponents<Text>().Where(t => t.enabled)) o.WriteLine("text " + PathOf(go) + ": " + Escape(text.text));
        }
        foreach (GameObject go in active)
        {
            foreach (Animator anim in go.GetComponents<Animator>().Where(a => a.Values.Any()))
            {
                o.WriteLine("anim " + PathOf(go) + ": " + string.Join(", ", anim.Values.Select(v => v.Key + "=" + v.Value)));
            }
        }
        if (Host.SceneName == "Main")
        {
            Player player = UnityEngine.Object.FindObjectOfType<Player>();
            if (player != null && player.mapObject != null)
            {
                MapObject p = player.mapObject;
                o.WriteLine("player: (" + p.currentGridPosition.x + ", " + p.currentGridPosition.y + ") facing " + p.rotate);
            }
            MapManager map = UnityEngine.Object.FindObjectOfType<MapManager>();
            if (map != null && map.CurrentMapText != null) o.WriteLine("map: " + Escape(map.CurrentMapText.text));
        }
        SoundManager sound = UnityEngine.Object.FindObjectOfType<SoundManager>();
        AudioSource playing = null;
        if (sound != null)
        {
            Transform sub = sound.transform.Find("subAudio");
            // The SoundManager's own AudioSource is checked before the one on its child subAudio;
            // the first that is playing with a clip names the music, otherwise "none".
            playing = new[] { sound.GetComponent<AudioSource>(), sub != null ? sub.GetComponent<AudioSource>() : null }
                .FirstOrDefault(a => a != null && a.isPlaying && a.clip != null);
        }
        o.WriteLine("music: " + (playing != null ? playing.clip.name : "none"));
    }

    private static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    private static string Escape(string text)
    {
        // Null becomes empty, CR is dropped and each LF becomes a backslash and n, so a multi-line
        // text stays on one output line.
        return (text ?? string.Empty).Replace("\r", "").Replace("\n", "\\n");
    }

    // as Unity logs an exception from a listener and goes on
    private static void PrintError(Exception e)
    {
        Host.Out.WriteLine("error: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
    }
}
