// Stand-in for the game engine's player: boots the game assembly, loads the first scene and runs frames in
// simulated time, driven by text commands on standard input, printing the screen as text after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

static class Program
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("PLAYER_DATA_PATH") ?? "data");
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Application.logMessageReceived += (condition, stackTrace, type) => Console.WriteLine("log: " + condition);
        boot(args.Length > 0 ? args[0] : "TopScene");
        printScreen();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            var seconds = command(words);
            if (seconds < 0) {
                Console.WriteLine("usage: click NAME [N] | drag X Y DX DY | wait S | pause | resume | quit");
                continue;
            }
            EngineLoop.Run(seconds);
            printScreen();
        }
        EngineLoop.SendToAll("OnApplicationQuit");
        return 0;
    }

    // Calls every [RuntimeInitializeOnLoadMethod] of the game, loads the first scene and runs a second of frames.
    internal static void boot(string scene)
    {
        var initializers = typeof(AppInitializer).Assembly.GetTypes().SelectMany(t => t.GetMethods(Members))
            .Where(m => m.IsStatic && m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false));
        foreach (var method in initializers) guard(() => method.Invoke(null, null));
        SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single);
        EngineLoop.Run(1f);
    }

    // Runs one command; gives the seconds of frames to run after it, or -1 for an unknown command.
    internal static float command(string[] words)
    {
        float x, y, dx, dy;
        int n = 1;
        switch (words[0]) {
            case "click":
                if (words.Length < 2 || words.Length > 2 && !int.TryParse(words[2], out n)) return -1;
                var button = FindObjectsOf<Button>().Where(b => b.name == words[1]).Skip(n - 1).FirstOrDefault();
                if (button == null) Console.WriteLine("no button " + words[1] + " #" + n);
                else if (EngineLoop.Covered(button)) Console.WriteLine("button " + words[1] + " is covered");
                else if (button.interactable) guard(button.onClick.Invoke);
                return 1f;
            case "drag":
                if (words.Length != 5 || !float.TryParse(words[1], out x) || !float.TryParse(words[2], out y)
                    || !float.TryParse(words[3], out dx) || !float.TryParse(words[4], out dy)) return -1;
                drag(x, y, dx, dy);
                return 1f;
            case "wait":
                return words.Length == 2 && float.TryParse(words[1], out x) && x >= 0 ? x : -1;
            case "pause":
            case "resume":
                EngineLoop.SendToAll("OnApplicationPause", words[0] == "pause");
                return 1f;
        }
        return -1;
    }

    // Presses on the mouse-draggable object nearest (x, y), unless it is covered, moves by (dx, dy) over ten frames, releases.
    static void drag(float x, float y, float dx, float dy)
    {
        // Picks the nearest object by position, with no raycast; Unity sends OnMouseDown only to
        // the collider under the pointer.
        var target = draggables().OrderBy(b => Math.Abs(b.transform.position.x - x) + Math.Abs(b.transform.position.y - y)).FirstOrDefault();
        if (target == null) {
            Console.WriteLine("nothing to drag");
            return;
        }
        if (EngineLoop.Covered(target)) {
            Console.WriteLine(target.name + " is covered");
            return;
        }
        Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f)), true);
        guard(() => message(target, "OnMouseDown").Invoke(target, null));
        for (var i = 1; i <= 10; i++) {
            Input.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(x + dx * i / 10f, y + dy * i / 10f, 0f)), true);
            guard(() => message(target, "OnMouseDrag").Invoke(target, null));
            EngineLoop.Frame();
        }
        // Release only resets the mouse state; no OnMouseUp is sent, whereas Unity sends OnMouseUp
        // to the object that received OnMouseDown.
        Input.SetMouse(Input.mousePosition, false);
    }

    static void printScreen()
    {
        Console.WriteLine("== scenes: " + string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)));
        foreach (var text in FindObjectsOf<Text>()) Console.WriteLine("text " + text.name + ": " + text.text.Replace("\n", "\\n"));
        foreach (var button in FindObjectsOf<Button>()) Console.WriteLine("button " + button.name + (button.interactable ? "" : " (not interactable)") + covered(button));
        foreach (var b in draggables()) Console.WriteLine("drag {0} at ({1:0.00}, {2:0.00}){3}", b.name, b.transform.position.x, b.transform.position.y, covered(b));
    }

    static string covered(Component c) { return EngineLoop.Covered(c) ? " (covered)" : ""; }

    static T[] FindObjectsOf<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

    static MonoBehaviour[] draggables() { return FindObjectsOf<MonoBehaviour>().Where(b => message(b, "OnMouseDown") != null).ToArray(); }

    static MethodInfo message(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType) {
            var method = t.GetMethod(name, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method != null) return method;
        }
        return null;
    }

    // As the engine does, an exception is logged and the player goes on.
    static void guard(Action action)
    {
        try {
            action();
        } catch (Exception e) {
            Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
        }
    }
}
