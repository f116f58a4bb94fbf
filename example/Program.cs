// The host's part, as the game and BepInEx would do it: makes the local player's flashlight, loads
// the plug-in, then plays one engine frame for each line of standard input (see README).
using System;
using System.Globalization;
using System.Linq;
using FlashlightFocus;
using UnityEngine;

// The first argument replaces the config folder, and it has to be set before the plug-in is
// created below: the plug-in's base constructor builds the config file path from it and reads that
// file at once.
if (args.Length > 0) BepInEx.Paths.ConfigPath = args[0];

var flashlight = new GameObject("Flashlight");
var fc = flashlight.AddComponent<FlashlightController>();
fc.PlayerAvatar = new PlayerAvatar { isLocal = true };
fc.spotlight = flashlight.AddComponent<Light>();
fc.spotlight.spotAngle = 45f;
fc.halo = flashlight.AddComponent<Behaviour>();
fc.active = true;
fc.currentState = FlashlightController.State.On;
FlashlightController.Instance = fc;

// The plug-in is added after the flashlight's components. So in each Engine.Frame its Update runs
// after the vanilla FlashlightController.Update.
var plugin = new GameObject("Flashlight Focus").AddComponent<Plugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Each input line becomes exactly one frame, 0.02 s long unless a wait word changes it. Held
    // keys are cleared here so that a hold lasts only its own line. Pressed keys and the wheel are
    // cleared by Engine.Frame.
    float wait = 0.02f;
    Input.Held.Clear();
    if (line.StartsWith("set "))
    {
        // As the config menu does: the entry under its key in the current language.
        int eq = line.IndexOf('=');
        // For "set Focus width = 30" the key is "Focus width", and the text after '=' is " 30",
        // which SetSerializedValue trims.
        string key = line.Substring(4, eq - 4).Trim();
        var entry = plugin.Config.Entries.Values.FirstOrDefault(e => e.Definition.Key == key);
        if (entry == null) Console.WriteLine("no entry: " + key);
        else entry.SetSerializedValue(line.Substring(eq + 1));
        // The line is emptied so the word loop below reads nothing from a set line.
        line = "";
    }
    foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        // A word without a colon gives -1 here, so arg and the switch label are both the whole
        // word. "scroll:-1" gives a wheel delta of -1.
        int colon = word.IndexOf(':');
        string arg = word.Substring(colon + 1);
        switch (colon < 0 ? word : word.Substring(0, colon))
        {
            case "hold": Input.Held.Add(Enum.Parse<KeyCode>(arg, true)); break;
            case "press": Input.Pressed.Add(Enum.Parse<KeyCode>(arg, true)); break;
            case "scroll": Input.mouseScrollDelta = new Vector2(0f, float.Parse(arg, CultureInfo.InvariantCulture)); break;
            case "wait": wait = float.Parse(arg, CultureInfo.InvariantCulture); break;
            case "locale": SemiFunc.Locale = arg; break;
            case "menu": MenuManager.instance = new MenuManager { currentMenuPage = arg == "open" ? "page" : null }; break;
            case "popup": REPOConfig.ConfigMenu.hasPopupMenuOpened = arg == "open"; break;
            case "active": fc.active = bool.Parse(arg); break;
            case "state": fc.currentState = Enum.Parse<FlashlightController.State>(arg, true); break;
            default: Console.WriteLine("unknown word: " + word); break;
        }
    }

    // Both counters are read before the frame and compared after it, which shows whether that
    // frame called each menu refresh.
    int closed = MenuLib.MenuAPI.Closed, rebuilt = REPOConfig.ConfigMenu.Rebuilt;
    Engine.Frame(wait);
    string menu = (MenuLib.MenuAPI.Closed > closed ? " CloseAllPagesAddedOnTop" : "")
        + (REPOConfig.ConfigMenu.Rebuilt > rebuilt ? " CreateModMenu" : "");
    Print("drawn: [" + string.Join(" | ", GUI.Drawn.Distinct()) + "]" + (menu.Length > 0 ? " menu:" + menu : ""));
}

// Quitting the game unloads the plug-in.
UnityEngine.Object.Destroy(plugin.gameObject);
Print("unloaded");

void Print(string rest) => Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
    "t={0:0.00} angle={1:0.#} spotlight={2} halo={3} LightActive={4} {5}",
    Time.unscaledTime, fc.spotlight.spotAngle, fc.spotlight.enabled, fc.halo.enabled, fc.LightActive, rest));
